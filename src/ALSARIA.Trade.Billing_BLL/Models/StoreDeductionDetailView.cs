/*
 * Carries one store-deduction detail row as plain settable properties with no logic; no property
 * is computed from or checked against another, so the code that fills an instance is responsible
 * for keeping its values consistent.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class StoreDeductionDetailView
    {
        public StoreDeductionDetailView() { }
        public int Radif { get; set; }
        public string Kal_Code { get; set; }
        public short Vaziat { get; set; }
        public string Kal_Name { get; set; }
        public string NameAnbar { get; set; }
        /// <summary>
        /// Count and size values are double while money values are decimal, so arithmetic that
        /// mixes them needs an explicit conversion.
        /// </summary>
        public double Tedad { get; set; }
        public decimal Mablagh { get; set; }
        public decimal Jam { get; set; }
        public string NameVahedMotevaset { get; set; }
        public string NameVahedBozorg { get; set; }
        public double MeghdarVahedMotevaset { get; set; }
        public double MeghdarVahedBozorg { get; set; }
        public double Tool { get; set; }
        public double Arz { get; set; }
        public string Sharh { get; set; }
        public int Kal_ID { get; set; }
        public int Dom_ID_Noe { get; set; }
        public string Pro_Title_Color { get; set; }
        public string Pro_Title_Size { get; set; }
    }
}

/*
 * Carries one cost-bill row as plain settable properties with no logic; an instance made with the
 * empty constructor has type defaults, such as zero numbers and null strings, until a caller fills
 * it.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class CostBillView
    {
        public CostBillView() { }
        public int ID { get; set; }
        public long Mat_ID { get; set; }
        public int Code { get; set; }
        public int Tarikh { get; set; }
        public int Con_ID { get; set; }
        public int Con_Code { get; set; }
        public string Con_Title { get; set; }
        public string Taf_Title_Atf { get; set; }
        public long Taf_Code { get; set; }
        public string Taf_Title { get; set; }
        public string Sharh { get; set; }
        public short Vaziat { get; set; }
        public int CodeKarbar { get; set; }
        public int TarikhSabt { get; set; }
        public short SaatSabt { get; set; }

        public bool Selected { get; set; }

        public decimal JamKala { get; set; }
        /// <summary>
        /// These three are nullable, unlike the other ints, so a missing value stays null rather
        /// than becoming zero.
        /// </summary>
        public int? Vou_ID { get; set; }
        public int? Vou_Code { get; set; }
        public int? Vou_Tarikh { get; set; }
    }
}

/*
 * Plain data holder for one billing record as a flat row of settable properties, with no logic or
 * validation.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class BillingView
    {
        public int ID { get; set; }

        public int Code { get; set; }

        public string Kar_Title_Creator { get; set; }

        public long Taf_Code { get; set; }

        public long Taf_ID { get; set; }

        /// <summary>
        /// Con_Tarikh, Tarikh and TarikhSabt are held as int, not DateTime.
        /// </summary>
        public int Con_Tarikh { get; set; }

        /// <summary>
        /// Nullable, so a record may carry no Con_Price at all.
        /// </summary>
        public decimal? Con_Price { get; set; }

        public string Dom_Title_Type { get; set; }

        public string Con_Title { get; set; }

        public string Taf_Title { get; set; }

        public int SaatSabt { get; set; }

        public string Sharh { get; set; }

        public int Tarikh { get; set; }

        /// <summary>
        /// TarikhConfirm, Vou_Code and Vou_Tarikh are nullable and may be absent, whereas Vou_ID is
        /// a plain int and reads 0 when unset.
        /// </summary>
        public int? TarikhConfirm { get; set; }

        public int TarikhSabt { get; set; }

        public string Dom_Title_Vaziat { get; set; }

        public int Vou_ID { get; set; }

        public int? Vou_Code { get; set; }

        public int? Vou_Tarikh { get; set; }

        /// <summary>
        /// The five price values are set independently; nothing in this class derives PriceFinal
        /// from the others.
        /// </summary>
        public decimal Price { get; set; }

        public decimal PriceConfirm { get; set; }

        public decimal PriceIncrease { get; set; }

        public decimal PriceDecrease { get; set; }

        public decimal PriceFinal { get; set; }
    }
}

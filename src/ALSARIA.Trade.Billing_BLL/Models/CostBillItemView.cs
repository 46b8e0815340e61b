/*
 * Plain data holder for one numbered cost row, with settable properties and no logic.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class CostBillItemView
    {
        public int RowNumber { get; set; }

        /// <summary>
        /// Taf_Code_Hazineh is a string here, unlike the long Taf_Code in BillingView.
        /// </summary>
        public string Taf_Code_Hazineh { get; set; }

        public string Taf_Title_Hazineh { get; set; }

        public int Kal_ID { get; set; }

        public string Kal_Code { get; set; }

        public string Kal_Title { get; set; }

        public string Description { get; set; }

        public double Quantity { get; set; }

        public decimal Price { get; set; }

        /// <summary>
        /// Sum is stored as given; this class does not compute it from Quantity and Price.
        /// </summary>
        public decimal Sum { get; set; }
    }
}

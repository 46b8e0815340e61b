/*
 * Plain data holder for one numbered row, with requested and confirmed figures kept side by side;
 * nothing here computes Sum or SumConfirm from the other values.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class BillingItemView
    {
        public int RowNumber { get; set; }

        public int Kal_ID { get; set; }

        public string Kal_Code { get; set; }

        public string Kal_Title { get; set; }

        public string Pro_Title_Anbar { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Quantities are double while prices and sums are decimal.
        /// </summary>
        public double Quantity { get; set; }

        public double QuantityConfirm { get; set; }

        public decimal Price { get; set; }

        public decimal PriceConfirm { get; set; }

        public decimal Sum { get; set; }

        public decimal SumConfirm { get; set; }
    }
}

/*
 * Plain data holder for one selectable row; Selected is a flag that callers set, and nothing in
 * this class reacts to it.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class ContractItemsSelector
    {
        public bool Selected { get; set; }

        public int CI_ID { get; set; }

        public int Dom_ID_Service { get; set; }

        public string Dom_Title_RowService { get; set; }

        public int Reference_ID { get; set; }

        public int Code { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Quantity is double while Price is decimal.
        /// </summary>
        public double Quantity { get; set; }

        public decimal Price { get; set; }
    }
}

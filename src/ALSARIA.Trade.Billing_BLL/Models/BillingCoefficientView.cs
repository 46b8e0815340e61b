/*
 * Plain data holder with settable properties and no logic, pairing a Pro entry and a Dom entry
 * with a percent and a price.
 */
namespace ALSARIA.Trade.Billing_BLL.Models
{
    public class BillingCoefficientView
    {
        public int RowNumber { get; set; }

        public int Pro_ID { get; set; }

        public int Pro_Code { get; set; }

        public string Pro_Title { get; set; }

        public int Dom_ID { get; set; }

        public string Dom_Title { get; set; }

        /// <summary>
        /// Percent is a double while Price is a decimal, so the two use different numeric types.
        /// </summary>
        public double Percent { get; set; }

        public decimal Price { get; set; }
    }
}

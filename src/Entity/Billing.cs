/*
 * Entity classes for a billing: the Billing header owns BillingItem and BillingProperty rows, both
 * linked through Bil_ID as configured in the context, while BargehTax records a tax subject and
 * status keyed by Mat_ID_Bargeh.
 */
using System.Collections.Generic;

namespace ALSARIA.Entity
{
    /// <summary>
    /// صورت وضعیت
    /// </summary>
    public class Billing
    {
        /// <summary>
        /// Supplied by the caller, since the context configures this key as never generated.
        /// </summary>
        public int ID { get; set; }
        public int FC_ID { get; set; }
        public int Pro_ID_VahedMali { get; set; }
        public long Mat_ID { get; set; }
        public int Dom_ID_Type { get; set; }
        public int Dom_ID_Status { get; set; }
        public int Con_ID { get; set; }
        public int Code { get; set; }
        public int Tarikh { get; set; }
        public int? TarikhConfirm { get; set; }
        public string Serial { get; set; }
        public string Description { get; set; }
        public string Guid { get; set; }
        /// <summary>
        /// Both lists start empty rather than null; the context maps each to a one-to-many
        /// relationship on Bil_ID.
        /// </summary>
        public List<BillingItem> BillingItems { get; set; } = new List<BillingItem>();
        public List<BillingProperty> BillingProperties { get; set; } = new List<BillingProperty>();
    }

    /// <summary>
    /// ردیف صورت وضعیت: کالا یا خدمت
    /// </summary>
    public class BillingItem
    {
        public int ID { get; set; }
        public int Bil_ID { get; set; }
        public string Guid { get; set; }
        public int Dom_ID_RowType { get; set; }
        public decimal Price { get; set; }
        public decimal PriceConfirm { get; set; }
        public double Quantity { get; set; }
        public double QuantityConfirm { get; set; }
        /// <summary>
        /// A row uses Kal_ID or Taf_ID according to its Dom_ID_RowType: the sample data pairs 817
        /// with Kal_ID and 818 with Taf_ID, matching ContractItemServiceType.
        /// </summary>
        public int? Kal_ID { get; set; }
        public long? Taf_ID { get; set; }
    }

    public class BillingProperty
    {
        public int ID { get; set; }
        public int Bil_ID { get; set; }
        public int Dom_ID_RowType { get; set; }
        public int Kar_ID_Creator { get; set; }
        public int TarikhSabt { get; set; }
        public int SaatSabt { get; set; }
    }

    /// <summary>
    /// مالیات محاسبه شده برای برگه یا صورت وضعیت
    /// </summary>
    public class BargehTax
    {
        public int ID { get; set; }
        public long Mat_ID_Bargeh { get; set; }
        public int Dom_ID_TaxSubjectType { get; set; }
        public int Dom_ID_TaxStatus { get; set; }
    }
}

/*
 * Holds the finance cycle, whose IsClosed flag FinanceIsOpen checks, and named boolean settings;
 * the Setting constants are the Name values to store and look up.
 */
namespace ALSARIA.Entity.Config
{
    /// <summary>
    /// سال مالی؛ کد آن سال شمسی است
    /// </summary>
    public class Finance_Cycle
    {
        public int ID { get; set; }
        public int Code { get; set; }
        public bool IsClosed { get; set; }
    }

    /// <summary>
    /// تنظیمات سیستم
    /// </summary>
    public class Setting
    {
        public const string BillingSystem = "BillingSystem";
        public const string ProjectVoucherSystem = "ProjectVoucherSystem";
        public const string CodingBasedOnOrgnization = "CodingBasedOnOrgnization";
        public const string CodingBasedOnFinance = "CodingBasedOnFinance";

        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A setting row carries only a bool, so each name is either on or off.
        /// </summary>
        public bool Value { get; set; }
    }
}

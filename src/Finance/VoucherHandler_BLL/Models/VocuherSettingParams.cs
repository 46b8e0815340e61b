/*
 * Carries the parameters for issuing a voucher, as returned by BillingBll.VoucherIssue in the
 * example; LstVocuherSettingInfo lists the source records by ID and date.
 */
using System.Collections.Generic;
using ALSARIA.Enums;

namespace ALSARIA.Finance.VoucherHandler_BLL.Models
{
    /// <summary>
    /// پارامترهای صدور سند
    /// </summary>
    public class VocuherSettingParams
    {
        public MarjaSanad Marja { get; set; }
        public int VoucherDate { get; set; }
        public int VoucherTime { get; set; }
        public int OrgId { get; set; }
        public int FcId { get; set; }
        public SanadPatternType PatternType { get; set; }
        /// <summary>
        /// Not initialised, so it is null until the producer sets it.
        /// </summary>
        public List<VocuherSettingInfo> LstVocuherSettingInfo { get; set; }
    }

    public class VocuherSettingInfo
    {
        public int ID { get; set; }
        public int Tarikh { get; set; }
    }
}

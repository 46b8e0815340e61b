/*
 * Finds the voucher reference row for a bargeh or for a billing, returning the first matching row
 * or null when there is none.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Utility;

namespace ALSARIA.Finance.GeneralAccounting_BLL
{
    /// <summary>
    /// ارجاع سند حسابداری به برگه یا صورت وضعیت
    /// </summary>
    public class VoucherRefrenceIDBll : BLL
    {
        public VoucherRefrenceIDBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        /// <summary>
        /// Filters on Bar_ID, which holds the bargeh's ID.
        /// </summary>
        public VoucherRefrenceID GetByCodeBargeh(int barId, HesabdariDBDataContext db)
        {
            return db.VoucherRefrenceIDs.FirstOrDefault(r => r.Bar_ID == barId);
        }

        public VoucherRefrenceID GetByCodeBilling(int bilId, HesabdariDBDataContext db)
        {
            return db.VoucherRefrenceIDs.FirstOrDefault(r => r.Bil_ID == bilId);
        }
    }
}

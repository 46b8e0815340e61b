/*
 * Stops work on a bargeh when a commercial store voucher import exists for it: the check throws
 * HiException carrying the message in res and otherwise returns true, so it never returns false.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Utility;

namespace ALSARIA.Store.Account_BLL.Referential
{
    /// <summary>
    /// ورود اسناد انبار بازرگانی
    /// </summary>
    public class CommercialStoreBll : BLL
    {
        public CommercialStoreBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool CheckByBar_ID(int barId, HesabdariDBDataContext db)
        {
            if (db.StoreVoucherImports.Any(r => r.Bar_ID == barId && r.Commercial))
            {
                res.FarsiMessage = "برای این برگه سند انبار بازرگانی وارد شده است؛ ابتدا سند وارد شده را حذف نمائید";
                throw new HiException(res);
            }
            return true;
        }
    }
}

/*
 * Mirrors CommercialStoreBll for imports whose Commercial flag is false: it throws HiException
 * carrying res when such a row exists for the bargeh and returns true otherwise, never false.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Utility;

namespace ALSARIA.Store.Account_BLL
{
    /// <summary>
    /// ورود اسناد انبار به حسابداری
    /// </summary>
    public class StoreAccountBll : BLL
    {
        public StoreAccountBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool CheckByBar_ID(int barId, HesabdariDBDataContext db)
        {
            if (db.StoreVoucherImports.Any(r => r.Bar_ID == barId && !r.Commercial))
            {
                res.FarsiMessage = "برای این برگه سند حسابداری انبار وارد شده است؛ ابتدا سند وارد شده را حذف نمائید";
                throw new HiException(res);
            }
            return true;
        }
    }
}

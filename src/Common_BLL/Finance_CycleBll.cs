/*
 * Checks whether a finance cycle exists and is not closed, recording the reason in the inherited
 * res result when it is not. FinanceIsOpen loads the cycle through GetByID, which returns the
 * first match or null.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Utility;

namespace ALSARIA.Common_BLL
{
    public class Finance_CycleBll : BLL
    {
        public Finance_CycleBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        /// <summary>
        /// باز بودن سال مالی؛ در صورت باز نبودن علت در نتیجه آخرین عملیات است
        /// </summary>
        public bool FinanceIsOpen(int fcId, HesabdariDBDataContext db)
        {
            var cycle = GetByID(fcId, db);
            if (cycle == null)
            {
                res.FarsiMessage = "سال مالی یافت نشد";
                res.IsSuccess = false;
                return false;
            }
            // The message includes the cycle's Code, e.g. a closed cycle with Code 1403 gives a
            // message containing 1403.
            if (cycle.IsClosed)
            {
                res.FarsiMessage = "سال مالی " + cycle.Code + " بسته شده است";
                res.IsSuccess = false;
                return false;
            }
            res.IsSuccess = true;
            return true;
        }

        public Finance_Cycle GetByID(int id, HesabdariDBDataContext db)
        {
            return db.Finance_Cycles.FirstOrDefault(r => r.ID == id);
        }
    }
}

/*
 * Creates and fetches Matter records, the work item each document gets from its creating user, and
 * stores MatterProperty rows. All of this goes through a context the caller supplies. Each Add
 * saves immediately rather than leaving changes pending, and neither class writes
 * LastOperationResult.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Enums;
using ALSARIA.Utility;

namespace ALSARIA.WorkflowManagement_BLL
{
    /// <summary>
    /// ماده کاری: هر برگه یا صورت وضعیت یک ماده کاری از کاربر ایجاد کننده دارد
    /// </summary>
    public class MatterBll : BLL
    {
        public MatterBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public Matter Add(int cycleId, int orgId, MatterType matterType, HesabdariDBDataContext db)
        {
            // CurrentUser must be set. The new Matter is stamped with that user's ID and today's
            // packed Persian date, and the type is stored as the enum's integer value.
            var matter = new Matter()
            {
                FC_ID = cycleId,
                Pro_ID_VahedMali = orgId,
                Dom_ID_Type = (int)matterType,
                CodeKarbar = CurrentUser.ID,
                TarikhSabt = PersianNowDate.NowInt()
            };
            db.Matters.Add(matter);
            db.SaveChanges();
            return matter;
        }

        public Matter GetByID(long id, HesabdariDBDataContext db)
        {
            // Returns null when no row has this ID.
            return db.Matters.FirstOrDefault(r => r.ID == id);
        }
    }

    public class MatterPropertyBll : BLL
    {
        public MatterPropertyBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool Add(MatterProperty property, HesabdariDBDataContext db)
        {
            db.MatterProperties.Add(property);
            db.SaveChanges();
            // Always returns true. A failed save surfaces as an exception, not as false.
            return true;
        }
    }
}

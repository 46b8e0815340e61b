/*
 * Removes every attachment row whose type and reference ID both match, then saves.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Enums;
using ALSARIA.Utility;

namespace ALSARIA.Controls_BLL
{
    /// <summary>
    /// پیوستهای برگه ها و صورت وضعیتها
    /// </summary>
    public class AttachmentBll : BLL
    {
        public AttachmentBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool Delete(AttachmentType type, long referenceId, HesabdariDBDataContext db)
        {
            db.Attachments.RemoveRange(db.Attachments.Where(r => r.Dom_ID_Type == (int)type && r.Reference_ID == referenceId));
            db.SaveChanges();
            // Returns true even when nothing matched, so the result does not say whether any
            // attachment existed.
            return true;
        }
    }
}

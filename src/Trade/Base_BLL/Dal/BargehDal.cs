/*
 * Data access for bargeh rows: ID and code allocation, existence checks, loading with details,
 * add, edit and delete, each change written to a MatterProperty log through AddLog, plus the
 * per-user last-activity row. Each method works on the context it is given and saves its own
 * changes; the lazily built cnn context on the current user's DbOptions is a separate instance.
 */
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Utility;
using ALSARIA.WorkflowManagement_BLL;
using Microsoft.EntityFrameworkCore;

namespace ALSARIA.Trade.Base_BLL.Dal
{
    public class BargehDal
    {
        protected CurrentUserView vCurrentUser;
        HesabdariDBDataContext _cnn;
        public BargehDal(CurrentUserView currentUser)
        {
            vCurrentUser = currentUser;
        }

        /// <summary>
        /// اتصال خود لایه داده، روی همان پایگاه داده کاربر جاری
        /// </summary>
        protected HesabdariDBDataContext cnn
        {
            get { return _cnn ?? (_cnn = new HesabdariDBDataContext(vCurrentUser.DbOptions)); }
        }

        protected int comId
        {
            get { return vCurrentUser.Com_ID; }
        }

        /// <summary>
        /// Takes the highest ID across all types plus one, e.g. IDs 1, 2 and 5 give 6, and an empty
        /// table gives 1; the context never generates this key.
        /// </summary>
        public int FindFreeID(HesabdariDBDataContext db)
        {
            if (!db.Bargehs.Any())
                return 1;
            return db.Bargehs.Max(r => r.ID) + 1;
        }

        public int FindFreeCode(short noe, int fcId, int orgId, HesabdariDBDataContext db)
        {
            // A zero fcId or orgId drops that filter, which is how BargehBll's CodingBase makes
            // numbering span all cycles or organizations.
            var q = db.Bargehs.Where(r => r.Dom_ID_Noe == noe && (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId));
            if (!q.Any())
                return 1;
            return q.Max(r => r.Code) + 1;
        }

        public bool Exists(int id, HesabdariDBDataContext db)
        {
            return db.Bargehs.Any(r => r.ID == id);
        }

        public bool ExistsCode(short noe, int fcId, int orgId, int idExpect, int code, HesabdariDBDataContext db)
        {
            // idExpect excludes the row being edited, so saving a bargeh with its own code is not
            // counted as a clash.
            return db.Bargehs.Any(r => r.ID != idExpect && r.Code == code && r.Dom_ID_Noe == noe &&
                (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId));
        }

        public int GetCount(short noe, HesabdariDBDataContext db)
        {
            return db.Bargehs.Count(r => r.Dom_ID_Noe == noe);
        }

        public Bargeh GetByID(int id, HesabdariDBDataContext db)
        {
            return db.Bargehs.Where(r => r.ID == id).Include(r => r.BargehDetails).FirstOrDefault();
        }

        public void Add(Bargeh entity, HesabdariDBDataContext db)
        {
            if (entity.Com_ID == 0)
                entity.Com_ID = comId;
            db.Bargehs.Add(entity);
            db.SaveChanges();

            // Logged after SaveChanges, with the new row's JSON in Value and no Description.
            AddLog(entity.Mat_ID, 1235/*ثبت برگه*/, entity.ToJson(), null, db);
        }

        public void Update(string jsonOld, Bargeh entity, HesabdariDBDataContext db)
        {
            var dbBargeh = GetByID(entity.ID, db);
            // The log is written before the change, with the caller's old JSON as Value and the
            // new entity's JSON as Description.
            AddLog(dbBargeh.Mat_ID, 1236/*ویرایش برگه*/, jsonOld, entity.ToJson(), db);

            //ماده کاری و شرکت برگه ثابت می ماند
            entity.Mat_ID = dbBargeh.Mat_ID;
            entity.Com_ID = dbBargeh.Com_ID;
            // Mat_ID and Com_ID were just copied from the stored row, so SetValues leaves them
            // unchanged while copying the other scalar values; the BargehDetails list is not part
            // of that copy.
            db.Entry(dbBargeh).CurrentValues.SetValues(entity);
            // Details in the entity are added as new rows linked to this bargeh; stored details
            // are left in place, and DeleteDetail is what removes them.
            foreach (var item in entity.BargehDetails)
            {
                item.Bargeh_ID = dbBargeh.ID;
                db.BargehDetails.Add(item);
            }
            db.SaveChanges();
        }

        public bool Delete(string jsonOld, int id, HesabdariDBDataContext db)
        {
            var dbBargeh = db.Bargehs.FirstOrDefault(r => r.ID == id);
            // The bargeh must exist, since its Mat_ID is read for the log before removal.
            AddLog(dbBargeh.Mat_ID, 1237/*حذف برگه*/, jsonOld, null, db);

            db.Bargehs.Remove(dbBargeh);
            db.SaveChanges();
            return true;
        }

        public bool DeleteProperty(int barId, HesabdariDBDataContext db)
        {
            db.BargehProperties.RemoveRange(db.BargehProperties.Where(r => r.Bargeh_ID == barId));
            db.SaveChanges();
            return true;
        }

        public bool DeleteDetail(int barId, HesabdariDBDataContext db)
        {
            db.BargehDetails.RemoveRange(db.BargehDetails.Where(r => r.Bargeh_ID == barId));
            db.SaveChanges();
            return true;
        }

        /// <summary>
        /// ثبت آخرین فعالیت کاربر جاری روی نوع برگه
        /// </summary>
        public void UpdateAkharinFaaliat(short noe, Bargeh entity, HesabdariDBDataContext db)
        {
            // The row for this user and type is reused when found and otherwise added; both paths
            // stamp the bargeh ID and the current date and time.
            var row = db.AkharinFaaliats.FirstOrDefault(r => r.Kar_ID == vCurrentUser.ID && r.Dom_ID_NoeBargeh == noe);
            if (row == null)
            {
                row = new AkharinFaaliat() { Kar_ID = vCurrentUser.ID, Dom_ID_NoeBargeh = noe };
                db.AkharinFaaliats.Add(row);
            }
            row.Bar_ID = entity.ID;
            row.Tarikh = PersianNowDate.NowInt();
            row.Saat = PersianNowDate.NowTimeInt();
            db.SaveChanges();
        }

        void AddLog(long matId, int domId, string value, string description, HesabdariDBDataContext db)
        {
            MatterProperty log = new MatterProperty() { Mat_ID = matId, Dom_ID = domId, Value = value, Description = description };
            new MatterPropertyBll(vCurrentUser).Add(log, db);
        }
    }
}

/*
 * Reads and writes Billing rows and their item and property children, mostly through an Entity
 * Framework context the caller passes in, plus one raw SQL listing run through Dapper on a
 * SqlConnection. Add, Update and Delete each also write a MatterProperty log row through
 * MatterPropertyBll, built with the current user kept from the constructor. Numbering helpers
 * return the next ID or Code as the current maximum plus one. Filters on FC_ID and
 * Pro_ID_VahedMali treat 0 as "no filter", so one method serves both scoped and global lookups.
 */
using System.Collections.Generic;
using System.Linq;
using Dapper;
using ALSARIA.Entity;
using System.Data.SqlClient;
using ALSARIA.Trade.Billing_BLL.Models;
using ALSARIA.Utility;
using Microsoft.EntityFrameworkCore;
using System;

namespace ALSARIA.Trade.Billing_BLL.Dal
{
    public class BillingDal
    {
        /// <summary>
        /// Handed to each MatterPropertyBll that Add, Update and Delete create, so log rows are
        /// written under this user.
        /// </summary>
        CurrentUserView vCurrentUser;
        public BillingDal(CurrentUserView currentUser)
        {
            vCurrentUser = currentUser;
        }

        /// <summary>
        /// SaveChanges runs before ToJson, so the logged JSON is taken after the insert has been
        /// saved; the log row is then written through the same context.
        /// </summary>
        public void Add(Billing entity, HesabdariDBDataContext db)
        {
            db.Billings.Add(entity);
            db.SaveChanges();

            string jsonStr = entity.ToJson();

            WorkflowManagement_BLL.MatterPropertyBll bllLog = new WorkflowManagement_BLL.MatterPropertyBll(vCurrentUser);
            MatterProperty log = new MatterProperty() { Mat_ID = entity.Mat_ID, Dom_ID = 1232/*بارگذاری صورت وضعیت*/, Value = jsonStr };
            bllLog.Add(log, db);
        }

        /// <summary>
        /// logOldJson is the caller's snapshot of the row before editing; the log keeps it in Value
        /// and the new JSON in Description, and is added before any field is copied. The row is
        /// loaded with GetByID so its child collections are loaded with it.
        /// </summary>
        public void Update(string logOldJson, Billing entity, HesabdariDBDataContext db)
        {
            var dbBilling = GetByID(entity.ID, db);
            string jsonStr = entity.ToJson();

            WorkflowManagement_BLL.MatterPropertyBll bllLog = new WorkflowManagement_BLL.MatterPropertyBll(vCurrentUser);
            MatterProperty log = new MatterProperty() { Mat_ID = dbBilling.Mat_ID, Dom_ID = 1233/*ویرایش صورت وضعیت*/, Value = logOldJson, Description = jsonStr };
            bllLog.Add(log, db);

            // Fields are copied one by one, so a new Billing column has to be added to this list
            // or Update will keep its old value.
            dbBilling.FC_ID = entity.FC_ID;
            dbBilling.Pro_ID_VahedMali = entity.Pro_ID_VahedMali;
            dbBilling.Mat_ID = entity.Mat_ID;
            dbBilling.Dom_ID_Type = entity.Dom_ID_Type;
            dbBilling.Dom_ID_Status = entity.Dom_ID_Status;
            dbBilling.Con_ID = entity.Con_ID;
            dbBilling.Code = entity.Code;
            dbBilling.Tarikh = entity.Tarikh;
            dbBilling.TarikhConfirm = entity.TarikhConfirm;
            dbBilling.Serial = entity.Serial;
            dbBilling.Description = entity.Description;

            // The child collections are replaced by reference with the ones on the incoming
            // entity.
            dbBilling.BillingItems = entity.BillingItems;
            dbBilling.BillingProperties = entity.BillingProperties;
            db.SaveChanges();
        }

        /// <summary>
        /// The log uses the stored row's Mat_ID, then items are removed through DeleteItems, which
        /// saves by itself, before the billing is removed and saved in a second SaveChanges. The
        /// method returns true whenever it finishes.
        /// </summary>
        public bool Delete(string log, int id, HesabdariDBDataContext db)
        {
            var dbBilling = db.Billings.FirstOrDefault(r => r.ID == id);

            WorkflowManagement_BLL.MatterPropertyBll bllLog = new WorkflowManagement_BLL.MatterPropertyBll(vCurrentUser);
            MatterProperty log2 = new MatterProperty() { Mat_ID = dbBilling.Mat_ID, Dom_ID = 1234/*حذف صورت وضعیت*/, Value = log };
            bllLog.Add(log2, db);

            DeleteItems(id, db);
            db.Billings.Remove(dbBilling);
            db.SaveChanges();
            return true;
        }

        /// <summary>
        /// Removes every item with this Bil_ID and saves at once; it returns true even when no item
        /// matched.
        /// </summary>
        public bool DeleteItems(int bilId, HesabdariDBDataContext db)
        {
            db.BillingItems.RemoveRange(db.BillingItems.Where(r => r.Bil_ID == bilId));
            db.SaveChanges();
            return true;
        }

        public bool DeleteProperties(int bilId, HesabdariDBDataContext db)
        {
            db.BillingProperties.RemoveRange(db.BillingProperties.Where(r => r.Bil_ID == bilId));
            db.SaveChanges();
            return true;
        }

        /// <summary>
        /// The Any check keeps Max off an empty table, where Max over non-nullable ints throws; an
        /// empty table gives 1, and IDs 3 and 7 give 8.
        /// </summary>
        public int FindFreeID(HesabdariDBDataContext db)
        {
            if (!db.Billings.Any())
                return 1;
            return db.Billings.Max(r => r.ID) + 1;
        }

        /// <summary>
        /// The same filter appears in both queries, where 0 matches any value; with fcId 5 and
        /// orgId 0, codes 4 and 9 under FC_ID 5 give 10, and no match at all gives 1.
        /// </summary>
        public int FindFreeCode(int fcId, int orgId, HesabdariDBDataContext db)
        {
            if (!db.Billings.Any(r => (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId)))
                return 1;
            return db.Billings.Where(r => (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId)).Max(r => r.Code) + 1;
        }

        public bool Exists(int id, HesabdariDBDataContext db)
        {
            return db.Billings.Any(r => r.ID == id);
        }

        /// <summary>
        /// The row with ID idExpect is left out, so an edited billing does not clash with its own
        /// code; a new billing can pass an ID that no row has.
        /// </summary>
        public bool ExistsCode(int fcId, int orgId, int idExpect, int code, HesabdariDBDataContext db)
        {
            return db.Billings.Any(r => r.ID != idExpect &&
                r.Code == code && (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId));
        }

        /// <summary>
        /// Loads both child collections eagerly, and returns null when no row has this ID.
        /// </summary>
        public Billing GetByID(int id, HesabdariDBDataContext db)
        {
            return db.Billings
                .Where(r => r.ID == id)
                .Include(r => r.BillingItems)
                .Include(r => r.BillingProperties)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the first billing with this Mat_ID, with children loaded, or null when there is
        /// none.
        /// </summary>
        public Billing GetByMat_ID(long matId, HesabdariDBDataContext db)
        {
            return db.Billings
                .Where(r => r.Mat_ID == matId)
                .Include(r => r.BillingItems)
                .Include(r => r.BillingProperties)
                .FirstOrDefault();
        }

        /// <summary>
        /// WHERE 1 = 1 lets every optional condition start with AND. Dates are bound as Dapper
        /// parameters, and a value of 0 or less drops that bound, so sDate 100 with eDate 0 keeps
        /// only TarikhConfirm &gt;= 100. The ID lists are joined into IN lists, and an empty list
        /// adds no condition. The two CROSS APPLY functions add per-contract values from Con_ID to
        /// each row.
        /// </summary>
        public List<BillingView> GetAllView(List<int> lstFc_IDs, List<int> lstOrg_IDs, List<int> lstUser_IDs, List<int> lstIds,
            int sDate, int eDate, SqlConnection Cnn)
        {
            string dynamicCondition = string.Format(
                @"
                            SELECT B.ID , B.FC_ID , B.Pro_ID_VahedMali , B.Mat_ID , B.Dom_ID_Type , D.Name DomTypeName , B.Dom_ID_Status, 
                                B.Con_ID , C.Code ConCode , B.Code , B.Tarikh , B.TarikhConfirm , B.Serial , B.Description , 
                                dbo.CombineUserUnit(P.Pro_ID, 25, '/') PersonelUnit , U.Use_FullName , BCC.BilCount , BICS.BilConfirmSum
                                FROM dbo.Billing B
                                LEFT JOIN dbo.Domain D ON B.Dom_ID_Type = D.ID
                                LEFT JOIN dbo.Matter M ON B.Mat_ID = M.ID
                                LEFT JOIN dbo.Personel P ON M.Pro_ID_Sender = P.Pro_ID
                                LEFT JOIN dbo.[User] U ON P.Use_ID = U.Use_ID
                                LEFT JOIN dbo.Contract C ON C.ID = B.Con_ID
                                CROSS APPLY dbo.GetBilCountByCon(B.Con_ID) BCC
                                CROSS APPLY dbo.GetBilConfirmSumByCon(B.Con_ID) BICS
                                WHERE 1 = 1");
            if (sDate > 0)
                dynamicCondition += " AND @sDate <= B.TarikhConfirm";
            if (eDate > 0)
                dynamicCondition += " AND B.TarikhConfirm <= @eDate";
            if (lstIds.Any())
                dynamicCondition += @" AND B.ID IN (" + string.Join(",", lstIds) + ")";
            if (lstFc_IDs.Any())
                dynamicCondition += @" AND B.FC_ID IN (" + string.Join(",", lstFc_IDs) + ")";
            if (lstOrg_IDs.Any())
                dynamicCondition += @" AND B.Pro_ID_VahedMali IN (" + string.Join(",", lstOrg_IDs) + ")";
            if (lstUser_IDs.Any())
                dynamicCondition += @" AND U.Use_ID IN (" + string.Join(",", lstUser_IDs) + ")";

            var lstBilling = Cnn.Query<BillingView>(dynamicCondition, new { sDate, eDate }).ToList();
            return lstBilling;
        }

        /// <summary>
        /// Counts billings under the same 0-as-wildcard filter used by FindFreeCode.
        /// </summary>
        public int GetBillingCount(int fcId, int orgId, HesabdariDBDataContext db)
        {
            return db.Billings.Count(r => (fcId == 0 || r.FC_ID == fcId) && (orgId == 0 || r.Pro_ID_VahedMali == orgId));
        }

        /// <summary>
        /// Returns the highest BargehTax ID for this Mat_ID_Bargeh, or 0 when there is none, which
        /// also keeps Max off an empty set.
        /// </summary>
        public int GetLastTaxId(long matId, HesabdariDBDataContext db)
        {
            if (!db.BargehTaxs.Any(r => r.Mat_ID_Bargeh == matId))
                return 0;

            return db.BargehTaxs.Where(r => r.Mat_ID_Bargeh == matId).Max(r => r.ID);
        }

        public BargehTax GetBargehTaxById(int id, HesabdariDBDataContext db)
        {
            return db.BargehTaxs.FirstOrDefault(r => r.ID == id);
        }

        /// <summary>
        /// 1400/10/6
        /// تبدیل وضعیت صورت وضعیت به تایید شده و ثبت تاریخ تایید
        /// </summary>
        public bool FinalizeBilling(int id, int tarikh, int domIdStatus, HesabdariDBDataContext db)
        {
            // Only the confirmation date and status are changed and saved; returns true once
            // saved.
            var dbBilling = GetByID(id, db);
            dbBilling.TarikhConfirm = tarikh;
            dbBilling.Dom_ID_Status = domIdStatus;
            db.SaveChanges();
            return true;
        }

        /// <summary>
        /// 1401/06/10
        /// دریافت سند مرتبط با صورت وضعیت وارد شده
        /// </summary>
        public Voucher GetVoucher(int id, HesabdariDBDataContext db)
        {
            // Joins the reference rows to Vouchers and returns the first voucher whose reference
            // row has this Bil_ID, or null.
            var result = db.VoucherRefrenceIDs.Join(
              db.Vouchers, r => r.Vou_ID, vou => vou.ID, (r, vou) => new { r, vou })
              .Where(r => r.r.Bil_ID == id)
              .Select(r => r.vou).FirstOrDefault();
            return result;
        }

        /// <summary>
        /// 1402/10/4
        /// دریافت مجموع صورت وضعیت های مربوط به قرارداد
        /// </summary>
        public decimal GetSumBillingPriceOfContract(int conId, int bilIdExpect, HesabdariDBDataContext db)
        {
            // Sums QuantityConfirm times PriceConfirm over every item of the contract's billings,
            // leaving out bilIdExpect. Items 3×100 and 2×50 give 400. Quantity is cast to decimal
            // before the multiply, so the product is computed in decimal.
            var result = db.Billings.Join(
               db.BillingItems, b => b.ID, bi => bi.Bil_ID, (b, bi) => new { b, bi })
               .Where(r => r.b.Con_ID == conId && r.b.ID != bilIdExpect)
               .Select(r => (decimal)r.bi.QuantityConfirm * r.bi.PriceConfirm).Sum();

            return result;
        }

        /// <summary>
        /// 1403/09/21
        /// تشخیص قطعی بودن صورت وضعیت
        /// </summary>
        public bool HasDefiniteBilling(int conId, int idExpect, HesabdariDBDataContext db)
        {
            // True when any other billing of the contract has Dom_ID_Type 2056; the billing with
            // ID idExpect is left out so it is not counted against itself.
            var IDs = db.Billings.Where(r => r.Con_ID == conId && r.ID != idExpect && r.Dom_ID_Type == 2056)
                .Select(r => r.ID);
            return IDs.Any();
        }

        /// <summary>
        /// دریافت قرارداد
        /// </summary>
        public Contract GetContractByID(int id, HesabdariDBDataContext db)
        {
            return db.Contracts.FirstOrDefault(r => r.ID == id);
        }

        /// <summary>
        /// 1404/7/14
        /// کد وضعیت صورت حساب پارامتر ورودی را بر می گرداند
        /// </summary>
        public int GetBillingStatus(int id, HesabdariDBDataContext db)
        {
            // 0 is returned when no billing has this ID.
            int status = 0;
            var item = db.Billings.FirstOrDefault(r => r.ID == id);
            if (item != null)
                status = item.Dom_ID_Status;
            return status;
        }

        /// <summary>
        /// 1404/7/14
        /// تاریخ تایید وضعیت صورتحساب ورودی را بر می گرداند
        /// </summary>
        public int GetBillingConfirmDate(int id, HesabdariDBDataContext db)
        {
            int confirmDate = 0;
            var item = db.Billings.FirstOrDefault(r => r.ID == id);
            if (item != null)
                confirmDate = item.TarikhConfirm ?? 0;
            return confirmDate;
        }

        /// <summary>
        /// ردیف های قرارداد: کالا یا خدمت، با کد و عنوان کالا یا تفصیلی آن
        /// </summary>
        public List<ContractItemsSelector> GetContractItems(int conId, HesabdariDBDataContext db)
        {
            // Two queries: کالا items join Kalas, and خدمت items join Tafsilis, with Reference_ID
            // widened to long and the Tafsili code cast to int. Inner joins drop items whose
            // reference row is missing, and items of any other service type are not returned.
            int kala = (int)Enums.ContractItemServiceType.کالا, khedmat = (int)Enums.ContractItemServiceType.خدمت;
            var lst = (from ci in db.ContractItems
                       join k in db.Kalas on ci.Reference_ID equals k.ID
                       where ci.Con_ID == conId && ci.Dom_ID_Service == kala
                       select new ContractItemsSelector() { CI_ID = ci.ID, Dom_ID_Service = ci.Dom_ID_Service, Reference_ID = ci.Reference_ID, Code = k.Code, Title = k.Title, Quantity = ci.Quantity, Price = ci.Price })
                       .ToList();
            lst.AddRange(from ci in db.ContractItems
                         join t in db.Tafsilis on (long)ci.Reference_ID equals t.ID
                         where ci.Con_ID == conId && ci.Dom_ID_Service == khedmat
                         select new ContractItemsSelector() { CI_ID = ci.ID, Dom_ID_Service = ci.Dom_ID_Service, Reference_ID = ci.Reference_ID, Code = (int)t.Code, Title = t.Title, Quantity = ci.Quantity, Price = ci.Price });
            // The row label is the enum member's name for its service type.
            foreach (var row in lst)
                row.Dom_Title_RowService = ((Enums.ContractItemServiceType)row.Dom_ID_Service).ToString();
            // Both groups are merged and sorted by CI_ID, so the two kinds come back mixed in
            // contract row order.
            return lst.OrderBy(r => r.CI_ID).ToList();
        }

    }
}

/*
 * Reads cost bills for the current company and returns them as CostBillView rows, each with its
 * line total and, when asked, its contract and voucher. GetAll gets detail rows through LINQ on
 * the inherited cnn, filters them by text, and requires two party records per bill. It then
 * groups, sorts and pages the rows in memory. GetAllView filters by bill type, fiscal years and a
 * date range in one query. It then runs one contract lookup per row, plus one voucher lookup when
 * loadVoucher is true.
 */
using Dapper;
using ALSARIA.Entity;
using ALSARIA.Entity.Business;
using ALSARIA.Trade.Billing_BLL.Models;
using ALSARIA.Trade.Base_BLL.Dal;
using ALSARIA.Users_BLL.Dal;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace ALSARIA.Trade.Billing_BLL.Dal
{
    public class CostBillDal : BargehDal
    {
        public CostBillDal(CurrentUserView currentUser) : base(currentUser) { }

        /// <summary>
        /// Returns one page of bills whose detail rows have Sath_No 3, newest Tarikh first. A null
        /// or empty search returns every such bill. o is not read.
        /// </summary>
        public List<CostBillView> GetAll(int skip, int take, string search, string o)
        {
            var q = (from b in cnn.GetTable<ALSARIA.Entity.Bargeh>()
                     join bd in cnn.GetTable<ALSARIA.Entity.BargehDetail>() on b.ID equals bd.Bargeh_ID
                     join con in cnn.GetTable<ALSARIA.Entity.Contract>() on bd.Con_ID equals con.ID
                     where bd.Sath_No == 3 && b.Com_ID == comId
                     select new
                     {
                         b,
                         bd,
                         con
                     });
            // The search text is matched against one string of description, party, invoice-number
            // and date joined by "|". Text that spans two of these fields can still match across
            // the separator.
            if (search != null && search != "")
            {
                q = q.Where(c => DbFunc.LikeQueryTamaam(c.b.Sharh + "|" + c.b.Tarafeh + "|" + c.b.SoratMoshakhase + "|" + c.b.Tarikh, search));
            }


            // Both Tafsili joins are inner joins. A bill is dropped when its Taf_ID_Shakhs or
            // Taf_ID_Atefayi has no Tafsili row with P2CsType 4 and P4KalaType 3.
            var p = (from qq in q
                     join t in cnn.GetTable<ALSARIA.Entity.Tafsili>() on new
                     {
                         HI_CsType = (byte?)4,
                         HI_KalaType = (byte?)3,
                         HI_TafsiliID = qq.b.Taf_ID_Shakhs
                     } equals new
                     {
                         HI_CsType = t.P2CsType,
                         HI_KalaType = t.P4KalaType,
                         HI_TafsiliID = t.ID
                     }
                     join t2 in cnn.GetTable<ALSARIA.Entity.Tafsili>() on new
                     {
                         HI_CsType = (byte?)4,
                         HI_KalaType = (byte?)3,
                         HI_TafsiliID = qq.b.Taf_ID_Atefayi
                     } equals new
                     {
                         HI_CsType = t2.P2CsType,
                         HI_KalaType = t2.P4KalaType,
                         HI_TafsiliID = t2.ID
                     }
                     select new { qq.b, qq.bd, qq.con, t, t2 }).AsEnumerable()
                     .GroupBy(qq => new { qq.b, qq.con, qq.t, qq.t2 }, qq => new { qq.b, qq.bd, qq.con })
                     .Select(grp => new CostBillView()
                     {
                         ID = grp.Key.b.ID,
                         Mat_ID = grp.Key.b.Mat_ID,
                         Code = grp.Key.b.Code,
                         CodeKarbar = grp.Key.b.Kar_ID,
                         Con_ID = (grp.Key.b.Con_ID == null ? 0 : grp.Key.b.Con_ID.Value),
                         Con_Code = grp.Key.con.Code,
                         Con_Title = grp.Key.con.Title,
                         Taf_Code = grp.Key.t.Code,
                         Taf_Title = grp.Key.t.Title,
                         Taf_Title_Atf = grp.Key.t2.Title,
                         SaatSabt = (grp.Key.b.SaatSabt == null ? (short)0 : grp.Key.b.SaatSabt.Value),
                         Sharh = grp.Key.b.Sharh,
                         Tarikh = grp.Key.b.Tarikh,
                         JamKala = grp.Sum(a => (decimal)a.bd.Tedad * (decimal)a.bd.Meghdar1 * (decimal)a.bd.Meghdar2 * a.bd.Mablagh),
                         TarikhSabt = (grp.Key.b.TarikhSabt == null ? 0 : grp.Key.b.TarikhSabt.Value),
                         Vaziat = (grp.Key.b.Dom_ID_Vaziat == null ? (byte)0 : grp.Key.b.Dom_ID_Vaziat.Value),
                     });

            // Sorting and Skip/Take run on the in-memory list, so paging works on the grouped rows
            // and not on detail rows.
            p = p.OrderByDescending(c => c.Tarikh);
            return p.Skip(skip).Take(take).ToList();
        }

        /// <summary>
        /// صورتحساب های هزینه شرکت در سالهای مالی و بازه تاریخ (لیست خالی یا صفر: بدون شرط) با جمع مبالغ و سند آنها
        /// </summary>
        public List<CostBillView> GetAllView(List<int> lstFc_IDs, int sDate, int eDate, bool loadVoucher, HesabdariDBDataContext db)
        {
            short noe = (short)Enums.NoeBargeh.صورتحسابهزینه;
            // An empty lstFc_IDs or a zero sDate/eDate removes that condition. Only bills whose
            // Dom_ID_Noe equals the cost-bill type are returned.
            var lst = (from b in db.Bargehs
                       where b.Com_ID == comId && b.Dom_ID_Noe == noe
                           && (lstFc_IDs.Count == 0 || lstFc_IDs.Contains(b.FC_ID))
                           && (sDate == 0 || b.Tarikh >= sDate) && (eDate == 0 || b.Tarikh <= eDate)
                       orderby b.Tarikh descending
                       select new CostBillView()
                       {
                           ID = b.ID,
                           Mat_ID = b.Mat_ID,
                           Code = b.Code,
                           Tarikh = b.Tarikh,
                           Con_ID = b.Con_ID ?? 0,
                           Sharh = b.Sharh,
                           Vaziat = b.Dom_ID_Vaziat ?? 0,
                           CodeKarbar = b.Kar_ID,
                           TarikhSabt = b.TarikhSabt ?? 0,
                           SaatSabt = b.SaatSabt ?? 0,
                           JamKala = db.BargehDetails.Where(bd => bd.Bargeh_ID == b.ID).Sum(bd => (decimal?)bd.Tedad * (decimal)bd.Meghdar1 * (decimal)bd.Meghdar2 * bd.Mablagh) ?? 0,
                       }).ToList();
            foreach (var row in lst)
            {
                // A bill without a contract has Con_ID 0 here. It is looked up like any other ID,
                // and Con_Code and Con_Title stay unset when nothing matches.
                var con = db.Contracts.FirstOrDefault(r => r.ID == row.Con_ID);
                if (con != null)
                {
                    row.Con_Code = con.Code;
                    row.Con_Title = con.Title;
                }
                if (!loadVoucher)
                    continue;
                // The voucher is found through VoucherRefrenceIDs by bill ID. With several linked
                // vouchers, FirstOrDefault has no ordering to choose among them.
                var vou = (from r in db.VoucherRefrenceIDs
                           join v in db.Vouchers on r.Vou_ID equals v.ID
                           where r.Bar_ID == row.ID
                           select v).FirstOrDefault();
                if (vou != null)
                {
                    row.Vou_ID = vou.ID;
                    row.Vou_Code = vou.Code;
                    row.Vou_Tarikh = vou.Tarikh;
                }
            }
            return lst;
        }
    }
}

/*
 * Drives the two bargeh services, cost bills and contract deductions, plus the cost-bill DAL,
 * against an Erp fixture. Shared helpers build a valid bargeh and its details; each test then
 * calls Add, Update, Delete, CheckFormFields, GetAllView or GetAll and reads the outcome back
 * through erp.Db or a new context built from the user's DbOptions. Refusals are compared with the
 * message string Erp.Refused yields. Several tests set up two blocking conditions at once, which
 * fixes the order in which the services report them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Enums;
using ALSARIA.Trade.Billing_BLL.Dal;
using ALSARIA.Utility;
using Xunit;

namespace ALSARIA.Trade.Billing_BLL.Tests
{
    /// <summary>
    /// Cost bills (CostBillBll) and contract deductions (DeductionContractBll): both are bargehs.
    /// </summary>
    public class BargehBllTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so no Erp is shared between
        /// tests.
        /// </summary>
        readonly Erp erp = new Erp();

        /// <summary>
        /// A zero tarikh falls back to Erp.Today, so helpers pass 0 for today. Taf_ID_Moshtari and
        /// Taf_ID_Shakhs are 3 and Taf_ID_Atefayi 4, the Tafsili ids the DAL test saves to get
        /// codes and titles back.
        /// </summary>
        static Bargeh NewBargeh(int tarikh = 0)
        {
            return new Bargeh() { FC_ID = 1, Pro_ID_VahedMali = 5, Con_ID = 1, Taf_ID_Moshtari = 3, Taf_ID_Shakhs = 3, Taf_ID_Atefayi = 4, Tarikh = tarikh == 0 ? Erp.Today : tarikh, Sharh = "هزینه حمل" };
        }

        /// <summary>
        /// One detail per amount at Sath_No 3 with Tedad 2 and Meghdar1 1, so each adds Mablagh × 2
        /// to the JamKala sums; Meghdar2 is left unset.
        /// </summary>
        static List<BargehDetail> Details(params decimal[] amounts)
        {
            return amounts.Select(a => new BargehDetail() { Con_ID = 1, Sath_No = 3, Tedad = 2, Meghdar1 = 1, Mablagh = a }).ToList();
        }

        /// <summary>
        /// No amounts means a single detail of 10. Add fills ID, Code and Mat_ID into the bargeh it
        /// receives, so returning it lets tests read them.
        /// </summary>
        Bargeh AddCostBill(int tarikh = 0, params decimal[] amounts)
        {
            var bargeh = NewBargeh(tarikh);
            new CostBillBll(erp.User).Add(bargeh, Details(amounts.Length == 0 ? new[] { 10m } : amounts), erp.Db);
            return bargeh;
        }

        Bargeh AddDeduction()
        {
            var bargeh = NewBargeh();
            new DeductionContractBll(erp.User).Add(bargeh, Details(10), erp.Db);
            return bargeh;
        }

        /// <summary>
        /// Clone without details, so the rows Update stores come only from the list passed beside
        /// the bargeh.
        /// </summary>
        static Bargeh Copy(Bargeh bargeh)
        {
            var copy = bargeh.Clone();
            copy.BargehDetails = new List<BargehDetail>();
            return copy;
        }

        [Fact]
        public void CostBill_Add_saves_a_draft_with_cloned_details_a_matter_and_the_users_last_activity()
        {
            var details = Details(10, 20);
            var bargeh = NewBargeh();
            Assert.True(new CostBillBll(erp.User).Add(bargeh, details, erp.Db));

            var read = new CostBillBll(erp.User).GetByID(bargeh.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            // First bargeh in the fixture: ID and Code 1, company and user 1.
            Assert.Equal((1, 1, 1, 1), (read.ID, read.Code, read.Com_ID, read.Kar_ID));
            Assert.Equal(((short)BargehState.پسنویس, (short)NoeBargeh.صورتحسابهزینه, Erp.Today), (read.Dom_ID_Vaziat.Value, read.Dom_ID_Noe, read.TarikhSabt.Value));
            // Each detail gets its own Guid, and Meghdar2, unset by the helper, comes back as 1.0.
            Assert.Equal(2, read.BargehDetails.Select(r => r.Guid).Distinct().Count());
            Assert.All(read.BargehDetails, r => Assert.Equal((1.0, 1.0), (r.Meghdar1, r.Meghdar2)));
            // The caller's detail objects are not the ones attached to the bargeh: Add stores
            // clones.
            Assert.DoesNotContain(details[0], bargeh.BargehDetails);
            var matter = erp.Db.Matters.Single(r => r.ID == read.Mat_ID);
            Assert.Equal(((int)MatterType.صورتحسابهزینه, 1), (matter.Dom_ID_Type, matter.CodeKarbar));
            // Exactly one last-activity row, pointing at user 1, the cost-bill type and bargeh 1.
            var activity = erp.Db.AkharinFaaliats.Single();
            Assert.Equal((1, (short)NoeBargeh.صورتحسابهزینه, 1), (activity.Kar_ID, activity.Dom_ID_NoeBargeh, activity.Bar_ID));
            Assert.Contains(erp.Db.MatterProperties, r => r.Mat_ID == read.Mat_ID && r.Dom_ID == 1235);
        }

        [Fact]
        public void CostBill_Add_refuses_a_closed_cycle_a_date_out_of_its_year_a_duplicate_and_a_full_demo_licence()
        {
            var bll = new CostBillBll(erp.User);
            // Cycle 3 is closed and its Code is the current year, since Tarikh / 10000 drops month
            // and day.
            erp.Save(new Finance_Cycle() { ID = 3, Code = Erp.Today / 10000, IsClosed = true });
            var closed = NewBargeh();
            closed.FC_ID = 3;
            Assert.EndsWith("بسته شده است", Erp.Refused(() => bll.Add(closed, Details(10), erp.Db)));
            // Today - 10000 is the same month and day a year earlier, outside cycle 1's year.
            Assert.Equal(FarsiMessages.TarikhEshtebahAst, Erp.Refused(() => AddCostBill(Erp.Today - 10000)));

            // With one cost bill saved, ID 1 and Code 1 are both taken, yet the first deduction
            // still gets Code 1 because codes run per bargeh type.
            AddCostBill();
            var byId = NewBargeh();
            byId.ID = 1;
            Assert.Equal(FarsiMessages.CodeTekrariAst, Erp.Refused(() => bll.Add(byId, Details(10), erp.Db)));
            var byCode = NewBargeh();
            byCode.Code = 1;
            Assert.Equal(FarsiMessages.CodeTekrariAst, Erp.Refused(() => bll.Add(byCode, Details(10), erp.Db)));
            Assert.Equal(1, AddDeduction().Code);

            // Fifty more cost-bill rows, ids 10 to 59, bring the count to 51 and trip the
            // demo-licence refusal; deductions are not held back and take Code 2.
            erp.Save(Enumerable.Range(10, 50).Select(i => new Bargeh() { ID = i, Dom_ID_Noe = (short)NoeBargeh.صورتحسابهزینه }).ToArray());
            Assert.Contains("نسخه ی نمایشی", Erp.Refused(() => AddCostBill()));
            Assert.Equal(2, AddDeduction().Code);
        }

        [Fact]
        public void CostBill_CheckFormFields_names_each_missing_field()
        {
            var bll = new CostBillBll(erp.User);
            Assert.Equal(FarsiMessages.EntityIsNull, Erp.Refused(() => bll.CheckFormFields(null, Details(10), erp.Db, false)));
            // Each case breaks one field of a form that otherwise passes and expects that field's
            // message; d[1] is the second of two details.
            var cases = new (Action<Bargeh, List<BargehDetail>> change, string message)[]
            {
                ((b, d) => b.FC_ID = 0, FarsiMessages.AkharinMaliMovjoodNist),
                ((b, d) => b.Pro_ID_VahedMali = 0, FarsiMessages.ProIDVahedMaliDehniIsNull),
                ((b, d) => b.Con_ID = null, FarsiMessages.ContractNotDefinied),
                ((b, d) => b.Taf_ID_Moshtari = 0, FarsiMessages.Taf_ID_MoshtariNotDefined),
                ((b, d) => b.Tarikh = 0, FarsiMessages.TarikhEshtebahAst),
                ((b, d) => d.Clear(), FarsiMessages.DetailNotFound),
                ((b, d) => d[1].Mablagh = 0, FarsiMessages.AmountNotDefined),
                ((b, d) => d[1].Tedad = 0, FarsiMessages.CountNotDefined),
            };
            // A fresh bargeh and details per case, checked first to pass, so the refusal comes
            // only from the change.
            foreach (var c in cases)
            {
                var bargeh = NewBargeh();
                var details = Details(10, 20);
                bll.CheckFormFields(bargeh, details, erp.Db, false);
                c.change(bargeh, details);
                Assert.Equal(c.message, Erp.Refused(() => bll.CheckFormFields(bargeh, details, erp.Db, false)));
            }
            // With the edit flag true, a new bargeh of ID 0 has no stored row, so the check ends
            // in NoRecordFound.
            Assert.Equal(FarsiMessages.NoRecordFound, Erp.Refused(() => bll.CheckFormFields(NewBargeh(), Details(10), erp.Db, true)));
        }

        [Fact]
        public void CostBill_Update_replaces_details_and_logs_the_old_json_and_is_refused_after_a_voucher()
        {
            var bargeh = AddCostBill(0, 10);
            var edited = Copy(bargeh);
            edited.Sharh = "ویرایش شده";
            Assert.True(new CostBillBll(erp.User).Update(edited, Details(70, 80), erp.Db));

            var read = new CostBillBll(erp.User).GetByID(bargeh.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal(("ویرایش شده", bargeh.Mat_ID), (read.Sharh, read.Mat_ID));
            Assert.Equal(new[] { 70m, 80m }, read.BargehDetails.Select(r => r.Mablagh).OrderBy(r => r));
            // Dom_ID 1236 is the update log: Value holds the old details as JSON with Mablagh 10,
            // Description the new Sharh.
            var log = erp.Db.MatterProperties.Single(r => r.Dom_ID == 1236);
            Assert.Contains("\"Mablagh\":10", log.Value);
            Assert.Contains("ویرایش شده", log.Description);

            erp.Save(new VoucherRefrenceID() { Vou_ID = 1, Bar_ID = bargeh.ID });
            Assert.StartsWith(FarsiMessages.EmkanAdamVirayeshBargeh, Erp.Refused(() => new CostBillBll(erp.User).Update(Copy(bargeh), Details(5), erp.Db)));
        }

        [Fact]
        public void CostBill_Delete_removes_and_logs_and_is_refused_in_a_closed_cycle_or_after_a_voucher()
        {
            var bll = new CostBillBll(erp.User);
            var first = AddCostBill();
            var second = AddCostBill();
            // first gets a BargehProperty to be removed with it; second is tied to voucher 1.
            erp.Save(new BargehProperty() { Bargeh_ID = first.ID }, new VoucherRefrenceID() { Vou_ID = 1, Bar_ID = second.ID });

            // Deleting first removes its details and property and logs Dom_ID 1237 on its matter,
            // leaving second.
            Assert.True(bll.Delete(first.ID, erp.Db));
            Assert.Equal(new[] { second.ID }, erp.Db.Bargehs.Select(r => r.ID));
            Assert.DoesNotContain(erp.Db.BargehDetails, r => r.Bargeh_ID == first.ID);
            Assert.Empty(erp.Db.BargehProperties);
            Assert.Contains(erp.Db.MatterProperties, r => r.Dom_ID == 1237 && r.Mat_ID == first.Mat_ID);

            Assert.StartsWith(FarsiMessages.EmkanAdamVirayeshBargeh, Erp.Refused(() => bll.Delete(second.ID, erp.Db)));
            // Closing the only cycle turns second's refusal from the voucher message into the
            // closed-cycle one, so the cycle check runs first.
            erp.Db.Finance_Cycles.Single().IsClosed = true;
            erp.Db.SaveChanges();
            Assert.EndsWith("بسته شده است", Erp.Refused(() => bll.Delete(second.ID, erp.Db)));
        }

        [Fact]
        public void CostBill_GetAllView_lists_the_companys_cost_bills_by_cycle_and_date_with_sums_and_vouchers()
        {
            // Today minus its month-day part plus 101 is the first day of the current year;
            // details 10 and 5.
            var older = AddCostBill(Erp.Today - Erp.Today % 10000 + 101, 10, 5);
            var newer = AddCostBill(0, 7);
            AddDeduction();
            // A cost bill of company 2, and voucher 8 linked to newer, hidden while the
            // project-voucher setting is off.
            erp.Save(new Bargeh() { ID = 50, Com_ID = 2, Dom_ID_Noe = (short)NoeBargeh.صورتحسابهزینه, FC_ID = 1, Tarikh = Erp.Today },
                new Voucher() { ID = 8, Code = 80, Tarikh = Erp.Today }, new VoucherRefrenceID() { Vou_ID = 8, Bar_ID = newer.ID });
            var bll = new CostBillBll(erp.User);

            // An empty cycle list and zero bounds mean no filter; rows come newest first, without
            // the deduction or company 2's bill.
            var all = bll.GetAllView(new List<int>(), 0, 0, erp.Db);
            Assert.Equal(new[] { newer.ID, older.ID }, all.Select(r => r.ID));
            // JamKala sums Mablagh × Tedad: newer 7 × 2 = 14, older (10 + 5) × 2 = 30.
            Assert.Equal((14m, 30m, 10, "قرارداد ساخت"), (all[0].JamKala, all[1].JamKala, all[1].Con_Code, all[1].Con_Title));
            Assert.Null(all[0].Vou_ID);
            // The second argument is a lower date bound and the third an upper one: up to older's
            // date keeps older, from newer's date keeps newer; cycle 2 has no rows.
            Assert.Equal(new[] { older.ID }, bll.GetAllView(new List<int>() { 1 }, 0, older.Tarikh, erp.Db).Select(r => r.ID));
            Assert.Equal(new[] { newer.ID }, bll.GetAllView(new List<int>(), newer.Tarikh, 0, erp.Db).Select(r => r.ID));
            Assert.Empty(bll.GetAllView(new List<int>() { 2 }, 0, 0, erp.Db));

            erp.Save(new Setting() { Name = Setting.ProjectVoucherSystem, Value = true });
            var withVoucher = bll.GetAllView(new List<int>(), 0, 0, erp.Db)[0];
            Assert.Equal((8, 80, Erp.Today), (withVoucher.Vou_ID.Value, withVoucher.Vou_Code.Value, withVoucher.Vou_Tarikh.Value));
        }

        [Fact]
        public void CostBillDal_GetAll_pages_level_3_rows_newest_first_and_searches_every_word()
        {
            erp.Save(new Tafsili() { ID = 3, Code = 30, Title = "پیمانکار", P2CsType = 4, P4KalaType = 3 },
                new Tafsili() { ID = 4, Code = 40, Title = "عاطفی", P2CsType = 4, P4KalaType = 3 });
            var older = AddCostBill(Erp.Today - Erp.Today % 10000 + 101, 10, 5);
            var newer = AddCostBill(0, 7);
            // A Sath_No 2 row of 1000 on newer that the listing ignores: newer's JamKala stays 14.
            erp.Db.BargehDetails.Add(new BargehDetail() { Bargeh_ID = newer.ID, Con_ID = 1, Sath_No = 2, Tedad = 1, Meghdar1 = 1, Meghdar2 = 1, Mablagh = 1000 });
            erp.Db.Bargehs.Find(older.ID).Tarafeh = "شرکت آلفا";
            erp.Db.SaveChanges();
            var dal = new CostBillDal(erp.User);

            var all = dal.GetAll(0, 10, null, null);
            Assert.Equal(new[] { newer.ID, older.ID }, all.Select(r => r.ID));
            Assert.Equal((14m, 30L, "پیمانکار", "عاطفی", 10), (all[0].JamKala, all[0].Taf_Code, all[0].Taf_Title, all[0].Taf_Title_Atf, all[0].Con_Code));
            // Paging (1, 1) returns just the second row, older.
            Assert.Equal(new[] { older.ID }, dal.GetAll(1, 1, null, null).Select(r => r.ID));
            // Every word must appear: آلفا is in older's Tarafeh and حمل in its Sharh; newer has
            // حمل but not آلفا.
            Assert.Equal(new[] { older.ID }, dal.GetAll(0, 10, "آلفا حمل", null).Select(r => r.ID));
            // بتا appears nowhere, so one missing word empties the result.
            Assert.Empty(dal.GetAll(0, 10, "آلفا بتا", null));
            Assert.Empty(new CostBillDal(new CurrentUserView() { ID = 1, Com_ID = 2, DbOptions = erp.User.DbOptions }).GetAll(0, 10, null, null));
        }

        [Fact]
        public void Deduction_Add_saves_a_deduction_with_its_matter_and_666_details()
        {
            var bargeh = AddDeduction();
            var read = new DeductionContractBll(erp.User).GetByID(bargeh.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal(((short)NoeBargeh.کسرقراداری, (short)BargehState.پسنویس), (read.Dom_ID_Noe, read.Dom_ID_Vaziat.Value));
            Assert.Equal(666, read.BargehDetails.Single().Dom_ID_Noe);
            Assert.Equal((int)MatterType.کسر_قراردادی, erp.Db.Matters.Single(r => r.ID == read.Mat_ID).Dom_ID_Type);
            Assert.Equal((short)NoeBargeh.کسرقراداری, erp.Db.AkharinFaaliats.Single().Dom_ID_NoeBargeh);
        }

        [Fact]
        public void Deduction_CheckFormFields_needs_a_count_and_one_of_the_two_amounts()
        {
            var bll = new DeductionContractBll(erp.User);
            var details = Details(10);
            // Meghdar1 2 passes; with Meghdar1 0 and Meghdar2 unset the check fails, and Meghdar2
            // 3 does not help while Tedad is 0, each time with CountNotDefined.
            details[0].Meghdar1 = 2;
            bll.CheckFormFields(NewBargeh(), details, erp.Db, false);
            details[0].Meghdar1 = 0;
            Assert.Equal(FarsiMessages.CountNotDefined, Erp.Refused(() => bll.CheckFormFields(NewBargeh(), details, erp.Db, false)));
            details[0].Meghdar2 = 3;
            details[0].Tedad = 0;
            Assert.Equal(FarsiMessages.CountNotDefined, Erp.Refused(() => bll.CheckFormFields(NewBargeh(), details, erp.Db, false)));
            // This bargeh lacks both customer and date, and the customer message is the one
            // reported.
            Assert.Equal(FarsiMessages.Taf_ID_MoshtariNotDefined, Erp.Refused(() => bll.CheckFormFields(new Bargeh() { FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1 }, Details(1), erp.Db, false)));
        }

        [Fact]
        public void Deduction_Update_replaces_details_with_666_and_is_refused_by_any_voucher_reference_or_store_import()
        {
            var bargeh = AddDeduction();
            var bll = new DeductionContractBll(erp.User);
            // Update replaces the detail of 10 with 30 and 40, both stored with Dom_ID_Noe 666,
            // and logs the old 10 under Dom_ID 1236.
            Assert.True(bll.Update(Copy(bargeh), Details(30, 40), erp.Db));
            var read = bll.GetByID(bargeh.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal(new[] { (30m, 666), (40m, 666) }, read.BargehDetails.Select(r => (r.Mablagh, r.Dom_ID_Noe)).OrderBy(r => r));
            Assert.Contains(erp.Db.MatterProperties, r => r.Dom_ID == 1236 && r.Value.Contains("\"Mablagh\":10"));

            // A commercial store import blocks editing with the commercial-store message; with
            // Commercial false the store-accounting message comes instead.
            var import = new StoreVoucherImport() { Bar_ID = bargeh.ID, Commercial = true };
            erp.Save(import);
            Assert.Contains("انبار بازرگانی", Erp.Refused(() => bll.Update(Copy(bargeh), Details(5), erp.Db)));
            import.Commercial = false;
            erp.Db.SaveChanges();
            Assert.Contains("حسابداری انبار", Erp.Refused(() => bll.Update(Copy(bargeh), Details(5), erp.Db)));
            // Even a reference with Vou_ID 0 blocks Update, and its message wins over the store
            // import still present.
            erp.Save(new VoucherRefrenceID() { Vou_ID = 0, Bar_ID = bargeh.ID });
            Assert.StartsWith(FarsiMessages.EmkanAdamVirayeshBargeh, Erp.Refused(() => bll.Update(Copy(bargeh), Details(5), erp.Db)));
        }

        [Fact]
        public void Deduction_Delete_is_refused_by_a_voucher_or_store_import_and_else_removes_and_logs()
        {
            var bargeh = AddDeduction();
            var bll = new DeductionContractBll(erp.User);
            // With both a voucher reference and a store import, the voucher message is reported
            // first.
            var reference = new VoucherRefrenceID() { Vou_ID = 1, Bar_ID = bargeh.ID };
            var import = new StoreVoucherImport() { Bar_ID = bargeh.ID };
            erp.Save(reference, import);
            Assert.StartsWith(FarsiMessages.EmkanAdamVirayeshBargeh, Erp.Refused(() => bll.Delete(bargeh.ID, erp.Db)));
            // With Vou_ID 0 the reference no longer blocks Delete, unlike Update, and the store
            // import's message shows.
            reference.Vou_ID = 0;
            erp.Db.SaveChanges();
            Assert.Contains("حسابداری انبار", Erp.Refused(() => bll.Delete(bargeh.ID, erp.Db)));

            // Without the import the delete succeeds, removes the details and logs Dom_ID 1237 on
            // the matter, although the Vou_ID 0 reference remains.
            erp.Db.StoreVoucherImports.Remove(import);
            erp.Db.SaveChanges();
            Assert.True(bll.Delete(bargeh.ID, erp.Db));
            Assert.Empty(erp.Db.Bargehs);
            Assert.Empty(erp.Db.BargehDetails);
            Assert.Contains(erp.Db.MatterProperties, r => r.Dom_ID == 1237 && r.Mat_ID == bargeh.Mat_ID);
        }
    }
}

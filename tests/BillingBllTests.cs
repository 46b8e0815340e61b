/*
 * Exercises BillingBll, the contract billing service, on an Erp fixture: issuing billings with
 * items and properties, activation, licence, duplicate and contract-price limits, editing,
 * deleting, field checks, finalizing and voucher issue. Helpers build a valid billing on cycle 1,
 * organisation 5 and contract 1, and refusals are compared with the message text Erp.Refused
 * yields. Several tests stack two blocking conditions, which fixes the order in which BillingBll
 * reports them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Enums;
using ALSARIA.Utility;
using Xunit;

namespace ALSARIA.Trade.Billing_BLL.Tests
{
    public class BillingBllTests
    {
        readonly Erp erp = new Erp();

        /// <summary>
        /// No items: callers supply them either as a list to Add or through BillingItems.
        /// </summary>
        static Billing NewBilling()
        {
            return new Billing() { FC_ID = 1, Pro_ID_VahedMali = 5, Con_ID = 1, Tarikh = Erp.Today };
        }

        /// <summary>
        /// Defaults give a row worth 100 × 2 = 200, with confirmed price and quantity equal to the
        /// requested ones; Kal_ID fills the reference a type-817 row needs.
        /// </summary>
        static BillingItem Item(decimal price = 100, double quantity = 2)
        {
            return new BillingItem() { Dom_ID_RowType = 817, Kal_ID = 1, Price = price, PriceConfirm = price, Quantity = quantity, QuantityConfirm = quantity };
        }

        /// <summary>
        /// Issues through the Add overload taking item and property lists, and returns the ID Add
        /// sets on the billing.
        /// </summary>
        int Issue(params BillingItem[] items)
        {
            var billing = NewBilling();
            new BillingBll(erp.User).Add(billing, items.ToList(), new List<BillingProperty>(), erp.Db);
            return billing.ID;
        }

        [Fact]
        public void Add_issues_a_billing_that_reads_back_with_items_properties_matter_and_log()
        {
            var bll = new BillingBll(erp.User);
            var billing = NewBilling();
            Assert.True(bll.Add(billing, new List<BillingItem>() { Item(), Item(50, 1) }, new List<BillingProperty>() { new BillingProperty() }, erp.Db));

            var read = new BillingBll(erp.User).GetByID(billing.ID, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal((1, 1), (read.ID, read.Code));
            Assert.Equal(2, read.BillingItems.Count);
            Assert.All(read.BillingItems, r => Assert.False(string.IsNullOrEmpty(r.Guid)));
            Assert.False(string.IsNullOrEmpty(read.Guid));
            // Add fills the bare property in: row type 1, creator user 1, registration date today.
            var property = read.BillingProperties.Single();
            Assert.Equal((1, 1, Erp.Today), (property.Dom_ID_RowType, property.Kar_ID_Creator, property.TarikhSabt));
            Assert.Equal(1, erp.Db.Matters.Single(r => r.ID == read.Mat_ID).CodeKarbar);
            // Dom_ID 1232 is the add log on the billing's matter and carries the billing's Guid.
            Assert.Contains(erp.Db.MatterProperties, r => r.Mat_ID == read.Mat_ID && r.Dom_ID == 1232 && r.Value.Contains(billing.Guid));
            // Contract 1's total is 100 × 2 + 50 × 1 = 250.
            Assert.Equal(250m, bll.GetSumBillingPriceOfContract(1, 0, erp.Db));
            Assert.Equal(billing.ID, bll.GetByMat_ID(read.Mat_ID, erp.Db).ID);
        }

        [Fact]
        public void InitGrid_and_Init_lay_out_their_columns_100_wide()
        {
            var bll = new BillingBll(erp.User);
            // 13 grid columns and 19 form columns, each 100 wide.
            Assert.Equal(13, bll.InitGrid().Count);
            Assert.Equal(19, bll.Init().Count);
            Assert.All(bll.InitGrid().Concat(bll.Init()), r => Assert.Equal(100, r.Width));
        }

        [Fact]
        public void Add_refuses_a_missing_cycle_or_organisation_a_closed_cycle_and_a_date_out_of_its_year()
        {
            erp.Save(new Finance_Cycle() { ID = 3, Code = Erp.Today / 10000, IsClosed = true });
            var cases = new (Action<Billing> change, string message)[]
            {
                (b => b.FC_ID = 0, "سال مالی انتخاب نشده است"),
                (b => b.Pro_ID_VahedMali = 0, "واحد مالی انتخاب نشده است"),
                (b => b.FC_ID = 2, "سال مالی یافت نشد"),
                (b => b.FC_ID = 3, "سال مالی " + Erp.Today / 10000 + " بسته شده است"),
                (b => b.Tarikh -= 10000, "سال مالی انتخاب شده با تاریخ وارد شده برابر نمی باشد"),
            };
            // Each case breaks one thing on a fresh one-item billing and calls the Add overload
            // that reads items from BillingItems.
            foreach (var c in cases)
            {
                var billing = NewBilling();
                billing.BillingItems.Add(Item());
                c.change(billing);
                Assert.Equal(c.message, Erp.Refused(() => new BillingBll(erp.User).Add(billing, erp.Db)));
            }
            // None of the refused adds left a row.
            Assert.Empty(erp.Db.Billings);
        }

        [Fact]
        public void Add_refuses_when_billing_is_not_activated_or_the_demo_licence_is_full()
        {
            // Settings holds exactly one row, and switching it off makes the billing-system check
            // fail.
            var setting = erp.Db.Settings.Single();
            setting.Value = false;
            erp.Db.SaveChanges();
            Assert.Equal("سیستم صورت وضعیت فعال نشده است", Erp.Refused(() => Issue(Item())));

            setting.Value = true;
            // 51 billings on contract 2 reach the demo-licence limit while leaving contract 1's
            // totals untouched.
            erp.Save(Enumerable.Range(1, 51).Select(i => new Billing() { ID = i, Code = i, FC_ID = 1, Con_ID = 2 }).ToArray());
            Assert.Contains("نسخه ی نمایشی", Erp.Refused(() => Issue(Item())));
        }

        [Fact]
        public void Add_refuses_a_definite_billing_on_the_contract_and_a_contract_price_overrun()
        {
            // First billing 300 × 2 = 600; a second of 500 × 2 = 1000 would bring the total to
            // 1600 and is refused.
            int first = Issue(Item(300, 2));
            Assert.StartsWith("مبلغ کل صورت وضعیتهای صادر شده", Erp.Refused(() => Issue(Item(500))));
            // 400 × 1 brings the total to 1000; after that even 1 × 1 is refused, with a different
            // message.
            Issue(Item(400, 1));
            Assert.StartsWith("تمام مبلغ قرارداد", Erp.Refused(() => Issue(Item(1, 1))));

            // Raising the contract price to 5000 removes the price refusal, so the remaining one
            // comes from the first billing now having type 2056, which HasDefiniteBilling reports.
            erp.Db.Contracts.Single().Price = 5000;
            erp.Db.Billings.Find(first).Dom_ID_Type = 2056;
            erp.Db.SaveChanges();
            Assert.True(new BillingBll(erp.User).HasDefiniteBilling(1, 0, erp.Db));
            Assert.StartsWith("برای این قرارداد صورت وضعیت قطعی وجود دارد", Erp.Refused(() => Issue(Item())));
        }

        [Fact]
        public void Add_refuses_a_duplicate_id_or_code_and_codes_per_organisation_when_the_settings_say()
        {
            Issue(Item());
            var bll = new BillingBll(erp.User);
            var byId = NewBilling();
            byId.ID = 1;
            Assert.Equal(FarsiMessages.CodeTekrariAst, Erp.Refused(() => bll.Add(byId, erp.Db)));
            var byCode = NewBilling();
            byCode.Code = 1;
            Assert.Equal(FarsiMessages.CodeTekrariAst, Erp.Refused(() => bll.Add(byCode, erp.Db)));

            // Code 1 is taken, so the free code is 2 while codes are shared; once
            // CodingBasedOnOrgnization is on, organisation 6 has no billings and starts at 1.
            Assert.Equal(2, bll.FindFreeCode(1, 6, erp.Db));
            erp.Save(new Setting() { Name = Setting.CodingBasedOnOrgnization, Value = true });
            Assert.Equal(1, bll.FindFreeCode(1, 6, erp.Db));
            // Code 1 exists for organisation 5, where the issued billing sits, but not for 6; the
            // next free ID is 2.
            Assert.False(bll.ExistsCode(1, 6, 0, 1, erp.Db));
            Assert.True(bll.ExistsCode(1, 5, 0, 1, erp.Db));
            Assert.Equal(2, bll.FindFreeID(erp.Db));
        }

        /// <summary>
        /// Updates billing id with Code 1, a new Description, the given items and one bare
        /// property, and returns the billing passed in.
        /// </summary>
        Billing Edited(int id, params BillingItem[] items)
        {
            var billing = NewBilling();
            billing.ID = id;
            billing.Code = 1;
            billing.Description = "ویرایش شده";
            new BillingBll(erp.User).Update(billing, items.ToList(), new List<BillingProperty>() { new BillingProperty() }, erp.Db);
            return billing;
        }

        [Fact]
        public void Update_replaces_items_and_properties_and_logs_the_old_and_new_json()
        {
            int id = Issue(Item());
            Edited(id, Item(10, 1), Item(20, 1));

            var read = new BillingBll(erp.User).GetByID(id, new HesabdariDBDataContext(erp.User.DbOptions));
            Assert.Equal(new[] { 10m, 20m }, read.BillingItems.Select(r => r.Price).OrderBy(r => r));
            Assert.Equal(1, read.BillingProperties.Single().Kar_ID_Creator);
            Assert.Equal("ویرایش شده", read.Description);
            // Dom_ID 1233 is the update log: Value holds the old JSON with Price 100, Description
            // the new text.
            var log = erp.Db.MatterProperties.Single(r => r.Dom_ID == 1233);
            Assert.Contains("\"Price\":100", log.Value);
            Assert.Contains("ویرایش شده", log.Description);
        }

        [Fact]
        public void Update_refuses_an_unknown_finalized_or_vouchered_billing_and_another_users_billing_unless_authorised()
        {
            int id = Issue(Item());
            Assert.Equal(FarsiMessages.NoRecordFound, Erp.Refused(() => Edited(99, Item())));

            // User 2 may not touch user 1's billing until a KarbarAuthorized row lets user 2 act
            // for user 1; then the check passes without throwing.
            var other = new BillingBll(erp.NewUser(2));
            Assert.StartsWith("این صورت وضعیت توسط شما ایجاد نگردیده", Erp.Refused(() => other.CanEditOrDeleteAuthorizedUsers(id, erp.Db)));
            erp.Save(new KarbarAuthorized() { Kar_ID = 2, Kar_ID_Authorized = 1 });
            other.CanEditOrDeleteAuthorizedUsers(id, erp.Db);

            erp.Save(new VoucherRefrenceID() { Vou_ID = 1, Bil_ID = id });
            Assert.StartsWith("برای این صورت وضعیت سند صادر شده است", Erp.Refused(() => Edited(id, Item())));

            // After finalizing, the finalized message wins over the voucher one still present, so
            // the final state is checked first.
            new BillingBll(erp.User).FinalizeBilling(id, Erp.Today, (BillingStatusType)2, erp.Db);
            Assert.StartsWith("با توجه به قطعی بودن صورت وضعیت", Erp.Refused(() => Edited(id, Item())));
        }

        [Fact]
        public void Delete_removes_the_billing_its_items_properties_and_attachments_and_logs()
        {
            var billing = NewBilling();
            new BillingBll(erp.User).Add(billing, new List<BillingItem>() { Item() }, new List<BillingProperty>() { new BillingProperty() }, erp.Db);
            erp.Save(new Attachment() { Dom_ID_Type = (int)AttachmentType.صورت_وضعیت, Reference_ID = billing.ID }, new Attachment() { Dom_ID_Type = 9, Reference_ID = billing.ID });

            Assert.True(new BillingBll(erp.User).Delete(billing.ID, erp.Db));
            Assert.Empty(erp.Db.Billings);
            Assert.Empty(erp.Db.BillingItems);
            Assert.Empty(erp.Db.BillingProperties);
            // Only the type-9 attachment survives: Delete removes attachments of the billing type
            // alone.
            Assert.Equal(9, erp.Db.Attachments.Single().Dom_ID_Type);
            // Dom_ID 1234 is the delete log, carrying the billing's Guid.
            Assert.Contains(erp.Db.MatterProperties, r => r.Dom_ID == 1234 && r.Mat_ID == billing.Mat_ID && r.Value.Contains(billing.Guid));
        }

        [Fact]
        public void Delete_refuses_by_the_last_tax_a_voucher_or_an_unauthorised_user()
        {
            int id = Issue(Item());
            var bll = new BillingBll(erp.User);
            long matId = bll.GetByID(id, erp.Db).Mat_ID;
            // GetLastTaxId picks id 2, the higher one, and changing that tax changes Delete's
            // answer.
            erp.Save(new BargehTax() { ID = 1, Mat_ID_Bargeh = matId, Dom_ID_TaxSubjectType = 1, Dom_ID_TaxStatus = 1 },
                new BargehTax() { ID = 2, Mat_ID_Bargeh = matId, Dom_ID_TaxSubjectType = 2 });
            Assert.Equal(2, bll.GetLastTaxId(matId, erp.Db));
            // Last tax of subject type 2 refuses as already computed; with subject type 1 but no
            // status the refusal names the definite billing; with status 1 too the tax checks
            // pass.
            Assert.StartsWith("برای این صورت وضعیت مالیات محاسبه شده", Erp.Refused(() => bll.Delete(id, erp.Db)));
            bll.GetBargehTaxById(2, erp.Db).Dom_ID_TaxSubjectType = 1;
            erp.Db.SaveChanges();
            Assert.StartsWith("با توجه به قطعی بودن صورت وضعیت مربوطه", Erp.Refused(() => bll.Delete(id, erp.Db)));
            bll.GetBargehTaxById(2, erp.Db).Dom_ID_TaxStatus = 1;
            erp.Db.SaveChanges();

            // The next blocker is ownership: user 2 is refused.
            Assert.StartsWith("این صورت وضعیت توسط شما ایجاد نگردیده", Erp.Refused(() => new BillingBll(erp.NewUser(2)).Delete(id, erp.Db)));
            erp.Save(new VoucherRefrenceID() { Vou_ID = 1, Bil_ID = id });
            // A voucher reference also blocks; unknown id 99 gets the not-found text, and the
            // billing is still there.
            Assert.StartsWith("برای این صورت وضعیت سند صادر شده است", Erp.Refused(() => bll.Delete(id, erp.Db)));
            Assert.Equal("اطلاعاتی پیدا نشد", Erp.Refused(() => bll.Delete(99, erp.Db)));
            Assert.Single(erp.Db.Billings);
        }

        [Fact]
        public void CheckFormFields_names_each_missing_field_and_passes_a_good_form()
        {
            var bll = new BillingBll(erp.User);
            Assert.Equal("اطلاعاتی برای بررسی یافت نشد", Erp.Refused(() => bll.CheckFormFields(null, false, erp.Db)));
            // Each case breaks one field of a two-row form that first passes: row 0 is type 817
            // with Kal_ID, row 1 type 818 with Taf_ID 7, and row messages count from 0. Year ×
            // 10000 + 1301 is month 13, an invalid date. Row 1 without Kal_ID and row 0 without
            // Taf_ID both pass, so each reference is required only for its own row type.
            var cases = new (Action<Billing> change, string message)[]
            {
                (b => b.Tarikh = Erp.Today / 10000 * 10000 + 1301, "تاریخ صورت وضعیت مشخص نشده یا معتبر نمی باشد"),
                (b => b.Con_ID = 0, "شماره قرارداد مشخص نشده است"),
                (b => b.FC_ID = 0, "سال مالی انتخاب نشده است"),
                (b => b.Pro_ID_VahedMali = 0, "واحد مالی انتخاب نشده است"),
                (b => b.BillingItems.Clear(), "ردیف های صورت وضعیت تعریف نشده است"),
                (b => b.BillingItems[1].Dom_ID_RowType = 0, "نوع ردیف 1 مشخص نشده است"),
                (b => b.BillingItems[1].Price = 0, "قیمت رابط قرارداد مشخص نشده است"),
                (b => b.BillingItems[1].PriceConfirm = 0, "قیمت تایید شده رابط مشخص نشده است"),
                (b => b.BillingItems[1].Quantity = 0, "تعداد رابط قرارداد ردیف 1 مشخص نشده است"),
                (b => b.BillingItems[1].QuantityConfirm = 0, "تعداد تایید شده رابط ردیف 1 مشخص نشده است"),
                (b => b.BillingItems[0].Kal_ID = 0, "کد رابط در ردیف 0 مشخص نشده است"),
                (b => b.BillingItems[1].Taf_ID = null, "کد خدمت در ردیف 1 مشخص نشده است"),
            };
            foreach (var c in cases)
            {
                var billing = NewBilling();
                billing.BillingItems.Add(Item());
                billing.BillingItems.Add(new BillingItem() { Dom_ID_RowType = 818, Taf_ID = 7, Price = 1, PriceConfirm = 1, Quantity = 1, QuantityConfirm = 1 });
                Assert.True(bll.CheckFormFields(billing, false, erp.Db));
                c.change(billing);
                Assert.Equal(c.message, Erp.Refused(() => bll.CheckFormFields(billing, false, erp.Db)));
            }
        }

        [Fact]
        public void GetContractItems_lists_goods_and_services_with_their_codes_and_titles()
        {
            erp.Save(new Kala() { ID = 4, Code = 40, Title = "سیمان" }, new Tafsili() { ID = 7, Code = 70, Title = "حمل" },
                new ContractItem() { ID = 1, Con_ID = 1, Dom_ID_Service = 818, Reference_ID = 7, Quantity = 3, Price = 20 },
                new ContractItem() { ID = 2, Con_ID = 1, Dom_ID_Service = 817, Reference_ID = 4, Quantity = 5, Price = 10 },
                new ContractItem() { ID = 3, Con_ID = 2, Dom_ID_Service = 817, Reference_ID = 4 });

            // Only contract 1's items come back, ordered by CI_ID, with code and title from the
            // referenced Tafsili or Kala.
            var items = new BillingBll(erp.User).GetContractItems(1, erp.Db);
            Assert.Equal(new[] { "1 خدمت 7 70 حمل 3 20", "2 کالا 4 40 سیمان 5 10" },
                items.Select(r => $"{r.CI_ID} {r.Dom_Title_RowService} {r.Reference_ID} {r.Code} {r.Title} {r.Quantity} {r.Price}"));
        }

        [Fact]
        public void FinalizeBilling_sets_status_and_confirm_date_and_FinalizeBackBilling_takes_them_back()
        {
            int id = Issue(Item());
            var bll = new BillingBll(erp.User);
            Assert.True(bll.FinalizeBilling(id, Erp.Today, (BillingStatusType)2, erp.Db));
            Assert.Equal((2, Erp.Today), (bll.GetBillingStatus(id, erp.Db), bll.GetBillingConfirmDate(id, erp.Db)));
            // FinalizeBack resets the status to در_گردش_مالی and the confirm date to 0.
            Assert.True(bll.FinalizeBackBilling(id, erp.Db));
            Assert.Equal(((int)BillingStatusType.در_گردش_مالی, 0), (bll.GetBillingStatus(id, erp.Db), bll.GetBillingConfirmDate(id, erp.Db)));
        }

        [Fact]
        public void Finalize_and_FinalizeBack_refuse_bad_dates_unknown_final_or_vouchered_billings()
        {
            int id = Issue(Item());
            var bll = new BillingBll(erp.User);
            var status = (BillingStatusType)2;
            // Today with its day replaced by 32 is not a valid date.
            Assert.Equal("تاریخ معتبر نمی باشد", Erp.Refused(() => bll.FinalizeBilling(id, Erp.Today / 100 * 100 + 32, status, erp.Db)));
            Assert.Equal("اطلاعاتی با این مشخصه یافت نشد", Erp.Refused(() => bll.FinalizeBilling(99, Erp.Today, status, erp.Db)));
            Assert.Equal("سال مالی انتخاب شده با تاریخ وارد شده برابر نمی باشد", Erp.Refused(() => bll.FinalizeBilling(id, Erp.Today - 10000, status, erp.Db)));
            // Taking back a billing never finalized is refused, and so is finalizing it twice.
            Assert.Equal("این صورت وضعیت قبلا نهائی نشده است", Erp.Refused(() => bll.FinalizeBackBilling(id, erp.Db)));
            bll.FinalizeBilling(id, Erp.Today, status, erp.Db);
            Assert.StartsWith("این صورت وضعیت قبلا نهائی شده است", Erp.Refused(() => bll.FinalizeBilling(id, Erp.Today, status, erp.Db)));
            // Once a voucher references it, a finalized billing cannot be taken back.
            erp.Save(new VoucherRefrenceID() { Vou_ID = 1, Bil_ID = id });
            Assert.StartsWith("برای این صورت وضعیت سند صادر شده است", Erp.Refused(() => bll.FinalizeBackBilling(id, erp.Db)));
        }

        [Fact]
        public void VoucherIssue_gives_the_voucher_parameters_and_refuses_once_a_voucher_exists()
        {
            int id = Issue(Item());
            var bll = new BillingBll(erp.User);
            // VoucherIssue packs the billing as voucher source: billing date, organisation 5,
            // cycle 1 and one setting row with the billing id and date.
            var p = bll.VoucherIssue(id, erp.Db);
            Assert.Equal((MarjaSanad.صورتوضعیت, SanadPatternType.صورت_وضعیت, Erp.Today, 5, 1), (p.Marja, p.PatternType, p.VoucherDate, p.OrgId, p.FcId));
            Assert.Equal((id, Erp.Today), (p.LstVocuherSettingInfo.Single().ID, p.LstVocuherSettingInfo.Single().Tarikh));

            // After voucher 8 with code 80 is linked, GetVoucher finds it and VoucherIssue
            // refuses, naming its code and date.
            erp.Save(new Voucher() { ID = 8, Code = 80, Tarikh = Erp.Today }, new VoucherRefrenceID() { Vou_ID = 8, Bil_ID = id });
            Assert.Equal(80, bll.GetVoucher(id, erp.Db).Code);
            Assert.Equal($"این صورت وضعیت قبلا سند زده شده است - شماره سند 80 - تاریخ سند {Erp.Today}", Erp.Refused(() => bll.VoucherIssue(id, erp.Db)));
            Assert.Equal("صورت وضعیت یافت نشد", Erp.Refused(() => bll.VoucherIssue(99, erp.Db)));
        }
    }
}

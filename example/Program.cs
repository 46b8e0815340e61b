// The ERP's part, and no more: a current user and an InMemory database (standing in for SQL Server)
// holding what the ERP already has; then the library's own classes do the work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Enums;
using ALSARIA.Trade.Billing_BLL;
using ALSARIA.Utility;
using Microsoft.EntityFrameworkCore;

Console.OutputEncoding = Encoding.UTF8;
// The options object is built once and shared between the current user's DbOptions and the context
// seeded here, so a data layer that opens its own context from DbOptions, as BargehDal.cnn does,
// reads the rows saved below.
var options = new DbContextOptionsBuilder<HesabdariDBDataContext>().UseInMemoryDatabase("ALSARIA").Options;
var user = new CurrentUserView() { ID = 1, Com_ID = 1, DbOptions = options };
var db = new HesabdariDBDataContext(options);
int today = PersianNowDate.NowInt();

// Dividing today by 10000 keeps the digits above the last four, e.g. 14030512 gives 1403, and
// cycle 1 is the FC_ID that every document below uses.
db.Finance_Cycles.Add(new Finance_Cycle() { ID = 1, Code = today / 10000 });
db.Contracts.Add(new Contract() { ID = 1, Code = 10, Title = "قرارداد ساخت انبار", Price = 5000000 });
db.Kalas.Add(new Kala() { ID = 4, Code = 40, Title = "سیمان" });
db.Tafsilis.AddRange(new Tafsili() { ID = 3, Code = 30, Title = "شرکت پیمانکار", P2CsType = 4, P4KalaType = 3 },
    new Tafsili() { ID = 5, Code = 50, Title = "علی رضایی", P2CsType = 4, P4KalaType = 3 },
    new Tafsili() { ID = 7, Code = 70, Title = "حمل و نقل" });
// Row 1 is a goods row (817, کالا in ContractItemServiceType) whose Reference_ID 4 is the Kala
// above; row 2 is a service row (818, خدمت) pointing at Tafsili 7; together they come to 100 ×
// 20000 + 10 × 150000 = 3,500,000.
db.ContractItems.AddRange(new ContractItem() { ID = 1, Con_ID = 1, Dom_ID_Service = 817, Reference_ID = 4, Quantity = 100, Price = 20000 },
    new ContractItem() { ID = 2, Con_ID = 1, Dom_ID_Service = 818, Reference_ID = 7, Quantity = 10, Price = 150000 });
db.Settings.Add(new Setting() { Name = Setting.BillingSystem, Value = true });
// Seeding is saved before any BLL runs, so their queries find these rows.
db.SaveChanges();

// صورت وضعیت
var billingBll = new BillingBll(user);
// Each call builds new item objects, so Add and Update never share instances; Items(50, 2) totals
// 50 × 20000 + 2 × 150000 = 1,300,000 and Items(60, 3) totals 1,650,000.
List<BillingItem> Items(double cement, double transport) => new List<BillingItem>()
{
    new BillingItem() { Dom_ID_RowType = 817, Kal_ID = 4, Price = 20000, PriceConfirm = 20000, Quantity = cement, QuantityConfirm = cement },
    new BillingItem() { Dom_ID_RowType = 818, Taf_ID = 7, Price = 150000, PriceConfirm = 150000, Quantity = transport, QuantityConfirm = transport },
};
var billing = new Billing() { FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Tarikh = today, Description = "صورت وضعیت اول" };
billingBll.Add(billing, Items(50, 2), new List<BillingProperty>() { new BillingProperty() }, db);
Console.WriteLine($"Billing added: ID {billing.ID}, code {billing.Code}, {billingBll.LastOperationResult.FarsiMessage}");

// The edit copies ID and Code from the billing just added, so the update refers to that same row.
var edit = new Billing() { ID = billing.ID, Code = billing.Code, FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Tarikh = today, Description = "صورت وضعیت اول (اصلاحی)" };
billingBll.Update(edit, Items(60, 3), new List<BillingProperty>() { new BillingProperty() }, db);
Console.WriteLine($"Billing edited: {billingBll.LastOperationResult.FarsiMessage}, items {billingBll.GetByID(billing.ID, db).BillingItems.Count}");

billingBll.FinalizeBilling(billing.ID, today, (BillingStatusType)2, db);
Console.WriteLine($"Billing finalized: status {billingBll.GetBillingStatus(billing.ID, db)}, confirmed {billingBll.GetBillingConfirmDate(billing.ID, db)}");
var voucher = billingBll.VoucherIssue(billing.ID, db);
Console.WriteLine($"Voucher parameters: {voucher.Marja} {voucher.PatternType} date {voucher.VoucherDate} org {voucher.OrgId} cycle {voucher.FcId} billings {string.Join(",", voucher.LstVocuherSettingInfo.Select(r => r.ID))}");
foreach (var item in billingBll.GetContractItems(1, db))
    Console.WriteLine($"Contract item {item.CI_ID}: {item.Dom_Title_RowService} {item.Code} {item.Title} x{item.Quantity} @ {item.Price}");
Console.WriteLine($"Contract billed sum: {billingBll.GetSumBillingPriceOfContract(1, 0, db)}");

// صورتحساب هزینه
var costBillBll = new CostBillBll(user);
var costBill = new Bargeh() { FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Taf_ID_Moshtari = 3, Taf_ID_Shakhs = 3, Taf_ID_Atefayi = 5, Tarikh = today, Sharh = "هزینه حمل مصالح" };
costBillBll.Add(costBill, new List<BargehDetail>()
{
    new BargehDetail() { Con_ID = 1, Sath_No = 3, Tedad = 2, Mablagh = 300000 },
    new BargehDetail() { Con_ID = 1, Sath_No = 3, Tedad = 1, Mablagh = 120000 },
}, db);
Console.WriteLine($"Cost bill added: ID {costBill.ID}, code {costBill.Code}, {costBillBll.LastOperationResult.FarsiMessage}");
foreach (var row in costBillBll.GetAllView(new List<int>(), 0, 0, db))
    Console.WriteLine($"Cost bill {row.Code}: {row.Tarikh} {row.Con_Title} {row.Sharh} sum {row.JamKala}");

// کسر قراردادی
var deductionBll = new DeductionContractBll(user);
var deduction = new Bargeh() { FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Taf_ID_Moshtari = 3, Tarikh = today, Sharh = "کسر حسن انجام کار" };
deductionBll.Add(deduction, new List<BargehDetail>() { new BargehDetail() { Con_ID = 1, Tedad = 1, Meghdar1 = 1, Mablagh = 250000 } }, db);
Console.WriteLine($"Deduction added: ID {deduction.ID}, code {deduction.Code}");
var deductionEdit = new Bargeh() { ID = deduction.ID, Code = deduction.Code, FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Taf_ID_Moshtari = 3, Tarikh = today, Sharh = "کسر حسن انجام کار (اصلاحی)" };
// Only the detail amount changes, from 250000 to 200000; the next line reads it with Single, which
// throws unless exactly one detail is found after the update.
deductionBll.Update(deductionEdit, new List<BargehDetail>() { new BargehDetail() { Con_ID = 1, Tedad = 1, Meghdar1 = 1, Mablagh = 200000 } }, db);
Console.WriteLine($"Deduction edited: amount {deductionBll.GetByID(deduction.ID, db).BargehDetails.Single().Mablagh}");
deductionBll.Delete(deduction.ID, db);
// GetByID returns null once the row is gone, so this prints True after the delete.
Console.WriteLine($"Deduction deleted: {deductionBll.GetByID(deduction.ID, db) == null}");

// یک اشتباه بی خطر: صورت وضعیت بدون ردیف
try
{
    // Only HiException is caught here; any other exception from the check ends the program.
    billingBll.CheckFormFields(new Billing() { FC_ID = 1, Pro_ID_VahedMali = 1, Con_ID = 1, Tarikh = today }, false, db);
}
catch (HiException ex)
{
    Console.WriteLine($"Billing with no items refused: {ex.Message}");
}

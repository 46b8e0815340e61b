/*
 * Business rules for billing statements tied to contracts, which sit between the UI grids and the
 * data-access layer. Add and Update run the same chain of checks before writing: system
 * activation, licence limits, an open finance cycle whose year matches the document date, no
 * definite statement on the contract, and contract price headroom. Update and Delete also require
 * that no voucher references the statement and that the current user may act on it. Each failure
 * writes a Farsi message into the inherited res result and throws HiException carrying it. All
 * methods receive the caller's data context or connection, so checks and writes share it.
 */
using ALSARIA.Entity;
using ALSARIA.Trade.Base_BLL;
using System;
using System.Data.SqlClient;
using ALSARIA.Users_BLL;
using ALSARIA.Utility;
using System.Collections.Generic;
using ALSARIA.Enums;
using System.Linq;
using ALSARIA.Entity.Config;
using ALSARIA.Authentication_BLL;
using ALSARIA.Controls_BLL;
using ALSARIA.WorkflowManagement_BLL;
using ALSARIA.Finance.VoucherHandler_BLL.Models;

namespace ALSARIA.Trade.Billing_BLL
{
    /// <summary>
    /// Each instance is bound to one CurrentUserView, which is used for permission checks and
    /// default creator IDs and is passed on to every helper BLL created inside the methods.
    /// </summary>
    public class BillingBll : BLL
    {
        public BillingBll(CurrentUserView currentUser)
            : base(currentUser)
        {
            // The DAL is built with the same user, so every data call made through _Dal runs in
            // that user's context.
            _Dal = new Dal.BillingDal(currentUser);
        }


        /// <summary>
        /// Every data access in this class goes through this DAL, apart from the helper BLLs
        /// created per call for cycles, matters, vouchers and config.
        /// </summary>
        Dal.BillingDal _Dal;

        /// <summary>
        /// Builds the column layout for the statement list grid. NameEnglishCol must match a
        /// property of the rows being shown, such as BillingView from GetAllView, and NameFarsiCol
        /// is the caption. Only the first column is editable, as a check box.
        /// </summary>
        public List<EntityView.IntializeGrid> InitGrid()
        {
            var lstIntializeGrid = new List<EntityView.IntializeGrid>();
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "cexistid", NameFarsiCol = "وضعیت صدور سند", CanEdit = true, ColumnType = Enums.JanusColumnType.check_box });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "code", NameFarsiCol = "کد صورتوضعیت" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "tarikh", NameFarsiCol = "تاریخ قطعی سازی" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "FullName", NameFarsiCol = "ایجاد کننده" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "CodeCon", NameFarsiCol = "کد قرارداد" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "NameContractSubject", NameFarsiCol = "عنوان قرارداد" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ActivityTitle", NameFarsiCol = "عنوان فعالیت" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "NameKargah", NameFarsiCol = "کارگاه ایجاد کننده" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "desc", NameFarsiCol = "شرح صورت وضعیت" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "PriceConfirm", NameFarsiCol = "مبلغ تایید شده" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "PriceIncrease", NameFarsiCol = "مبلغ اضافات" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "PriceDecrease", NameFarsiCol = "مبلغ کسورات" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "PriceFinal", NameFarsiCol = "مبلغ قابل پرداخت" });

            // Widths are set in one pass after all columns are added, so every column ends up at
            // 100 and any Width given in an initializer above would be overwritten.
            foreach (var item in lstIntializeGrid)
            {
                item.Width = 100;
            }

            return lstIntializeGrid;
        }

        /// <summary>
        /// Builds the column layout for the statement item grid. SumCol marks the columns that get
        /// totals. Kal_ID and Taf_ID are bold size-15 labels, and Credit is shown as a check box.
        /// </summary>
        public List<EntityView.IntializeGrid> Init()
        {
            var lstIntializeGrid = new List<EntityView.IntializeGrid>();
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ID", NameFarsiCol = "کد آیتم" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Dom_ID_RowType", NameFarsiCol = "نوع ردیف" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ArzCode", NameFarsiCol = "کد ارز" });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ArzName", NameFarsiCol = "نام ارز", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ArzSymbol", NameFarsiCol = "علامت اختصاری ارز", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ArzReadName", NameFarsiCol = "خواندن ارز", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Arz_ID_Edit", NameFarsiCol = "شناسه کلی ارز"});
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "BillingArz_ID_Edit", NameFarsiCol = "شناسه ارز جزء"});
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Con_ID", NameFarsiCol = "شناسه قرارداد"});
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Quantity", NameFarsiCol = "مقدار", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Price", NameFarsiCol = "قیمت", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "TotalPrice", NameFarsiCol = "مبلغ کل", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "QuantityConfirm", NameFarsiCol = "مقدار تایید شده", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "PriceConfirm", NameFarsiCol = "قیمت تایید شده", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "TotalPriceConfirm", NameFarsiCol = "مبلغ کل تایید شده", SumCol = true });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "ActivityTitle", NameFarsiCol = "عنوان فعالیت" });
            // Kal_ID and Taf_ID match the per-row references that CheckFormFields requires,
            // depending on the row type.
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Kal_ID", NameFarsiCol = "شناسه رابط", ColumnType = JanusColumnType.label, TextAlign = AlignType.south, FontBold = true, FontUnderline = false, FontSize = 15 });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Taf_ID", NameFarsiCol = "شناسه تفصیلی", ColumnType = JanusColumnType.label, TextAlign = AlignType.south, FontBold = true, FontUnderline = false, FontSize = 15 });
            lstIntializeGrid.Add(new EntityView.IntializeGrid() { NameEnglishCol = "Credit", NameFarsiCol = "بستانکار", ColumnType = JanusColumnType.check_box, TextAlign = AlignType.south });


            foreach (var item in lstIntializeGrid)
            {
                item.Width = 100;
            }

            return lstIntializeGrid;
        }

        #region Save Command

        /// <summary>
        /// Attaches the detail rows and properties to the entity and then runs the full Add
        /// validation and insert. A null list leaves the entity's current collection as it is and
        /// does not clear it, so anything already attached still gets saved.
        /// </summary>
        public bool Add(Entity.Billing entity, List<Entity.BillingItem> lstDetail, List<Entity.BillingProperty> lstProperty, HesabdariDBDataContext db)
        {
            if (lstDetail != null)
            {
                entity.BillingItems = new List<BillingItem>();
                foreach (var row in lstDetail)
                {
                    entity.BillingItems.Add(row);
                }
            }
            if (lstProperty != null)
            {
                entity.BillingProperties = new List<BillingProperty>();
                foreach (var row in lstProperty)
                {
                    entity.BillingProperties.Add(row);
                }
            }
            // Items must be attached before this call, because CheckPrices inside the main Add
            // sums entity.BillingItems.
            return Add(entity, db);
        }

        /// <summary>
        /// صدور صورت وضعیت
        /// </summary>

        public bool Add(Entity.Billing entity, HesabdariDBDataContext db)
        {
            #region Validate
            // The system-activation and licence-count checks run before any field is inspected, so
            // a blocked install fails here even when the input is valid.
            new SystemActivationBll(CurrentUser).IsActiveBillingSystem(db);
            CheckLimitation(db);
            // The cycle must be set before the open-cycle and year checks below, because both look
            // the cycle up by FC_ID.
            if (entity.FC_ID == 0)
            {
                res.FarsiMessage = "سال مالی انتخاب نشده است";
                throw new HiException(res);
            }
            if (entity.Pro_ID_VahedMali <= 0)
            {
                res.FarsiMessage = "واحد مالی انتخاب نشده است";
                throw new HiException(res);
            }
            var _cycleBLL = new Common_BLL.Finance_CycleBll(CurrentUser);
            if (!_cycleBLL.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = _cycleBLL.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            // The cycle's Code is compared with the year taken from the Persian integer date. For
            // example, a cycle coded 1402 rejects a Tarikh whose getYear is 1403.
            var cycle = _cycleBLL.GetByID(entity.FC_ID, db);
            if (cycle.Code != entity.Tarikh.getYear())
            {
                res.FarsiMessage = "سال مالی انتخاب شده با تاریخ وارد شده برابر نمی باشد";
                throw new HiException(res);
            }
            // The current ID is passed as the excluded ID, so the statement being saved is never
            // counted against itself. On a new entity with ID 0, every statement on the contract
            // is considered.
            if (HasDefiniteBilling(entity.Con_ID, entity.ID, db))
            {
                res.FarsiMessage = "برای این قرارداد صورت وضعیت قطعی وجود دارد. به دلیل در گردشی بودن صدور صورت وضعیت تکمیلیاصلاحی تحت هیچ شرایطی میسر نمی باشد.";
                throw new HiException(res);
            }
            // The price check runs before ID and Code are assigned. When ID is still 0, the
            // excluded-ID argument of the contract sum is 0.
            CheckPrices(entity, false, db);

            #region ID
            // An ID of 0 asks the DAL for a free one. An explicit ID that already exists is
            // rejected and never overwritten.
            if (entity.ID == 0)
                entity.ID = _Dal.FindFreeID(db);
            else if (_Dal.Exists(entity.ID, db) == true)
            {
                res.FarsiMessage = FarsiMessages.CodeTekrariAst;
                throw new HiException(res);
            }

            #endregion

            #region Code
            // Same rule for Code as for ID. On insert the excluded ID is 0, so any existing
            // statement with this code in the same scope counts as a clash.
            if (entity.Code == 0)
                entity.Code = FindFreeCode(entity.FC_ID, entity.Pro_ID_VahedMali, db);
            else if (ExistsCode(entity.FC_ID, entity.Pro_ID_VahedMali, 0, entity.Code, db) == true)
            {
                res.FarsiMessage = FarsiMessages.CodeTekrariAst;
                throw new HiException(res);
            }
            #endregion

            if (IsValid(entity) == false)
                throw new HiException(res);
            #endregion

            // A matter record is created first, and its ID is stored on the billing as Mat_ID. Tax
            // lookups in Delete and the ownership check in CanEditOrDeleteAuthorizedUsers depend
            // on this link. It uses the same db, so it lives in the caller's context with the
            // billing.
            var matterBll = new MatterBll(CurrentUser);
            entity.Mat_ID = matterBll.Add(cycleId: entity.FC_ID,
                orgId: entity.Pro_ID_VahedMali,
                matterType: MatterType.صورت_وضعیت_تهیه_اصولی, db: db).ID;
            // A header Guid given by the caller is kept. Only a null or empty value is replaced.
            if (string.IsNullOrEmpty(entity.Guid))
                entity.Guid = Guid.NewGuid().ToString();

            // Every property row is forced to the statement row type, whatever the caller sent.
            // Creator, registration date and time are filled only when missing or invalid, so
            // values supplied by the caller survive.
            foreach (var row in entity.BillingProperties)
            {
                row.Dom_ID_RowType = (int)BillingPropertyType.صورت_وضعیت;
                if (row.Kar_ID_Creator <= 0)
                    row.Kar_ID_Creator = CurrentUser.ID;
                if (!row.TarikhSabt.IsValidDate())
                    row.TarikhSabt = PersianNowDate.NowInt();
                if (row.SaatSabt <= 0)
                    row.SaatSabt = PersianNowDate.NowTimeInt();
            }
            // Item Guids are filled just before the insert, after all validation has passed, so
            // rejected saves never stamp the items.
            SetGuid(entity);
            _Dal.Add(entity, db);
            res.FarsiMessage = FarsiMessages.BargehSabtShod;
            res.IsSuccess = true;
            res.EnglishMessage = "Billing _ Save _ BillingPayment created successfully";
            return true;
        }
        /// <summary>
        /// Enforces that all statements on a contract never exceed the contract price. The forEdit
        /// argument is not read in the body.
        /// </summary>
        private void CheckPrices(Entity.Billing entity, bool forEdit, HesabdariDBDataContext db)
        {
            var contract = _Dal.GetContractByID(entity.Con_ID, db);
            // Sums the other statements of the contract. The entity's own ID is excluded, so on
            // Update its stored rows are replaced by the incoming ones and not counted twice.
            var sumPrice = GetSumBillingPriceOfContract(entity.Con_ID, entity.ID, db);
            // This check fails even before the new amounts are counted. If other statements
            // already total 10,000 on a 10,000 contract, no statement can be added or edited.
            if (sumPrice >= contract.Price)
            {
                res.FarsiMessage = "تمام مبلغ قرارداد در سایر صورت وضعیت های مالی صادر شده است و امکان صدور صورت وضعیت جدید برای این قرارداد وجود ندارد.";
                throw new HiException(res);
            }
            // The incoming amount is the sum of PriceConfirm × QuantityConfirm over all items. For
            // example, with a contract of 10,000, other statements at 7,000 and items 1,500×2, the
            // total is exactly 10,000 and passes, because only a strictly greater total fails.
            // Items of 1,600×2 would reach 10,200 and be rejected.
            var currentPrice = entity.BillingItems.Sum(x => x.PriceConfirm * Convert.ToDecimal(x.QuantityConfirm));
            if ((sumPrice + currentPrice) > contract.Price)
            {
                res.FarsiMessage = "مبلغ کل صورت وضعیتهای صادر شده قبل و در حال صدور بیشتر از مبلغ قرارداد می شود. لطفا مبالغ را اصلاح نمائید.";
                throw new HiException(res);
            }
        }
        public Entity.Voucher GetVoucher(int id, HesabdariDBDataContext db)
        {
            return _Dal.GetVoucher(id, db);
        }
        bool IsValid(Entity.Billing entity)
        {
            return true;
        }

        #endregion

        #region Update Command

        /// <summary>
        /// Unlike the Add overload, both collections are always replaced, so a null list saves the
        /// statement with no items or no properties. Items are added as clones, while properties
        /// are added as the same objects.
        /// </summary>
        public bool Update(Entity.Billing entity, List<Entity.BillingItem> lstDetail, List<Entity.BillingProperty> lstProperty, HesabdariDBDataContext db)
        {
            entity.BillingItems = new List<BillingItem>();
            if (lstDetail != null)
            {
                foreach (var row in lstDetail)
                {
                    // Cloning keeps the caller's item objects unchanged when Update later resets
                    // their IDs to 0.
                    entity.BillingItems.Add(row.Clone());
                }
            }
            // The property list is rebuilt the same way. Update sets each row's ID to 0 below, and
            // because these are the caller's own objects, that change is visible to the caller.
            entity.BillingProperties = new List<BillingProperty>();
            if (lstProperty != null)
            {
                foreach (var row in lstProperty)
                {
                    entity.BillingProperties.Add(row);
                }
            }
            return Update(entity, db);
        }
        /// <summary>
        /// Validates and rewrites an existing statement. The header is updated in place, while
        /// items and properties are deleted and written again. The checks mirror Add and add three
        /// more: the statement must not be finalized, the user must be allowed to edit it, and no
        /// voucher may reference it.
        /// </summary>
        public bool Update(Entity.Billing entity, HesabdariDBDataContext db)
        {
            #region Validate, Set Options
            new SystemActivationBll(CurrentUser).IsActiveBillingSystem(db);
            CheckLimitation(db);
            // An ID of 0 can never be updated, and it is rejected before the DAL lookup.
            if (entity.ID == 0)
            {
                res.FarsiMessage = FarsiMessages.NoRecordFound;
                throw new HiException(res);
            }
            if (_Dal.Exists(entity.ID, db) == false)
            {
                res.FarsiMessage = FarsiMessages.NoRecordFound;
                throw new HiException(res);
            }

            #region Code
            // Code is resolved before FC_ID and the organization are checked. With Code 0, a free
            // code is taken from whatever cycle and organization the entity carries. The entity's
            // own ID is excluded, so keeping its current code does not count as a duplicate.
            if (entity.Code == 0)
                entity.Code = FindFreeCode(entity.FC_ID, entity.Pro_ID_VahedMali, db);
            else if (ExistsCode(entity.FC_ID, entity.Pro_ID_VahedMali, entity.ID, entity.Code, db) == true)
            {
                res.FarsiMessage = FarsiMessages.CodeTekrariAst;
                throw new HiException(res);
            }
            #endregion

            if (entity.FC_ID == 0)
            {
                res.FarsiMessage = "سال مالی انتخاب نشده است";
                throw new HiException(res);
            }
            if (entity.Pro_ID_VahedMali <= 0)
            {
                res.FarsiMessage = "واحد مالی انتخاب نشده است";
                throw new HiException(res);
            }
            var _cycleBLL = new Common_BLL.Finance_CycleBll(CurrentUser);
            if (!_cycleBLL.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = _cycleBLL.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            var cycle = _cycleBLL.GetByID(entity.FC_ID, db);
            if (cycle.Code != entity.Tarikh.getYear())
            {
                res.FarsiMessage = "سال مالی انتخاب شده با تاریخ وارد شده برابر نمی باشد";
                throw new HiException(res);
            }

            if (HasDefiniteBilling(entity.Con_ID, entity.ID, db))
            {
                res.FarsiMessage = "برای این قرارداد صورت وضعیت قطعی وجود دارد. به دلیل در گردشی بودن صدور صورت وضعیت تکمیلیاصلاحی تحت هیچ شرایطی میسر نمی باشد.";
                throw new HiException(res);
            }
            // A statement with a positive confirm date that is also a valid date counts as
            // finalized, and it cannot be edited here. FinalizeBackBilling must first reset the
            // date to 0.
            if (GetBillingConfirmDate(entity.ID, db) > 0 && PersianNowDate.IsValidDate(GetBillingConfirmDate(entity.ID, db)))
            {
                res.FarsiMessage = "با توجه به قطعی بودن صورت وضعیت تنها تایید صورت وضعیت تغییر گزینه پرداختی " + "\n" + " و شماره نامه امکان ویرایش را دارد.";
                throw new HiException(res);
            }
            CheckPrices(entity, false, db);
            if (IsValid(entity) == false)
                throw new HiException(res);
            // The permission check runs only after every data check has passed. It throws and does
            // not return false.
            CanEditOrDeleteAuthorizedUsers(entity.ID, db);
            var _VoucherRefrenceIDBll = new Finance.GeneralAccounting_BLL.VoucherRefrenceIDBll(CurrentUser);
            // A voucher linked to this statement ID blocks editing. The voucher and its references
            // must be removed first, and Delete and FinalizeBackBilling apply the same rule.
            var voucheRefrenceId = _VoucherRefrenceIDBll.GetByCodeBilling(entity.ID, db);
            if (voucheRefrenceId != null && voucheRefrenceId.Vou_ID > 0)
            {
                res.FarsiMessage = "برای این صورت وضعیت سند صادر شده است؛ ویرایش برای این صورت وضعیت امکانپذیر نمی باشد" + Environment.NewLine + "لطفا نسبت به حذف سند و آزاد سازی ارجاعات آن اقدام نمائید";
                throw new HiException(res);
            }
            #endregion

            // The stored state is serialized before the item and property rows are deleted below,
            // and the JSON is handed to the DAL Update together with the new entity.
            var oldEntityString = ALSARIA.Utility.Json.ToJson(GetByID(entity.ID, db));
            // The stored rows for this statement are deleted just after this, so item and property
            // IDs are zeroed to have the rows written again under new IDs.
            foreach (var item in entity.BillingItems)
                item.ID = 0;
            foreach (var row in entity.BillingProperties)
            {
                row.ID = 0;
                row.Dom_ID_RowType = (int)BillingPropertyType.صورت_وضعیت;
                if (row.Kar_ID_Creator <= 0)
                    row.Kar_ID_Creator = CurrentUser.ID;
                if (!row.TarikhSabt.IsValidDate())
                    row.TarikhSabt = PersianNowDate.NowInt();
                if (row.SaatSabt <= 0)
                    row.SaatSabt = PersianNowDate.NowTimeInt();
            }
            // Old items and properties are removed before the DAL update writes the new sets from
            // entity.BillingItems and entity.BillingProperties.
            _Dal.DeleteItems(entity.ID, db);
            _Dal.DeleteProperties(entity.ID, db);
            SetGuid(entity);
            _Dal.Update(oldEntityString, entity, db);
            res.IsSuccess = true;
            res.FarsiMessage = "صورت وضعیت با موفقیت ویرایش شد";
            res.EnglishMessage = "Billing_ Update_ BillingPayment updated successfully";
            return true;
        }

        #endregion

        #region Delete Command

        /// <summary>
        /// Deletes a statement and everything under it once the cycle is open, the tax state allows
        /// it, the user is allowed, and no voucher references it. The dependent rows are removed
        /// first: attachments, then items, then properties, then the billing row itself.
        /// </summary>
        public bool Delete(int id, HesabdariDBDataContext db)
        {
            #region Validate
            if (_Dal.Exists(id, db) == false)
            {
                res.FarsiMessage = "اطلاعاتی پیدا نشد";
                throw new HiException(res);
            }
            var entity = GetByID(id, db);

            Common_BLL.Finance_CycleBll _cycleBLL = new Common_BLL.Finance_CycleBll(CurrentUser);
            if (!_cycleBLL.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = _cycleBLL.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }

            #region CheckTaxStatus
            // The tax record is found through the statement's Mat_ID. A result of 0 or less means
            // no tax record, and then the tax checks are skipped.
            var taxId = GetLastTaxId(matId: entity.Mat_ID, db: db);
            if (taxId > 0)
            {
                var tax = GetBargehTaxById(taxId, db);
                // When a tax record exists, deletion goes on only if its subject type is exactly
                // TaxSubjectType.مشمول_مالیات and its status is exactly TaxStatusType.پرداخت_شد.
                // Any other value of either field blocks the delete.
                if (tax.Dom_ID_TaxSubjectType != (int)TaxSubjectType.مشمول_مالیات)
                {
                    res.FarsiMessage = "برای این صورت وضعیت مالیات محاسبه شده و سند صادر شده است. بنابراین حذف این صورت وضعیت امکان پذیر نمی باشد.";
                    throw new HiException(res);
                }
                if (tax.Dom_ID_TaxStatus != (int)TaxStatusType.پرداخت_شد)
                {
                    res.FarsiMessage = "با توجه به قطعی بودن صورت وضعیت مربوطه حذف آن امکان پذیر نمی باشد. برای حذف مستلزم حذف حکم حسابداری مربوط به صورت وضعیت می باشید.";
                    throw new HiException(res);
                }
            }
            #endregion
            CanEditOrDeleteAuthorizedUsers(entity.ID, db);
            var _VoucherRefrenceIDBll = new Finance.GeneralAccounting_BLL.VoucherRefrenceIDBll(CurrentUser);
            var voucheRefrenceId = _VoucherRefrenceIDBll.GetByCodeBilling(id, db);
            if (voucheRefrenceId != null && voucheRefrenceId.Vou_ID > 0)
            {
                res.FarsiMessage = "برای این صورت وضعیت سند صادر شده است؛ ویرایش برای این صورت وضعیت امکانپذیر نمی باشد" + Environment.NewLine + "لطفا نسبت به حذف سند و آزاد سازی ارجاعات آن اقدام نمائید";
                throw new HiException(res);
            }
            // The JSON of the stored entity is taken before anything is removed and passed to the
            // DAL Delete.
            var oldEntityString = Json.ToJson(entity);
            // Attachments are cleared by type and ID before the billing row goes, so none are left
            // pointing at a deleted statement.
            new AttachmentBll(CurrentUser).Delete(AttachmentType.صورت_وضعیت, id, db);
            _Dal.DeleteItems(id, db);
            _Dal.DeleteProperties(entity.ID, db);
            _Dal.Delete(oldEntityString, id, db);
            res.IsSuccess = true;
            res.FarsiMessage = "صورت وضعیت با موفقیت حذف شد";
            res.EnglishMessage = "Billing_ Update_ BillingPayment updated successfully";
            return true;
            #endregion
        }

        #endregion

        #region GetAll Command
        /// <summary>
        /// Returns list rows filtered by cycles, organizations, users, IDs and a date range, and
        /// adds the computed payable amount to each row.
        /// </summary>
        public List<Models.BillingView> GetAllView(List<int> lstFc_IDs, List<int> lstOrg_IDs, List<int> lstUser_IDs, List<int> lstIds, int sDate, int eDate, SqlConnection cnn)
        {
            // Null filters become empty lists, so the DAL always receives a list. How an empty
            // list filters is decided in the DAL.
            if (lstFc_IDs == null)
                lstFc_IDs = new List<int>();
            if (lstOrg_IDs == null)
                lstOrg_IDs = new List<int>();
            if (lstUser_IDs == null)
                lstUser_IDs = new List<int>();
            if (lstIds == null)
                lstIds = new List<int>();
            var result = _Dal.GetAllView(lstFc_IDs, lstOrg_IDs, lstUser_IDs, lstIds, sDate, eDate, cnn);
            foreach (var row in result)
            {
                // A confirm date of 0 means not finalized, and it is turned into null so the grid
                // shows an empty cell and not 0.
                if (row.TarikhConfirm == 0)
                    row.TarikhConfirm = null;
                // The payable amount is always recomputed here and not taken from the DAL. For
                // example, confirmed 1,000 plus increases 200 minus decreases 50 gives 1,150.
                row.PriceFinal = row.PriceConfirm + row.PriceIncrease - row.PriceDecrease;
            }
            return result;
        }
        #endregion

        #region Validation Method
        /// <summary>
        /// بررسی اطلاعات فرم ثبت توسط کاربر هنگام ثبت اولیه
        /// - عدم خالی بودن  برخی فیلدهای اصلی
        /// </summary>
        /// <param name="entity">فرم ثبت شده</param>
        /// <returns>اگر مشکلی وجود نداشته باشد مقدار صحیح و اگر مشکلی وجود داشته باشد مقدار غلط بر می گرداند</returns>
        public bool CheckFormFields(Entity.Billing entity, bool forEdit, HesabdariDBDataContext db)
        {
            // Every failure below sets IsSuccess to false and throws, so the method either returns
            // true or throws. It never returns false.
            if (entity == null)
            {
                res.FarsiMessage = "اطلاعاتی برای بررسی یافت نشد";
                res.IsSuccess = false;
                throw new HiException(res);
            }

            if (entity.Tarikh == 0 || entity.Tarikh.IsValidDate() == false)
            {
                res.FarsiMessage = "تاریخ صورت وضعیت مشخص نشده یا معتبر نمی باشد";
                res.EnglishMessage = "Please insert a valid Date";
                res.IsSuccess = false;
                throw new HiException(res);
            }
            if (entity.Con_ID == 0)
            {
                res.FarsiMessage = "شماره قرارداد مشخص نشده است";
                res.EnglishMessage = "Please insert a valid Contract number.";
                res.IsSuccess = false;
                throw new HiException(res);
            }
            if (entity.FC_ID <= 0)
            {
                res.FarsiMessage = "سال مالی انتخاب نشده است";
                res.EnglishMessage = "Please insert a valid Finance_Cycle";
                res.IsSuccess = false;
                throw new HiException(res);
            }
            if (entity.Pro_ID_VahedMali <= 0)
            {
                res.FarsiMessage = "واحد مالی انتخاب نشده است";
                res.EnglishMessage = "Please insert a valid Finance_Cycle";
                res.IsSuccess = false;
                throw new HiException(res);
            }

            #region GridKalaVAtaraf_Save
            // A statement needs at least one item. A null collection and an empty one are treated
            // the same way.
            if (entity.BillingItems == null || (entity.BillingItems.Any() == false))
            {
                res.FarsiMessage = "ردیف های صورت وضعیت تعریف نشده است";
                res.EnglishMessage = "BillingItems not saved.";
                res.IsSuccess = false;
                throw new HiException(res);
            }

            foreach (var row in entity.BillingItems)
            {
                // The row number in the messages comes from IndexOf, so it is zero-based and the
                // first row is reported as 0.
                var indexRow = entity.BillingItems.IndexOf(row);
                //بررسی نوع ردیف
                if (row.Dom_ID_RowType == 0)
                {
                    res.FarsiMessage = $"نوع ردیف {indexRow} مشخص نشده است";
                    res.EnglishMessage = "Dom_ID_RowType value is not valid. you should assign a value between 817 and 818 to Dom_ID_DeclarationType";
                    res.IsSuccess = false;
                    throw new HiException(res);
                }
                //بررسی قیمت رابط قرارداد
                if (row.Price == 0)
                {
                    res.FarsiMessage = "قیمت رابط قرارداد مشخص نشده است";
                    res.EnglishMessage = "Billing Item Price is not valid.";
                    res.IsSuccess = false;
                    throw new HiException(res);
                }
                //بررسی قیمت رابظ
                if (row.PriceConfirm == 0)
                {
                    res.FarsiMessage = "قیمت تایید شده رابط مشخص نشده است";
                    res.EnglishMessage = "Billing Item Price Confirm is not valid.";
                    res.IsSuccess = false;
                    throw new HiException(res);
                }
                //بررسی تعداد رابط قرارداد
                if (row.Quantity == 0)
                {
                    res.FarsiMessage = $"تعداد رابط قرارداد ردیف {indexRow} مشخص نشده است";
                    res.EnglishMessage = "Billing Item Quantity is not valid.";
                    res.IsSuccess = false;
                    throw new HiException(res);
                }
                //بررسی تعداد رابط
                if (row.QuantityConfirm == 0)
                {
                    res.FarsiMessage = $"تعداد تایید شده رابط ردیف {indexRow} مشخص نشده است";
                    res.EnglishMessage = "Billing Item Quantity Confirm is not valid.";
                    res.IsSuccess = false;
                    throw new HiException(res);
                }
                // The row type decides which reference is required: Kal_ID for the کالا type and
                // Taf_ID for the خدمت type. Null and 0 are both treated as missing. Any other
                // non-zero row type passes without a reference check.
                switch ((Enums.ContractItemServiceType)row.Dom_ID_RowType)
                {
                    case Enums.ContractItemServiceType.کالا:
                        if (row.Kal_ID == null || row.Kal_ID == 0)
                        {
                            res.FarsiMessage = $"کد رابط در ردیف {indexRow} مشخص نشده است";
                            res.EnglishMessage = "Shared thing has not selected. ";
                            res.IsSuccess = false;
                            throw new HiException(res);
                        }
                        break;
                    case Enums.ContractItemServiceType.خدمت:
                        if (row.Taf_ID == null || row.Taf_ID == 0)
                        {
                            res.FarsiMessage = $"کد خدمت در ردیف {indexRow} مشخص نشده است";
                            res.EnglishMessage = "خدمت has not selected.";
                            res.IsSuccess = false;
                            throw new HiException(res);
                        }
                        break;
                }
            }
            #endregion
            return true;
        }

        #endregion

        #region Method
        public int GetLastTaxId(long matId, HesabdariDBDataContext db)
        {
            return _Dal.GetLastTaxId(matId, db);
        }
        public BargehTax GetBargehTaxById(int id, HesabdariDBDataContext db)
        {
            return _Dal.GetBargehTaxById(id, db);
        }
       
        public List<Models.ContractItemsSelector> GetContractItems(int conId, HesabdariDBDataContext db)
        {
            return _Dal.GetContractItems(conId, db);
        }
        /// <summary>
        /// Gives every item without a Guid a new one and keeps existing values. It returns false
        /// only for a null entity, and null items are skipped.
        /// </summary>
        public bool SetGuid(Entity.Billing entity)
        {
            if (entity == null)
                return false;
            if (entity.BillingItems != null)
            {
                foreach (var row in entity.BillingItems)
                {
                    if (String.IsNullOrEmpty(row.Guid))
                        row.Guid = Guid.NewGuid().ToString();
                }
            }
            return true;
        }
        public bool Validate(Entity.Billing entity)
        {
            return true;
        }
        public int FindFreeID(HesabdariDBDataContext db)
        {
            return _Dal.FindFreeID(db);
        }
        /// <summary>
        /// Checks whether a code is taken within the numbering scope that the configuration
        /// selects. The cycle and organization each count only when their setting is on, and are
        /// replaced by 0 otherwise. For example, fcId 5 and orgId 12 with only organization-based
        /// coding on become (0, 12), so codes must be unique per organization across all cycles.
        /// idExpect is excluded from the search.
        /// </summary>
        public bool ExistsCode(int fcId, int orgId, int idExpect, int Code, HesabdariDBDataContext db)
        {
            var _configbll = new ConfigAuthenticationBll(CurrentUser);
            var getBasedOnOrg = _configbll.IsCodingToBasicInformationBasedOnOrgnization(db);
            var getBasedOnFc = _configbll.IsCodingBasedOnFinance(db);
            
            // The same zeroing rule is used in FindFreeCode, so a free code and a duplicate check
            // always look at the same scope.
            var calcFc = getBasedOnFc ? fcId : 0;
            var calcOrg = getBasedOnOrg ? orgId : 0;

            return _Dal.ExistsCode(calcFc, calcOrg, idExpect, Code, db);
        }
          /// <summary>
          /// Gets the next free code in the scope that the configuration selects, using the same
          /// cycle and organization zeroing as ExistsCode.
          /// </summary>
          public int FindFreeCode(int fcId, int orgId, HesabdariDBDataContext db)
        {
            var _configbll = new ConfigAuthenticationBll(CurrentUser);
            var getBasedOnOrg = _configbll.IsCodingToBasicInformationBasedOnOrgnization(db);
            var getBasedOnFc = _configbll.IsCodingBasedOnFinance(db);
            var calcFc = getBasedOnFc ? fcId : 0;
            var calcOrg = getBasedOnOrg ? orgId : 0;

            return _Dal.FindFreeCode(calcFc, calcOrg, db);
        }

        public Entity.Billing GetByID(int id, HesabdariDBDataContext db)
        {
            return _Dal.GetByID(id, db);
        }
        public Entity.Billing GetByMat_ID(long matId, HesabdariDBDataContext db)
        {
            return _Dal.GetByMat_ID(matId, db);
        }
        /// <summary>
        /// Throws unless the current user may change the statement. Admins and the user recorded as
        /// creator on the linked matter pass. Anyone else passes only if the creator is among the
        /// users that KarbarBll returns as authorized for them.
        /// </summary>
        public void CanEditOrDeleteAuthorizedUsers(int barIdOrginal, HesabdariDBDataContext db)
        {
            var entity = GetByID(barIdOrginal, db);
            if (entity == null) 
            {
                res.FarsiMessage = "صورت وضعیت مورد نظر یافت نشد";
                throw new HiException(res);
            }
            var matBll = new MatterBll(CurrentUser);
            var mat = matBll.GetByID(entity.Mat_ID, db);
            // The creator comes from the matter's CodeKarbar and not from any field of the billing
            // itself, so a statement whose matter cannot be loaded has no creator to compare
            // against.
            if (!(CurrentUser.IsAdmin || CurrentUser.ID == mat.CodeKarbar))
            {
                var userBll = new KarbarBll(CurrentUser);
                var authUsers = userBll.GetAuthorizedUsers(CurrentUser.ID, db);
                // A null authorized list is treated as empty, so non-admin users who are not the
                // creator are rejected.
                if (authUsers == null)
                    authUsers = new List<int>();
                if (authUsers.Any(x => x == mat.CodeKarbar) == false)
                {
                    res.FarsiMessage = "این صورت وضعیت توسط شما ایجاد نگردیده و کاربر جاری امکان ویرایش این صورت وضعیت را ندارد";
                    throw new HiException(res);
                }
            }
        }
        /// <summary>
        /// Marks a statement as finalized by writing a confirm date and status through the DAL. The
        /// date must be valid, the cycle open, and its year equal to the year of the given date. A
        /// statement that already has a positive confirm date cannot be finalized again.
        /// </summary>
        public bool FinalizeBilling(int id, int tarikh, BillingStatusType domIdStatus, HesabdariDBDataContext db)
        {
            if (tarikh.IsValidDate() == false)
            {
                res.FarsiMessage = "تاریخ معتبر نمی باشد";
                throw new HiException(res);
            }
            var entity = GetByID(id, db);
            if (entity == null)
            {
                res.FarsiMessage = "اطلاعاتی با این مشخصه یافت نشد";
                throw new HiException(res);
            }
            var _cycleBLL = new Common_BLL.Finance_CycleBll(CurrentUser);
            if (!_cycleBLL.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = _cycleBLL.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            var cycle = _cycleBLL.GetByID(entity.FC_ID, db);
            if (cycle.Code != tarikh.getYear())
            {
                res.FarsiMessage = "سال مالی انتخاب شده با تاریخ وارد شده برابر نمی باشد";
                throw new HiException(res);
            }
            // Any positive confirm date counts as finalized here, even if it is not a valid date.
            // Update, by contrast, also requires a valid date.
            if (GetBillingConfirmDate(id, db) > 0)
            {

                res.FarsiMessage = "این صورت وضعیت قبلا نهائی شده است" + " صورت وضعیت باز گشت داده نشود و تنها اصلاح شود و کلیه حکم های مربوط به آن حذف گردد. ";
                throw new HiException(res);
            }
            // The enum is stored as its int value, and the DAL result is returned as it is.
            return _Dal.FinalizeBilling(id, tarikh, (int)domIdStatus, db);
        }
        /// <summary>
        /// Reverses FinalizeBilling by writing confirm date 0 and the status
        /// BillingStatusType.در_گردش_مالی. It is blocked while a voucher references the statement
        /// and rejected if the statement is not finalized.
        /// </summary>
        public bool FinalizeBackBilling(int id, HesabdariDBDataContext db)
        {
            var entity = GetByID(id, db);
            if (entity == null)
            {
                res.FarsiMessage = "اطلاعاتی با این مشخصه یافت نشد";
                throw new HiException(res);
            }
            var _cycleBLL = new Common_BLL.Finance_CycleBll(CurrentUser);
            if (!_cycleBLL.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = _cycleBLL.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            var _VoucherRefrenceIDBll = new Finance.GeneralAccounting_BLL.VoucherRefrenceIDBll(CurrentUser);
            var voucheRefrenceId = _VoucherRefrenceIDBll.GetByCodeBilling(entity.ID, db);
            if (voucheRefrenceId != null && voucheRefrenceId.Vou_ID > 0)
            {
                res.FarsiMessage = "برای این صورت وضعیت سند صادر شده است؛ ویرایش برای این صورت وضعیت امکانپذیر نمی باشد" + Environment.NewLine + "لطفا نسبت به حذف سند و آزاد سازی ارجاعات آن اقدام نمائید";
                throw new HiException(res);
            }
            // A confirm date of 0 means not finalized. A non-zero date that is invalid still
            // counts as finalized here, and the reset is allowed.
            if (GetBillingConfirmDate(id, db) == 0)
            {
                res.FarsiMessage = "این صورت وضعیت قبلا نهائی نشده است";
                throw new HiException(res);
            }
            // The same DAL call as finalizing is used, and writing date 0 is what lets
            // GetBillingConfirmDate report the statement as not finalized again.
            return _Dal.FinalizeBilling(id, 0, (int)BillingStatusType.در_گردش_مالی, db);
        }
        /// <summary>
        /// Sums the statement amounts for a contract, leaving out bilIdExpect. CheckPrices compares
        /// this total with the contract price.
        /// </summary>
        public decimal GetSumBillingPriceOfContract(int conId, int bilIdExpect, HesabdariDBDataContext db)
        {
            return _Dal.GetSumBillingPriceOfContract(conId, bilIdExpect, db);
        }
        public bool HasDefiniteBilling(int conId, int idExpect, HesabdariDBDataContext db)
        {
            return _Dal.HasDefiniteBilling(conId, idExpect, db);
        }
        /// <summary>
        /// Caps the number of statements on the two restricted licence types only. Other licences
        /// are not limited.
        /// </summary>
        void CheckLimitation(HesabdariDBDataContext db)
        {
            var _barBLL = new Base_BLL.BargehBll(CurrentUser, type: Enums.NoeBargeh.صورت_وضعیت);
            var licence = _barBLL.GetLicenceType(db);
            if (licence == NoeGhofl.تست_خدماتالکترونیکی ||
                licence == NoeGhofl.نمایشی)
            {
                // The check is strictly greater than 50. With exactly 50 statements stored,
                // another save still passes, and once 51 or more exist every Add and Update is
                // refused.
                if (_Dal.GetBillingCount(0, 0, db) > 50)
                {
                    res.FarsiMessage = string.Format("تعداد صورت وضعیت ثبت شده با لایسنس شما از حد مجاز تجاوز کرده است؛ در نسخه ی " + ((licence == NoeGhofl.نمایشی) ? "نمایشی" : "تست") + " مقدار مجاز ثبت  " + " 50 صورت وضعیت " + "می باشد", "");
                    throw new HiException(res);
                }
            }
        }
        /// <summary>
        /// Builds the parameters for posting a voucher for one statement. The voucher date is the
        /// statement's date and the time is the current time, while the organization and cycle come
        /// from the statement. Exactly one info row is added, carrying the statement ID and date.
        /// </summary>
        public VocuherSettingParams VoucherIssue(int id, HesabdariDBDataContext db)
        {
            
            #region Validate
            var bil = GetByID(id,db);
            if (bil == null)
            {
                res.FarsiMessage = string.Format("صورت وضعیت یافت نشد", id);
                throw new HiException(res);
            }
            // A statement can carry only one voucher. An existing one is reported with its code
            // and date, and a second one is refused.
            var billingVoucher = GetVoucher(id, db);
            if (billingVoucher != null)
            {
                res.FarsiMessage = string.Format("این صورت وضعیت قبلا سند زده شده است - شماره سند {0} - تاریخ سند {1}", billingVoucher.Code, billingVoucher.Tarikh.ToString("d"));
                throw new HiException(res);
            }
            #endregion
            // The reference type and pattern are both fixed to the statement kind, so the voucher
            // is always posted with the statement pattern.
            var returnVal = new VocuherSettingParams();
            returnVal.Marja = MarjaSanad.صورتوضعیت;
            returnVal.VoucherDate = bil.Tarikh;
            returnVal.VoucherTime = PersianNowDate.NowTimeInt();
            returnVal.OrgId = bil.Pro_ID_VahedMali;
            returnVal.FcId = bil.FC_ID;
            returnVal.PatternType = SanadPatternType.صورت_وضعیت;
            returnVal.LstVocuherSettingInfo = new List<VocuherSettingInfo>();
            returnVal.LstVocuherSettingInfo.Add(new VocuherSettingInfo()
            {
                ID = id,
                Tarikh = bil.Tarikh,

            });
            return returnVal;
        }
        public int GetBillingStatus(int id, HesabdariDBDataContext db)
        {
            return _Dal.GetBillingStatus(id, db);
        }
        /// <summary>
        /// Returns the stored confirm date as an int. Callers treat 0 as not finalized, and
        /// FinalizeBackBilling writes 0 to reset it.
        /// </summary>
        public int GetBillingConfirmDate(int id, HesabdariDBDataContext db) 
        {
            return _Dal.GetBillingConfirmDate(id, db);
        }
        #endregion
    }
}

/*
 * Applies the business rules for contract deduction bills, which are Bargeh records of kind
 * NoeBargeh.کسرقراداری, and writes them through DeductionContractDal inside the caller's
 * HesabdariDBDataContext. Add and Update share CheckFormFields, the license count check and the
 * fiscal cycle checks. Every stored detail is stamped with Dom_ID_Noe 666. Update and Delete also
 * go through CommercialStoreBll.CheckByBar_ID and StoreAccountBll.CheckByBar_ID before any rows
 * are removed. Before deleting property and detail rows, they take a JSON snapshot of the stored
 * bill for the Dal. Rule failures set a message on an inherited result object and throw
 * HiException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Utility;
using ALSARIA.Common_BLL;
using ALSARIA.Enums;
using ALSARIA.Authentication_BLL;
using ALSARIA.Trade.Billing_BLL.Dal;
using ALSARIA.Trade.Base_BLL;
using ALSARIA.WorkflowManagement_BLL;
using System.Data.SqlClient;
using ALSARIA.Finance.GeneralAccounting_BLL;
using ALSARIA.Store.Account_BLL.Referential;
using ALSARIA.Store.Account_BLL;
using ALSARIA.Trade.Billing_BLL.Models;

namespace ALSARIA.Trade.Billing_BLL
{
    /// <summary>
    /// The constructor binds BargehBll to the deduction kind. The inherited members res,
    /// FindFreeCode, ExistsCode, GetByID and UpdateAkharinFaaliat are used throughout.
    /// </summary>
    public class DeductionContractBll : BargehBll
    {
        #region Dals
        /// <summary>
        /// Created for the same user in the constructor. All inserts, updates, deletes and listings
        /// go through it.
        /// </summary>
        DeductionContractDal DeductionContractDal;
        #endregion

        #region construction
        public DeductionContractBll(CurrentUserView currentUser)
            : base(currentUser, NoeBargeh.کسرقراداری)
        {
            this.DeductionContractDal = new DeductionContractDal(currentUser);
        }
        #endregion

        #region Operational Method

        #region Add
        /// <summary>
        /// Validates the bill, resolves its ID and Code, and creates a Matter of type کسر_قراردادی.
        /// It then stamps and attaches the details and inserts everything through the Dal. It
        /// returns true, or throws HiException on any broken rule.
        /// </summary>
        public bool Add(Bargeh entity, List<BargehDetail> lstDetail, HesabdariDBDataContext db)
        {
            CheckFormFields(entity, lstDetail, db, false);
            CheckCountOfLicenseType(db);

            // A closed fiscal cycle stops the add, and the cycle BLL's message is copied into res.
            var objFinanceCycleBll = new Finance_CycleBll(CurrentUser);
            if (!objFinanceCycleBll.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = objFinanceCycleBll.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            var fc = objFinanceCycleBll.GetByID(entity.FC_ID, db);
            // The bill date must lie in the cycle's year: with a cycle Code of 1402, only a Tarikh
            // whose getYear() returns 1402 passes.
            if (fc.Code != entity.Tarikh.getYear())
            {
                res.FarsiMessage = FarsiMessages.TarikhEshtebahAst;
                throw new HiException(res);
            }

            #region AddID
            // An ID of 0 is replaced by a free ID from the Dal. A supplied ID that already exists
            // is reported as a duplicate.
            if (entity.ID == 0)
                entity.ID = DeductionContractDal.FindFreeID(db);
            else if (DeductionContractDal.Exists(entity.ID, db))
            {
                res.FarsiMessage = FarsiMessages.CodeTekrariAst;
                throw new HiException(res);
            }
            #endregion
            #region AddCode
            // A Code of 0 takes the next free code for this cycle and financial unit. A supplied
            // code already used there is rejected.
            if (entity.Code == 0)
                entity.Code = FindFreeCode(entity.FC_ID, entity.Pro_ID_VahedMali, db);
            else if (ExistsCode(entity.FC_ID, entity.Pro_ID_VahedMali, 0, entity.Code, db))
            {
                res.FarsiMessage = FarsiMessages.CodeTekrariAst;
                throw new HiException(res);
            }

            #endregion 
            // State and kind are always overwritten, so a new deduction bill starts in
            // BargehState.پسنویس.
            entity.Dom_ID_Vaziat = (short)BargehState.پسنویس;
            entity.Dom_ID_Noe = (short)NoeBargeh.کسرقراداری;

            if (!SetPersonalizationInfo(entity))
                throw new HiException(res);

            MatterBll objMatterBll = new MatterBll(CurrentUser);
            // The Matter is created before the Dal insert so that Mat_ID is already set on the
            // entity.
            entity.Mat_ID = objMatterBll.Add(entity.FC_ID, entity.Pro_ID_VahedMali, MatterType.کسر_قراردادی, db).ID;

            entity.BargehDetails = new List<BargehDetail>();
            if (lstDetail != null)
            {
                // Guid and Dom_ID_Noe are written onto the caller's detail objects before cloning,
                // so the caller's list shows the same values afterwards.
                foreach (var item in lstDetail)
                {
                    item.Guid = Guid.NewGuid().ToString();
                    item.Dom_ID_Noe = 666;
                    entity.BargehDetails.Add(Clones.Clone<BargehDetail>(item));
                }
            }

            #region Commit
            DeductionContractDal.Add(entity, db);
            #endregion
            // Last activity is touched only after the Dal insert has returned.
            this.UpdateAkharinFaaliat(entity,db);
            res.FarsiMessage = FarsiMessages.BargehSabtShod;
            return true;
        }

        /// <summary>
        /// Throws HiException at the first broken rule. Unlike the cost bill checks, it sets no
        /// default quantities and does not look at amounts.
        /// </summary>
        public void CheckFormFields(Bargeh entity, List<BargehDetail> lstDetail, HesabdariDBDataContext db, bool forEdit)
        {
            if (entity == null)
            {
                res.FarsiMessage = FarsiMessages.EntityIsNull;
                res.EnglishMessage = FarsiMessages.EntityIsNull_en;
                throw new HiException(res);
            }

            // Only when forEdit is true must the ID be non-zero and present in the Dal.
            if (forEdit)
            {
                if (entity.ID == 0)
                {
                    res.FarsiMessage = FarsiMessages.NoRecordFound;
                    throw new HiException(res);

                }
                if (!DeductionContractDal.Exists(entity.ID, db))
                {
                    res.FarsiMessage = FarsiMessages.NoRecordFound;
                    throw new HiException(res);
                }
            }

            if (entity.FC_ID == 0)
            {
                res.FarsiMessage = FarsiMessages.AkharinMaliMovjoodNist;
                res.EnglishMessage = FarsiMessages.AkharinMaliMovjoodNist_en;
                throw new HiException(res);
            }
            if (entity.Pro_ID_VahedMali == 0)
            {
                res.FarsiMessage = FarsiMessages.ProIDVahedMaliDehniIsNull;
                res.EnglishMessage = FarsiMessages.ProIDVahedMaliDehniIsNull_en;
                throw new HiException(res);
            }

            // Contract, customer detail account and date must each be greater than zero.
            if (!(entity.Con_ID > 0))
            {
                LastOperationResult.FarsiMessage = FarsiMessages.ContractNotDefinied;
                throw new HiException(res);
            }

            if (!(entity.Taf_ID_Moshtari > 0))
            {
                LastOperationResult.FarsiMessage = FarsiMessages.Taf_ID_MoshtariNotDefined;
                throw new HiException(res);
            }

            if (!(entity.Tarikh > 0))
            {
                LastOperationResult.FarsiMessage = FarsiMessages.TarikhEshtebahAst;
                throw new HiException(res);
            }

            // A null list and an empty list are both rejected.
            if (lstDetail == null || lstDetail.Count == 0)
            {
                res.FarsiMessage = FarsiMessages.DetailNotFound;
                res.EnglishMessage = FarsiMessages.DetailNotFound_en;
                throw new HiException(res);
            }

            #region ValidateCount
            // A detail passes if at least one of Meghdar1 and Meghdar2 is positive and Tedad is
            // positive. For example, Meghdar1 = 0, Meghdar2 = 3, Tedad = 1 passes, while Meghdar1
            // = 0, Meghdar2 = 0 fails.
            if (lstDetail.Where(bd => (bd.Meghdar1 <= 0 && bd.Meghdar2 <= 0) || bd.Tedad <= 0).Any())
            {
                res.FarsiMessage = FarsiMessages.CountNotDefined;
                res.EnglishMessage = FarsiMessages.CountNotDefined_en;
                throw new HiException(res);
            }

            #endregion
        }

        /// <summary>
        /// Fills Kar_ID from the current user only when it is 0, and always restamps TarikhSabt and
        /// SaatSabt with the current date and time. It always returns true.
        /// </summary>
        private bool SetPersonalizationInfo(Bargeh entity)
        {
            if (entity.Kar_ID == 0)
                entity.Kar_ID = CurrentUser.ID;

            entity.TarikhSabt = PersianNowDate.NowInt();
            entity.SaatSabt = PersianNowDate.NowTimeInt();

            return true;
        }
        #endregion

        #region Update
        /// <summary>
        /// Replaces details and properties of an existing deduction bill after the field, license
        /// and cycle checks. The ID, Code and Mat_ID are taken from the entity as given.
        /// </summary>
        public bool Update(Bargeh entity, List<BargehDetail> lstDetail, HesabdariDBDataContext db)
        {
            CheckFormFields(entity, lstDetail, db, false);
            CheckCountOfLicenseType(db);

            var objFinanceCycleBll = new Finance_CycleBll(CurrentUser);
            if (!objFinanceCycleBll.FinanceIsOpen(entity.FC_ID, db))
            {
                res.FarsiMessage = objFinanceCycleBll.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }
            var fc = objFinanceCycleBll.GetByID(entity.FC_ID, db);
            if (fc.Code != entity.Tarikh.getYear())
            {
                res.FarsiMessage = FarsiMessages.TarikhEshtebahAst;
                throw new HiException(res);
            }


            entity.Dom_ID_Vaziat = (short)BargehState.پسنویس;
            entity.Dom_ID_Noe = (short)NoeBargeh.کسرقراداری;

            if (!SetPersonalizationInfo(entity))
                throw new HiException(res);
            #region check exist voucher
            // This first check blocks the edit only when the reference row has a positive Vou_ID.
            VoucherRefrenceIDBll objVoucherRefrenceIdBll = new VoucherRefrenceIDBll(CurrentUser);
            VoucherRefrenceID objVoucherRefrenceId = objVoucherRefrenceIdBll.GetByCodeBargeh(entity.ID, db);
            if (objVoucherRefrenceId != null && objVoucherRefrenceId.Vou_ID > 0)
            {
                res.FarsiMessage = FarsiMessages.EmkanAdamVirayeshBargeh + Environment.NewLine + FarsiMessages.FactorHasVoucher;
                throw new HiException(res);
            }
            #endregion
            #region check exist voucher related import anbar

            // This second lookup blocks the edit when any reference row exists for the bill, even
            // one whose Vou_ID is not positive.
            objVoucherRefrenceIdBll = new VoucherRefrenceIDBll(CurrentUser);
            objVoucherRefrenceId = objVoucherRefrenceIdBll.GetByCodeBargeh(entity.ID, db);
            if (objVoucherRefrenceId != null)
            {
                res.FarsiMessage = FarsiMessages.EmkanAdamVirayeshBargeh + Environment.NewLine + FarsiMessages.FactorHasVoucher;
                throw new HiException(res);
            }
            #endregion
            #region CheckVoucherImportCommercialExistByBargeh
            // The commercial store and store accounting checks run before any deletion, so if
            // either throws, the stored rows stay in place.
            var objCommercialStoreBll = new CommercialStoreBll(CurrentUser);
            objCommercialStoreBll.CheckByBar_ID(entity.ID, db);
            #endregion
            #region CheckVoucherImportAccountingByBargeh
            StoreAccountBll objStoreAccountBll = new StoreAccountBll(CurrentUser);
            objStoreAccountBll.CheckByBar_ID(entity.ID, db);
            #endregion

            // The stored bill is serialized before its property and detail rows are deleted, and
            // the Dal receives this snapshot along with the new entity.
            string jsonOld = ALSARIA.Utility.Json.ToJson(GetByID(entity.ID, db));

            #region Property
            DeductionContractDal.DeleteProperty(entity.ID, db);
            #endregion
            #region Detail
            // Details are rebuilt from lstDetail only if DeleteDetail returns true. Otherwise the
            // entity's own BargehDetails are kept.
            if (DeductionContractDal.DeleteDetail(entity.ID, db))
            {
                entity.BargehDetails = new List<BargehDetail>();
                foreach (var item in lstDetail)
                {
                    entity.BargehDetails.Add(Clones.Clone<BargehDetail>(item));
                }
            }
            if (entity.BargehDetails != null)
            {
                // Every detail gets Dom_ID_Noe 666 again, and a Guid only when it has none, so
                // existing Guids survive the edit.
                foreach (var item in entity.BargehDetails)
                {
                    item.Dom_ID_Noe = 666;
                    if (string.IsNullOrEmpty(item.Guid))
                        item.Guid = Guid.NewGuid().ToString();
                }
            }
            #endregion
            #region Commit

            // Last activity is updated before the Dal update writes the entity.
            this.UpdateAkharinFaaliat(entity,db);
            DeductionContractDal.Update(jsonOld, entity, db);
            #endregion

            return true;
        }
        #endregion

        #region Delete
        /// <summary>
        /// Loads the bill and checks that its cycle is open. It then runs the voucher, commercial
        /// store and store accounting checks before deleting properties, details and finally the
        /// header.
        /// </summary>
        public bool Delete(int Bar_ID, HesabdariDBDataContext db)
        {
            // The loaded record supplies FC_ID for the cycle check and becomes the JSON snapshot
            // passed to Delete.
            var el = GetByID(Bar_ID, db);
            var objFinanceCycleBll = new Finance_CycleBll(CurrentUser);
            if (!objFinanceCycleBll.FinanceIsOpen(el.FC_ID, db))
            {
                res.FarsiMessage = objFinanceCycleBll.LastOperationResult.FarsiMessage;
                throw new HiException(res);
            }

            #region check exist voucher
            // Only a reference row with a positive Vou_ID stops the delete here.
            VoucherRefrenceIDBll objVoucherRefrenceIdBll = new VoucherRefrenceIDBll(CurrentUser);
            VoucherRefrenceID objVoucherRefrenceId = objVoucherRefrenceIdBll.GetByCodeBargeh(Bar_ID, db);
            if (objVoucherRefrenceId != null && objVoucherRefrenceId.Vou_ID > 0)
            {
                res.FarsiMessage = FarsiMessages.EmkanAdamVirayeshBargeh + Environment.NewLine + FarsiMessages.FactorHasVoucher;
                throw new HiException(res);
            }
            #endregion

            #region CheckVoucherImportCommercialExistByBargeh
            var objCommercialStoreBll = new CommercialStoreBll(CurrentUser);
            objCommercialStoreBll.CheckByBar_ID(Bar_ID, db);
            #endregion

            #region CheckVoucherImportAccountingByBargeh
            StoreAccountBll objStoreAccountBll = new StoreAccountBll(CurrentUser);
            objStoreAccountBll.CheckByBar_ID(el.ID, db);
            #endregion

            string jsonOld = ALSARIA.Utility.Json.ToJson(el);

            // Property rows go first, then detail rows, then the header row.
            DeductionContractDal.DeleteProperty(Bar_ID, db);

            DeductionContractDal.DeleteDetail(Bar_ID, db);

            DeductionContractDal.Delete(jsonOld, Bar_ID, db);

            return true;
        }
        #endregion

        #region Get All
        /// <summary>
        /// Lists deduction bills for the given cycles between sDate and eDate, using a
        /// SqlConnection rather than the data context used by the other methods.
        /// </summary>
        public List<StoreDeductionView> GetAllView(List<int> lstFc_IDs, int sDate, int eDate, SqlConnection cnn)
        {
            bool systemActivationProject = false;
            // If the activation lookup throws, the error is ignored and the project flag stays
            // false, so the listing is still returned.
            try
            {
                systemActivationProject = (new SystemActivationBll(CurrentUser)).IsActiveProjectVoucherSystem(cnn);
            }
            catch
            {
            }
            return this.DeductionContractDal.GetAllView(lstFc_IDs, sDate, eDate, systemActivationProject, cnn);
        }
        #endregion
        #endregion
    }
}

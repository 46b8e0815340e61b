/*
 * Base logic for one bargeh type, fixed at construction, that hands storage to BargehDal. Code
 * lookups first pass the cycle and organization through CodingBase, which zeroes either one when
 * the configuration check says coding is not split by it, and the Dal then treats zero as no
 * filter. It also records the user's last activity and caps demo and test licences at 50 bargehs
 * of this type.
 */
using ALSARIA.Authentication_BLL;
using ALSARIA.Entity;
using ALSARIA.Enums;
using ALSARIA.Lock;
using ALSARIA.Trade.Base_BLL.Dal;
using ALSARIA.Utility;

namespace ALSARIA.Trade.Base_BLL
{
    /// <summary>
    /// پایه برگه ها؛ هر برگه از یک نوع است و کدگذاری آن جدا است
    /// </summary>
    public class BargehBll : BLL
    {
        public BargehBll(CurrentUserView currentUser, NoeBargeh type)
            : base(currentUser)
        {
            vType = type;
            _BargehDal = new BargehDal(currentUser);
        }

        NoeBargeh vType;
        BargehDal _BargehDal;

        public Bargeh GetByID(int id, HesabdariDBDataContext db)
        {
            return _BargehDal.GetByID(id, db);
        }

        public int FindFreeCode(int fcId, int orgId, HesabdariDBDataContext db)
        {
            CodingBase(ref fcId, ref orgId, db);
            return _BargehDal.FindFreeCode((short)vType, fcId, orgId, db);
        }

        public bool ExistsCode(int fcId, int orgId, int idExpect, int code, HesabdariDBDataContext db)
        {
            CodingBase(ref fcId, ref orgId, db);
            return _BargehDal.ExistsCode((short)vType, fcId, orgId, idExpect, code, db);
        }

        /// <summary>
        /// کدگذاری بر اساس سال مالی و واحد مالی، طبق تنظیمات
        /// </summary>
        void CodingBase(ref int fcId, ref int orgId, HesabdariDBDataContext db)
        {
            var _configbll = new ConfigAuthenticationBll(CurrentUser);
            if (!_configbll.IsCodingBasedOnFinance(db))
                fcId = 0;
            if (!_configbll.IsCodingToBasicInformationBasedOnOrgnization(db))
                orgId = 0;
        }

        public void UpdateAkharinFaaliat(Bargeh entity, HesabdariDBDataContext db)
        {
            _BargehDal.UpdateAkharinFaaliat((short)vType, entity, db);
        }

        public NoeGhofl GetLicenceType(HesabdariDBDataContext db)
        {
            return LicenceLock.ReadType();
        }

        public void CheckCountOfLicenseType(HesabdariDBDataContext db)
        {
            var licence = GetLicenceType(db);
            if (licence == NoeGhofl.تست_خدماتالکترونیکی || licence == NoeGhofl.نمایشی)
            {
                // The count covers every stored bargeh of this type, not one company or cycle, and
                // it throws only above 50, so from the 51st stored bargeh on.
                if (_BargehDal.GetCount((short)vType, db) > 50)
                {
                    res.FarsiMessage = "تعداد برگه ثبت شده با لایسنس شما از حد مجاز تجاوز کرده است؛ در نسخه ی " + ((licence == NoeGhofl.نمایشی) ? "نمایشی" : "تست") + " مقدار مجاز ثبت 50 برگه می باشد";
                    throw new HiException(res);
                }
            }
        }
    }
}

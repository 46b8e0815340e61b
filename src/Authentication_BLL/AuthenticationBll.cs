/*
 * Answers on/off questions from named boolean rows in the Settings table: whether coding follows
 * the organisation or finance, and whether the billing and project-voucher subsystems are active.
 * Every check looks for a row whose Name is a Setting constant and whose Value is true, so a
 * missing row reads as off. SystemActivationBll derives from the connection-based class, so it can
 * answer the project-voucher question from either an EF context or a raw SqlConnection.
 */
using System.Data.SqlClient;
using System.Linq;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Utility;
using Dapper;

namespace ALSARIA.Authentication_BLL
{
    /// <summary>
    /// تنظیمات کدگذاری
    /// </summary>
    public class ConfigAuthenticationBll : BLL
    {
        public ConfigAuthenticationBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool IsCodingToBasicInformationBasedOnOrgnization(HesabdariDBDataContext db)
        {
            return db.Settings.Any(r => r.Name == Setting.CodingBasedOnOrgnization && r.Value);
        }

        public bool IsCodingBasedOnFinance(HesabdariDBDataContext db)
        {
            return db.Settings.Any(r => r.Name == Setting.CodingBasedOnFinance && r.Value);
        }
    }

    /// <summary>
    /// فعال بودن زیر سیستمها، با اتصال مستقیم به پایگاه داده
    /// </summary>
    public class SystemActivationBllCnn : BLL
    {
        public SystemActivationBllCnn(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool IsActiveProjectVoucherSystem(SqlConnection cnn)
        {
            // Without a matching row the scalar is null, and null == true is false, so an absent
            // setting means inactive.
            return cnn.ExecuteScalar<bool?>("SELECT TOP 1 Value FROM Settings WHERE Name = @name",
                new { name = Setting.ProjectVoucherSystem }) == true;
        }
    }

    /// <summary>
    /// فعال بودن زیر سیستمها
    /// </summary>
    public class SystemActivationBll : SystemActivationBllCnn
    {
        public SystemActivationBll(CurrentUserView currentUser)
            : base(currentUser)
        {
        }

        public bool IsActiveBillingSystem(HesabdariDBDataContext db)
        {
            // This check never returns false: an inactive billing system is reported only by
            // throwing HiException with the Farsi message.
            if (!db.Settings.Any(r => r.Name == Setting.BillingSystem && r.Value))
            {
                res.FarsiMessage = "سیستم صورت وضعیت فعال نشده است";
                throw new HiException(res);
            }
            return true;
        }

        public bool IsActiveProjectVoucherSystem(HesabdariDBDataContext db)
        {
            return db.Settings.Any(r => r.Name == Setting.ProjectVoucherSystem && r.Value);
        }
    }
}

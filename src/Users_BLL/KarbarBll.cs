using System.Collections.Generic;
using ALSARIA.Entity;
using ALSARIA.Users_BLL.Dal;
using ALSARIA.Utility;

namespace ALSARIA.Users_BLL
{
    public class KarbarBll : BLL
    {
        public KarbarBll(CurrentUserView currentUser)
            : base(currentUser)
        {
            _Dal = new KarbarDal(currentUser);
        }

        KarbarDal _Dal;

        /// <summary>
        /// کاربرانی که کاربر وارد شده مجاز به ویرایش اطلاعات آنهاست
        /// </summary>
        public List<int> GetAuthorizedUsers(int userId, HesabdariDBDataContext db)
        {
            return _Dal.GetAuthorizedUsers(userId, db);
        }
    }
}

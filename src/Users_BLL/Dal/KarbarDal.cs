/*
 * Returns the IDs of users that the given user is authorized to edit, read from KarbarAuthorized
 * rows; the list is empty when there are none.
 */
using System.Collections.Generic;
using System.Linq;
using ALSARIA.Entity;

namespace ALSARIA.Users_BLL.Dal
{
    public class KarbarDal
    {
        CurrentUserView vCurrentUser;
        public KarbarDal(CurrentUserView currentUser)
        {
            vCurrentUser = currentUser;
        }

        public List<int> GetAuthorizedUsers(int userId, HesabdariDBDataContext db)
        {
            return db.KarbarAuthorizeds.Where(r => r.Kar_ID == userId).Select(r => r.Kar_ID_Authorized).ToList();
        }
    }
}

using System;
using ALSARIA.Entity;
using ALSARIA.Entity.Config;
using ALSARIA.Utility;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace ALSARIA.Trade.Billing_BLL.Tests
{
    /// <summary>
    /// What the ERP already holds when its screens call the library: an open cycle of this Persian year,
    /// a contract of 1000, billing activated, and the current user 1 of company 1.
    /// </summary>
    public class Erp
    {
        /// <summary>
        /// Computed once per run, so every test and every date check share the same day.
        /// </summary>
        public static readonly int Today = PersianNowDate.NowInt();
        public readonly HesabdariDBDataContext Db;
        public readonly CurrentUserView User;

        public Erp()
        {
            // A new database name per instance keeps each test's in-memory store separate. The
            // options must be passed here, because User is still null.
            User = NewUser(1, new DbContextOptionsBuilder<HesabdariDBDataContext>().UseInMemoryDatabase(Guid.NewGuid().ToString()).Options);
            Db = new HesabdariDBDataContext(User.DbOptions);
            Db.Finance_Cycles.Add(new Finance_Cycle() { ID = 1, Code = Today / 10000 });
            Db.Contracts.Add(new Contract() { ID = 1, Code = 10, Title = "قرارداد ساخت", Price = 1000 });
            Db.Settings.Add(new Setting() { Name = Setting.BillingSystem, Value = true });
            Db.SaveChanges();
        }

        public CurrentUserView NewUser(int id, DbContextOptions options = null)
        {
            // Without options, the user shares the store of user 1, so other users see the same
            // data.
            return new CurrentUserView() { ID = id, Com_ID = 1, DbOptions = options ?? User.DbOptions };
        }

        public void Save(params object[] rows)
        {
            Db.AddRange(rows);
            Db.SaveChanges();
        }

        public static string Refused(Action action)
        {
            // Assert.Throws requires exactly HiException. A derived or other exception type fails
            // the test.
            return Assert.Throws<HiException>(action).Message;
        }
    }
}

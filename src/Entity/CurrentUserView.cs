using Microsoft.EntityFrameworkCore;

namespace ALSARIA.Entity
{
    public class CurrentUserView
    {
        public int ID { get; set; }
        public bool IsAdmin { get; set; }
        public int Com_ID { get; set; }
        /// <summary>
        /// تنظیمات پایگاه داده جاری، برای ساخت اتصالهای خود لایه داده
        /// </summary>
        public DbContextOptions DbOptions { get; set; }
    }
}

/*
 * Entity Framework Core context over every entity the BLL and Dal classes use; the caller picks
 * the provider through the options passed in. OnModelCreating turns off key generation for Billing
 * and Bargeh and wires each header to its child rows, which is what lets Include load
 * BargehDetails and ties items and properties to a billing through Bil_ID.
 */
using ALSARIA.Entity.Config;
using Microsoft.EntityFrameworkCore;

namespace ALSARIA.Entity
{
    /// <summary>
    /// پایگاه داده حسابداری؛ فراهم کننده (SQL Server و ...) را فراخوان انتخاب می کند
    /// </summary>
    public class HesabdariDBDataContext : DbContext
    {
        public HesabdariDBDataContext(DbContextOptions options)
            : base(options)
        {
        }

        public DbSet<Billing> Billings { get; set; }
        public DbSet<BillingItem> BillingItems { get; set; }
        public DbSet<BillingProperty> BillingProperties { get; set; }
        public DbSet<BargehTax> BargehTaxs { get; set; }
        public DbSet<Bargeh> Bargehs { get; set; }
        public DbSet<BargehDetail> BargehDetails { get; set; }
        public DbSet<BargehProperty> BargehProperties { get; set; }
        public DbSet<AkharinFaaliat> AkharinFaaliats { get; set; }
        public DbSet<StoreVoucherImport> StoreVoucherImports { get; set; }
        public DbSet<Contract> Contracts { get; set; }
        public DbSet<ContractItem> ContractItems { get; set; }
        public DbSet<Kala> Kalas { get; set; }
        public DbSet<Tafsili> Tafsilis { get; set; }
        public DbSet<Voucher> Vouchers { get; set; }
        public DbSet<VoucherRefrenceID> VoucherRefrenceIDs { get; set; }
        public DbSet<Matter> Matters { get; set; }
        public DbSet<MatterProperty> MatterProperties { get; set; }
        public DbSet<Attachment> Attachments { get; set; }
        public DbSet<KarbarAuthorized> KarbarAuthorizeds { get; set; }
        public DbSet<Finance_Cycle> Finance_Cycles { get; set; }
        public DbSet<Setting> Settings { get; set; }

        /// <summary>
        /// Gives generic code the same DbSet as the typed properties, through Set&lt;T&gt;.
        /// </summary>
        public DbSet<T> GetTable<T>() where T : class
        {
            return Set<T>();
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // With ValueGeneratedNever the ID set on the object is the one stored, so callers must
            // assign a free ID first, e.g. one from BargehDal.FindFreeID for Bargeh.
            modelBuilder.Entity<Billing>().Property(r => r.ID).ValueGeneratedNever();
            // WithOne() with no argument leaves the child without a navigation back to its header;
            // because Bil_ID is a non-nullable int, EF Core treats the relationship as required.
            modelBuilder.Entity<Billing>().HasMany(r => r.BillingItems).WithOne().HasForeignKey(r => r.Bil_ID);
            modelBuilder.Entity<Billing>().HasMany(r => r.BillingProperties).WithOne().HasForeignKey(r => r.Bil_ID);
            modelBuilder.Entity<Bargeh>().Property(r => r.ID).ValueGeneratedNever();
            modelBuilder.Entity<Bargeh>().HasMany(r => r.BargehDetails).WithOne().HasForeignKey(r => r.Bargeh_ID);
        }
    }
}

using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace EFCore_LocalDB
{
    /// <summary>
    /// Entity Framework 6 context of the kiosk's local database (connection string "LocalDB" in
    /// App.config). The tables exist already (Database/LocalDB.sql), so no initializer runs. The
    /// settings tables keep the central database's Ids (their Id is not generated); the log tables
    /// generate their own.
    /// </summary>
    public class LocalDBEntities : DbContext
    {
        static LocalDBEntities()
        {
            Database.SetInitializer<LocalDBEntities>(null);
        }

        public LocalDBEntities() : base("name=LocalDB")
        {
        }

        public DbSet<TB_DEVICE> TB_DEVICE { get; set; }
        public DbSet<TB_DEVICE_LANGUAGE> TB_DEVICE_LANGUAGE { get; set; }
        public DbSet<TB_DEVICE_CAMERA> TB_DEVICE_CAMERA { get; set; }
        public DbSet<TB_DEVICE_LIGHT> TB_DEVICE_LIGHT { get; set; }
        public DbSet<TB_DEVICE_PRINTER> TB_DEVICE_PRINTER { get; set; }
        public DbSet<TB_MENU> TB_MENU { get; set; }
        public DbSet<TB_DEVICE_MENU> TB_DEVICE_MENU { get; set; }
        public DbSet<TB_DEVICE_COUNTRY> TB_DEVICE_COUNTRY { get; set; }
        public DbSet<TB_DEVICE_DOCUMENT> TB_DEVICE_DOCUMENT { get; set; }
        public DbSet<TB_DEVICE_MENU_PAPER> TB_DEVICE_MENU_PAPER { get; set; }
        public DbSet<TB_DEVICE_MENU_PAYMENT> TB_DEVICE_MENU_PAYMENT { get; set; }
        public DbSet<TB_LOG_ACCOUNTING_BARCODE> TB_LOG_ACCOUNTING_BARCODE { get; set; }
        public DbSet<TB_LOG_ACCOUNTING_CARD> TB_LOG_ACCOUNTING_CARD { get; set; }
        public DbSet<TB_LOG_ACCOUNTING_CASH> TB_LOG_ACCOUNTING_CASH { get; set; }
        public DbSet<TB_LOG_BOOT> TB_LOG_BOOT { get; set; }
        public DbSet<TB_LOG_COUNTRY_USAGE> TB_LOG_COUNTRY_USAGE { get; set; }
        public DbSet<TB_LOG_MENU_USAGE> TB_LOG_MENU_USAGE { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }
    }
}

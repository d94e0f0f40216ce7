/*
 * Shared helpers for the test assembly. Work puts generated files under the run's work folder. Db
 * reaches the program's central and local SQL Server databases to clear and seed them. Offline
 * runs a test in a second application domain whose configuration makes the internet check fail.
 * Parallel runs are switched off because one test's changes to the singleton view model would leak
 * into another running at the same time.
 */
using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Dapper;
using RalveRel.Handlers;
using Xunit;

// The program's handlers share MainViewModel.Instance and the stand-ins' state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalveRel.Tests
{
    /// <summary>
    /// Files of this run, under the folder tests/run.sh makes (RALVEREL_WORK): the FTP root, the
    /// HTTP stand-in's records and photos the tests make.
    /// </summary>
    internal static class Work
    {
        /// <summary>
        /// When RALVEREL_WORK is unset, everything goes to the system temp folder, and the FTP root
        /// and HTTP records are looked for there too.
        /// </summary>
        public static string Root => Environment.GetEnvironmentVariable("RALVEREL_WORK") ?? System.IO.Path.GetTempPath();

        /// <summary>
        /// The parts are combined first and then placed under Root, so Path("ftp", "colors.txt")
        /// names colors.txt inside Root's ftp folder.
        /// </summary>
        public static string Path(params string[] parts) => System.IO.Path.Combine(Root, System.IO.Path.Combine(parts));

        /// <summary>
        /// A solid-colour image file made for the test.
        /// </summary>
        public static string Image(string name, Color color, int width = 800, int height = 600)
        {
            // Images are kept only by name in Root's images folder, so a later call with the same
            // name overwrites the earlier file at the same path.
            string path = Path("images", name);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            using (var bitmap = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                // Only a name ending in .jpg gets JPEG encoding; every other name is saved as PNG.
                bitmap.Save(path, name.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png);
            }
            return path;
        }

        /// <summary>
        /// Each of the four channels, alpha included, may differ by at most the tolerance. With the
        /// default of 12, a pixel of (250, 5, 3) still counts as pure red, while (200, 0, 0) does
        /// not.
        /// </summary>
        public static bool Near(Color actual, Color expected, int tolerance = 12) =>
            Math.Abs(actual.R - expected.R) <= tolerance && Math.Abs(actual.G - expected.G) <= tolerance &&
            Math.Abs(actual.B - expected.B) <= tolerance && Math.Abs(actual.A - expected.A) <= tolerance;
    }

    /// <summary>
    /// The two databases of the SQL Server stand-in, reached with the program's own connection
    /// strings.
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Device and log tables; Clear empties each of them in both databases.
        /// </summary>
        private static readonly string[] Tables =
        {
            "TB_DEVICE", "TB_DEVICE_LANGUAGE", "TB_DEVICE_CAMERA", "TB_DEVICE_LIGHT", "TB_DEVICE_PRINTER", "TB_MENU",
            "TB_DEVICE_MENU", "TB_DEVICE_COUNTRY", "TB_DEVICE_DOCUMENT", "TB_DEVICE_MENU_PAPER", "TB_DEVICE_MENU_PAYMENT",
            "TB_LOG_ACCOUNTING_BARCODE", "TB_LOG_ACCOUNTING_CARD", "TB_LOG_ACCOUNTING_CASH", "TB_LOG_BOOT",
            "TB_LOG_COUNTRY_USAGE", "TB_LOG_MENU_USAGE"
        };

        /// <summary>
        /// The connection strings are DeviceSyncService's static fields, so the tests use the same
        /// databases as the sync code.
        /// </summary>
        public static SqlConnection Central() => Open(DeviceSyncService.remoteConnectionString);

        public static SqlConnection Local() => Open(DeviceSyncService.localConnectionString);

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose.
        /// </summary>
        private static SqlConnection Open(string connectionString)
        {
            var connection = new SqlConnection(connectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Empties every table of both databases.
        /// </summary>
        public static void Clear()
        {
            using (var central = Central())
            using (var local = Local())
            {
                foreach (string table in Tables)
                {
                    central.Execute("DELETE FROM " + table);
                    local.Execute("DELETE FROM " + table);
                }
                // TB_BARCODE is cleared only in the central database.
                central.Execute("DELETE FROM TB_BARCODE");
            }
        }

        /// <summary>
        /// Inserts the row's properties as columns of the table, each value a parameter.
        /// </summary>
        public static void Insert(SqlConnection connection, string table, object row)
        {
            // Column names are the row's property names in brackets, and Dapper binds each value
            // as a parameter of the same name. For example, new { Id = 1, DeviceId = 7 } becomes
            // INSERT INTO table ([Id], [DeviceId]) VALUES (@Id, @DeviceId).
            var names = row.GetType().GetProperties().Select(p => p.Name).ToList();
            connection.Execute($"INSERT INTO {table} ({string.Join(", ", names.Select(n => "[" + n + "]"))}) VALUES ({string.Join(", ", names.Select(n => "@" + n))})", row);
        }

        /// <summary>
        /// A full TB_DEVICE row with fixed settings; only the Id, name and group vary between
        /// kiosks.
        /// </summary>
        public static object Device(int id, string name, int group) => new
        {
            Id = id, DeviceName = name, Version = "0.9", Waiting = 30, Volume = 80, Anydesk = "123 456", Language = "TR",
            IsExeNeedRestart = 0, IsOSNeedRestart = 0, Suspend = 0, Free = 0, ThemeType = 0, GroupType = group,
            Location = "Istanbul", InitScreen = 1, RemainPaper = 300, Updated = new DateTime(2026, 1, 2, 3, 4, 5), Created = new DateTime(2026, 1, 2, 3, 4, 5)
        };

        /// <summary>
        /// The central database's rows for kiosk 7 (a Photoroll menu paid by cash or card and a
        /// passport-photo menu paid by voucher), and kiosk 8, whose rows must not be copied. The
        /// local database knows kiosk 7 by its Id, as first-run registration leaves it.
        /// </summary>
        public static void SeedKiosk()
        {
            // Starting from empty tables lets the fixed Ids below be inserted without clashes.
            Clear();
            using (var central = Central())
            using (var local = Local())
            {
                Insert(central, "TB_DEVICE", Device(7, "Kiosk-7", 2));
                Insert(central, "TB_DEVICE", Device(8, "Kiosk-8", 0));
                // Only kiosk 7 gets a local device row, with the same Id it has centrally.
                Insert(local, "TB_DEVICE", Device(7, "Kiosk-7", 2));
                Insert(central, "TB_DEVICE_LANGUAGE", new { Id = 1, DeviceId = 7, LanguageCode = "TR" });
                Insert(central, "TB_DEVICE_LANGUAGE", new { Id = 2, DeviceId = 7, LanguageCode = "EN" });
                Insert(central, "TB_DEVICE_LANGUAGE", new { Id = 3, DeviceId = 8, LanguageCode = "DE" });
                // Kiosks 7 and 8 each get camera, light and printer rows whose Id equals the
                // device Id.
                foreach (int id in new[] { 7, 8 })
                {
                    Insert(central, "TB_DEVICE_CAMERA", new { Id = id, DeviceId = id, AEMode = 3, IsoMode = 100, WhiteBalanceMode = 1, ExposureCompMode = 0, ImageQualityMode = 2, PictureStyleMode = 5, AvFNumber = 56 });
                    Insert(central, "TB_DEVICE_LIGHT", new
                    {
                        Id = id, DeviceId = id, LightType = 0, FrontPin = 3, BackPin = 5, TopPin = 6, InitPin = 9, OpenFrontPwm = 100, OpenBackPwm = 50,
                        OpenTopPwm = 10, OpenInitPwm = 80, CloseFrontPwm = 0, CloseBackPwm = 0, CloseTopPwm = 0, CloseInitPwm = 20
                    });
                    Insert(central, "TB_DEVICE_PRINTER", new { Id = id, DeviceId = id, PrinterType = 0, MarginX = 20, MarginY = 10 });
                }
                // TB_MENU Ids follow the array order from 1, so Polacard is 1, Passphoto 3 and
                // Photoroll 5; the TB_DEVICE_MENU rows below refer to these.
                string[] menus = { "Polacard", "Filmark", "Passphoto", "Cinedate", "Photoroll", "Retrofilm", "Lovecard", "Postcard", "Bookmark" };
                for (int i = 0; i < menus.Length; i++)
                    Insert(central, "TB_MENU", new { Id = i + 1, Name = menus[i] });
                // Device menu 70 is kiosk 7's Photoroll, 71 is its Passphoto and 80 is kiosk 8's
                // Polacard; papers and payments attach through these Ids.
                Insert(central, "TB_DEVICE_MENU", new { Id = 70, DeviceId = 7, MenuId = 5, Discount = 1, Email = 0 });
                Insert(central, "TB_DEVICE_MENU", new { Id = 71, DeviceId = 7, MenuId = 3, Discount = 0, Email = 0 });
                Insert(central, "TB_DEVICE_MENU", new { Id = 80, DeviceId = 8, MenuId = 1, Discount = 0, Email = 0 });
                Insert(central, "TB_DEVICE_MENU_PAPER", new { Id = 1, DeviceMenuId = 70, Count = 2, Price = 100.0, Currency = "TRY" });
                Insert(central, "TB_DEVICE_MENU_PAPER", new { Id = 2, DeviceMenuId = 70, Count = 4, Price = 180.0, Currency = "TRY" });
                Insert(central, "TB_DEVICE_MENU_PAPER", new { Id = 3, DeviceMenuId = 71, Count = 4, Price = 250.0, Currency = "TRY" });
                Insert(central, "TB_DEVICE_MENU_PAPER", new { Id = 4, DeviceMenuId = 80, Count = 1, Price = 50.0, Currency = "TRY" });
                Insert(central, "TB_DEVICE_MENU_PAYMENT", new { Id = 1, DeviceMenuId = 70, PaymentType = 0 });
                Insert(central, "TB_DEVICE_MENU_PAYMENT", new { Id = 2, DeviceMenuId = 70, PaymentType = 1 });
                Insert(central, "TB_DEVICE_MENU_PAYMENT", new { Id = 3, DeviceMenuId = 71, PaymentType = 4 });
                Insert(central, "TB_DEVICE_MENU_PAYMENT", new { Id = 4, DeviceMenuId = 80, PaymentType = 2 });
                // Countries and documents attach to the device directly; the rows with Id 3 belong
                // to kiosk 8.
                Insert(central, "TB_DEVICE_COUNTRY", new { Id = 1, DeviceId = 7, Country = "Türkiye", CountryCode = "TR", DecupeCode = "BIO" });
                Insert(central, "TB_DEVICE_COUNTRY", new { Id = 2, DeviceId = 7, Country = "Almanya", CountryCode = "DE", DecupeCode = "SCH" });
                Insert(central, "TB_DEVICE_COUNTRY", new { Id = 3, DeviceId = 8, Country = "Irak", CountryCode = "IQ", DecupeCode = "IR" });
                Insert(central, "TB_DEVICE_DOCUMENT", new { Id = 1, DeviceId = 7, Document = "Vize", Price1 = 150.0, Price2 = 250.0, Price3 = 300.0 });
                Insert(central, "TB_DEVICE_DOCUMENT", new { Id = 2, DeviceId = 7, Document = "Pasaport", Price1 = 150.0, Price2 = 250.0, Price3 = 300.0 });
                Insert(central, "TB_DEVICE_DOCUMENT", new { Id = 3, DeviceId = 8, Document = "Kimlik", Price1 = 150.0, Price2 = 250.0, Price3 = 300.0 });
            }
        }
    }

    /// <summary>
    /// Runs a test in an application domain whose configuration points CheckInternet's ping at a
    /// name that does not resolve, so the kiosk is offline there. The test is a lambda that
    /// captures nothing (it runs in the other domain).
    /// </summary>
    internal static class Offline
    {
        public static void Run(CrossAppDomainDelegate test)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The offline config is written beside the binaries and is overwritten on each call.
            string config = System.IO.Path.Combine(baseDirectory, "offline.config");
            // Replace needs the exact element text. A config with different spacing or another
            // address keeps its ping target, and the domain stays online. Names under .invalid
            // never resolve.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("<add key=\"PingAddress\" value=\"127.0.0.1\" />", "<add key=\"PingAddress\" value=\"offline.invalid\" />"));
            // The new domain shares the base directory, so it loads the same assemblies, but it
            // reads the rewritten config.
            AppDomain domain = AppDomain.CreateDomain("offline", null, new AppDomainSetup { ApplicationBase = baseDirectory, ConfigurationFile = config });
            try
            {
                // Runner derives from MarshalByRefObject, so this returns a proxy and Run executes
                // inside the offline domain.
                var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
                // A failure comes back as text and is raised again here as an xUnit failure in the
                // calling domain.
                string failure = runner.Run(test);
                if (failure != null)
                    throw new Xunit.Sdk.XunitException("Offline: " + failure);
            }
            finally
            {
                // The domain is unloaded even when the test fails, so each call gets a fresh
                // domain and configuration.
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs the test inside the offline domain and hands back its failure as text.
        /// </summary>
        public sealed class Runner : MarshalByRefObject
        {
            /// <summary>
            /// Every exception is caught and returned as text, so no exception object has to cross
            /// back over the domain boundary; null means the test passed.
            /// </summary>
            public string Run(CrossAppDomainDelegate test)
            {
                try
                {
                    test();
                    return null;
                }
                catch (Exception e)
                {
                    return e.ToString();
                }
            }
        }
    }
}

/*
 * Exercises DeviceHandler and DeviceSyncService against a local and a central database seeded for
 * kiosk 7. GetDevice is expected to copy this kiosk's rows from central to local and build the
 * device model from them. Under Offline.Run it must build the device from the local rows alone.
 * Barcode checks read the central table, while the accounting and usage calls write local log
 * rows. The Sync_ methods then copy one device's log rows to central and delete them locally, and
 * the device update sync sends only some columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using EFCore_LocalDB;
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.ViewModel;
using Xunit;

namespace RalveRel.Tests
{
    public class DeviceHandlerTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts from freshly seeded
        /// kiosk data.
        /// </summary>
        public DeviceHandlerTests() => Db.SeedKiosk();

        [Fact]
        public void GetDeviceCopiesThisKiosksRowsFromTheCentralDatabaseAndBuildsTheDevice()
        {
            // The local row is altered first so the test can show that central values win: "Old-7"
            // and 40 must come back as "Kiosk-7" and 80.
            using (var local = Db.Local())
                local.Execute("UPDATE TB_DEVICE SET DeviceName = @name, Volume = @volume WHERE Id = @id", new { name = "Old-7", volume = 40, id = 7 });

            DeviceModel device = DeviceHandler.GetDevice();

            Assert.Equal("Kiosk-7", device.DeviceName);
            Assert.Equal(80, device.Volume);
            Assert.Equal(GROUP_TYPES.FOTOMATIK, device.Group);
            Assert.Equal(new[] { "TR", "EN" }, device.Languages.Select(l => l.LanguageCode));
            Assert.Equal("TR", device.Language.LanguageCode);
            Assert.Equal(56, device.Camera.AvFNumber);
            Assert.Equal(LIGHT_TYPES.ARDUINO, device.Light.Type);
            Assert.Equal(9, device.Light.InitPin);
            Assert.Equal(PRINTER_TYPES.DNP, device.Printer.Type);
            Assert.Equal(20, device.Printer.MarginX);
            // Menus keep their seeded order, so index 0 is the photoroll menu and index 1 is the
            // passphoto menu used below.
            Assert.Equal("PHOTOROLL PASSPHOTO", string.Join(" ", device.Menus.Select(m => m.Type)));
            MenuModel photoroll = device.Menus[0], passphoto = device.Menus[1];
            Assert.Equal("Photoroll", photoroll.Name);
            Assert.True(photoroll.Discount);
            Assert.Equal(new[] { 100.0, 180.0 }, photoroll.Papers.Select(p => p.Price));
            Assert.Equal("CASH POS", string.Join(" ", photoroll.Payments.Select(p => p.Type)));
            Assert.Empty(photoroll.Countries);
            Assert.Equal(new[] { "TR", "DE" }, passphoto.Countries.Select(c => c.CountryCode));
            Assert.Equal(new[] { "Vize", "Pasaport" }, passphoto.Documents.Select(d => d.Document));
            Assert.Equal(250m, passphoto.Documents[0].Price2);
            Assert.Equal(PAYMENT_TYPES.FLASK, passphoto.Payments.Single().Type);
            // Only kiosk 7's rows may reach the local copy. Every language row has DeviceId 7, and
            // the device menus are Ids 70 and 71. TB_MENU is expected to hold 9 rows and the paper
            // table 3.
            using (var local = Db.Local())
            {
                Assert.Equal(new[] { 7 }, local.Query<int>("SELECT DISTINCT DeviceId FROM TB_DEVICE_LANGUAGE"));
                Assert.Equal(new[] { 70, 71 }, local.Query<int>("SELECT Id FROM TB_DEVICE_MENU ORDER BY Id"));
                Assert.Equal(9, local.ExecuteScalar<int>("SELECT COUNT(*) FROM TB_MENU"));
                Assert.Equal(3, local.ExecuteScalar<int>("SELECT COUNT(*) FROM TB_DEVICE_MENU_PAPER"));
            }
        }

        [Fact]
        public void OfflineTheDeviceIsBuiltFromTheLocalRowsAlone()
        {
            // The first call fills the local copy. Renaming the device in central afterwards lets
            // the offline call prove it reads the local row, because the name must still be
            // "Kiosk-7".
            DeviceHandler.GetDevice();
            using (var central = Db.Central())
                central.Execute("UPDATE TB_DEVICE SET DeviceName = @name WHERE Id = @id", new { name = "Renamed", id = 7 });

            Offline.Run(() =>
            {
                DeviceModel device = DeviceHandler.GetDevice();

                Assert.Equal("Kiosk-7", device.DeviceName);
                Assert.Equal(2, device.Menus.Count);
            });
        }

        /// <summary>
        /// Deleting every row of any one of these seven local tables must make the offline
        /// GetDevice return null rather than a partly built device.
        /// </summary>
        [Theory]
        [InlineData("TB_DEVICE")]
        [InlineData("TB_DEVICE_LANGUAGE")]
        [InlineData("TB_DEVICE_CAMERA")]
        [InlineData("TB_DEVICE_LIGHT")]
        [InlineData("TB_DEVICE_PRINTER")]
        [InlineData("TB_DEVICE_MENU")]
        [InlineData("TB_MENU")]
        public void AMissingLocalRowGivesNoDevice(string table)
        {
            DeviceHandler.GetDevice();
            using (var local = Db.Local())
                local.Execute("DELETE FROM " + table);

            Offline.Run(() => Assert.Null(DeviceHandler.GetDevice()));
        }

        [Fact]
        public void FirstRunRegistrationStoresThePickedCentralRowWithItsOwnId()
        {
            // Emptying the local device table mimics a first run. The row is taken from central by
            // Id 8, so it differs from the seeded kiosk 7.
            using (var local = Db.Local())
                local.Execute("DELETE FROM TB_DEVICE");
            TB_DEVICE picked;
            using (var central = Db.Central())
                picked = central.Query<TB_DEVICE>("SELECT *FROM TB_DEVICE").Single(d => d.Id == 8);

            // The row is added through the EF context. The asserts below show that Id 8 and the
            // central Created value are stored as given, not regenerated.
            using (var context = new LocalDBEntities())
            {
                context.TB_DEVICE.Add(picked);
                context.SaveChanges();
            }

            using (var context = new LocalDBEntities())
            {
                TB_DEVICE stored = context.TB_DEVICE.Single();
                Assert.Equal(8, stored.Id);
                Assert.Equal("Kiosk-8", stored.DeviceName);
                Assert.Equal(new DateTime(2026, 1, 2, 3, 4, 5), stored.Created);
            }
        }

        [Fact]
        public void CheckBarcodeGivesTheDiscountOfAnActiveCodeOfTheMenuWithoutRegardToCase()
        {
            using (var central = Db.Central())
                Db.Insert(central, "TB_BARCODE", new { Id = 5, Barcode = "Yaz2026", Discount = 25, IsActive = 1, MenuId = 5 });

            // The stored code "Yaz2026" is matched by "YAZ2026". The call also relies on
            // (int)MENU_TYPES.PHOTOROLL equalling the MenuId 5 inserted above.
            BarcodeModel barcode = DeviceHandler.CheckBarcode((int)MENU_TYPES.PHOTOROLL, "YAZ2026");

            Assert.Equal(5, barcode.Id);
            Assert.Equal(25, barcode.Discount);
            Assert.Equal(1, barcode.IsActive);
        }

        [Fact]
        public void CheckBarcodeRefusesUnknownInactiveAndOtherMenuCodes()
        {
            using (var central = Db.Central())
            {
                Db.Insert(central, "TB_BARCODE", new { Id = 5, Barcode = "USED", Discount = 25, IsActive = 0, MenuId = 5 });
                Db.Insert(central, "TB_BARCODE", new { Id = 6, Barcode = "CARD", Discount = 25, IsActive = 1, MenuId = 7 });
            }

            // The three refusals cover three cases: a code with no row, a row with IsActive 0, and
            // an active code whose MenuId of 7 differs from the requested 5.
            Assert.Null(DeviceHandler.CheckBarcode(5, "NOPE"));
            Assert.Null(DeviceHandler.CheckBarcode(5, "USED"));
            Assert.Null(DeviceHandler.CheckBarcode(5, "CARD"));
        }

        [Fact]
        public void TheMasterCodeNeedsNoDatabaseAndIsNeverUsedUp()
        {
            Db.Clear();

            // After Db.Clear the code 73534 must still be accepted with discount 100. Neither
            // UseBarcode nor AddBarcode on it may leave a row in TB_LOG_ACCOUNTING_BARCODE.
            BarcodeModel barcode = DeviceHandler.CheckBarcode(5, "73534");
            DeviceHandler.UseBarcode(barcode.Id);
            DeviceHandler.AddBarcode(7, "Photoroll", "73534", "JALRAFEN");

            Assert.Equal(100, barcode.Discount);
            using (var local = Db.Local())
                Assert.Equal(0, local.ExecuteScalar<int>("SELECT COUNT(*) FROM TB_LOG_ACCOUNTING_BARCODE"));
        }

        [Fact]
        public void UseBarcodeDeactivatesTheCodeCentrallyAndRecordsItLocally()
        {
            using (var central = Db.Central())
                Db.Insert(central, "TB_BARCODE", new { Id = 5, Barcode = "YAZ2026", Discount = 25, IsActive = 1, MenuId = 5 });
            // UseBarcode receives only the barcode id, so the log's device id 7 and menu name
            // "Photoroll" must come from these singleton values.
            MainViewModel.Instance.Device = new DeviceModel { Id = 7 };
            MainViewModel.Instance.Menu = new MenuModel { Name = "Photoroll" };

            DeviceHandler.UseBarcode(5);

            using (var central = Db.Central())
                Assert.Equal(0, central.ExecuteScalar<int>("SELECT IsActive FROM TB_BARCODE WHERE Id = @id", new { id = 5 }));
            using (var local = Db.Local())
            {
                var log = local.QuerySingle<TB_LOG_ACCOUNTING_BARCODE>("SELECT * FROM TB_LOG_ACCOUNTING_BARCODE");
                // BarcodeType "JALRAFEN" is never passed to UseBarcode, yet the log row is
                // expected to carry it.
                Assert.Equal((7, "Photoroll", "YAZ2026", "JALRAFEN"), (log.DeviceId, log.Menu, log.Barcode, log.BarcodeType));
            }
            // Once IsActive is 0 in central, the same code is refused, so a code works only once.
            Assert.Null(DeviceHandler.CheckBarcode(5, "YAZ2026"));
        }

        [Fact]
        public void TheAccountingAndUsageRecordsAreStoredLocally()
        {
            var menu = new MenuModel { Name = "Photoroll" };

            // None of these calls passes a time, so the Created checks below expect each handler
            // to stamp the current date itself.
            DeviceHandler.AddCash(7, menu, 50);
            DeviceHandler.AddCreditCard(7, menu, 135, "4543****1234", "T1", "B1", "A1", "20261213", "101010", "R1", "M1", "AQ1", "SALE");
            DeviceHandler.AddBoot(7, "APP");
            DeviceHandler.AddCountryUsage(7, "DE");
            DeviceHandler.AddMenuUsage(7, "Photoroll");

            using (var local = Db.Local())
            {
                Assert.Equal(50, local.QuerySingle<TB_LOG_ACCOUNTING_CASH>("SELECT * FROM TB_LOG_ACCOUNTING_CASH").Price);
                var card = local.QuerySingle<TB_LOG_ACCOUNTING_CARD>("SELECT * FROM TB_LOG_ACCOUNTING_CARD");
                // "Referance" is the column name as the log table spells it.
                Assert.Equal((135, "A1", "R1", "SALE"), (card.Price, card.Authorization, card.Referance, card.PaymentType));
                Assert.Equal("APP", local.QuerySingle<TB_LOG_BOOT>("SELECT * FROM TB_LOG_BOOT").BootType);
                var country = local.QuerySingle<TB_LOG_COUNTRY_USAGE>("SELECT * FROM TB_LOG_COUNTRY_USAGE");
                Assert.Equal("DE", country.Code);
                Assert.Equal(DateTime.Today, country.Created.Date);
                Assert.Equal(DateTime.Today, local.QuerySingle<TB_LOG_MENU_USAGE>("SELECT * FROM TB_LOG_MENU_USAGE").Created.Date);
            }
        }

        [Fact]
        public void UpdatePaperVersionAndDeviceChangeTheLocalDeviceRow()
        {
            var device = new DeviceModel { Id = 7 };

            // All three updates are keyed by device Id 7 only. The row must end with 123 sheets of
            // paper, the handler assembly's version, and an Updated time within the last minute.
            DeviceHandler.UpdatePaper(device, 123);
            DeviceHandler.UpdateVersion(device);
            DeviceHandler.UpdateDevice(device);

            using (var local = Db.Local())
            {
                TB_DEVICE row = local.QuerySingle<TB_DEVICE>("SELECT * FROM TB_DEVICE");
                Assert.Equal(123, row.RemainPaper);
                Assert.Equal(typeof(DeviceHandler).Assembly.GetName().Version.ToString(), row.Version);
                Assert.True(DateTime.Now - row.Updated < TimeSpan.FromMinutes(1));
            }
        }

        /// <summary>
        /// A row of each local log table, by Guid and device.
        /// </summary>
        private static readonly Dictionary<string, Func<string, int, object>> LogRows = new Dictionary<string, Func<string, int, object>>
        {
            ["TB_LOG_ACCOUNTING_BARCODE"] = (guid, device) => new { Guid = guid, DeviceId = device, Menu = "Photoroll", Barcode = "X1", BarcodeType = "JALRAFEN", Created = DateTime.Now },
            ["TB_LOG_ACCOUNTING_CARD"] = (guid, device) => new { Guid = guid, DeviceId = device, Menu = "Photoroll", Price = 135, Card = "4543", Authorization = "A1", Created = DateTime.Now },
            ["TB_LOG_ACCOUNTING_CASH"] = (guid, device) => new { Guid = guid, DeviceId = device, Menu = "Photoroll", Price = 50, Created = DateTime.Now },
            ["TB_LOG_BOOT"] = (guid, device) => new { Guid = guid, DeviceId = device, BootType = "APP", Created = DateTime.Now },
            ["TB_LOG_COUNTRY_USAGE"] = (guid, device) => new { Guid = guid, DeviceId = device, Code = "DE", Created = DateTime.Now },
            ["TB_LOG_MENU_USAGE"] = (guid, device) => new { Guid = guid, DeviceId = device, Menu = "Photoroll", Created = DateTime.Now },
        };

        [Theory]
        [InlineData("TB_LOG_ACCOUNTING_BARCODE")]
        [InlineData("TB_LOG_ACCOUNTING_CARD")]
        [InlineData("TB_LOG_ACCOUNTING_CASH")]
        [InlineData("TB_LOG_BOOT")]
        [InlineData("TB_LOG_COUNTRY_USAGE")]
        [InlineData("TB_LOG_MENU_USAGE")]
        public void EachLogSyncSendsTheRowsTheServerLacksAndDeletesThemLocally(string table)
        {
            // Each table gets three local rows and one central row. "new" is from device 7 and is
            // missing from central. "sent" is from device 7 and already in central. "other kiosk"
            // is from device 8.
            using (var local = Db.Local())
            using (var central = Db.Central())
            {
                Db.Insert(local, table, LogRows[table]("new", 7));
                Db.Insert(local, table, LogRows[table]("sent", 7));
                Db.Insert(local, table, LogRows[table]("other kiosk", 8));
                Db.Insert(central, table, LogRows[table]("sent", 7));

                // The method name is built from the table name, so every table needs a public
                // static Sync_<table>(int). If one is missing, GetMethod returns null and the test
                // fails with a NullReferenceException.
                typeof(DeviceSyncService).GetMethod("Sync_" + table).Invoke(null, new object[] { 7 });

                // Central must end with "new" added and "sent" present once, not duplicated.
                // Locally, only the device 8 row may survive.
                Assert.Equal(new[] { "new", "sent" }, central.Query<string>($"SELECT Guid FROM {table} ORDER BY Guid"));
                Assert.Equal(new[] { "other kiosk" }, local.Query<string>($"SELECT Guid FROM {table} ORDER BY Guid"));
            }
        }

        [Fact]
        public void SyncDeviceUpdateSendsVersionUpdatedAndPaperOnly()
        {
            var updated = new DateTime(2026, 12, 1, 8, 0, 0);
            // All four columns change locally. The expected central result shows that only
            // Version, Updated and RemainPaper are sent, while DeviceName stays "Kiosk-7".
            using (var local = Db.Local())
                local.Execute("UPDATE TB_DEVICE SET Version = @v, Updated = @updated, RemainPaper = @paper, DeviceName = @name", new { v = "2.0", updated, paper = 42, name = "Local name" });

            DeviceSyncService.Sync_TB_DEVICE_UPDATE(7);

            using (var central = Db.Central())
            {
                TB_DEVICE row = central.QuerySingle<TB_DEVICE>("SELECT * FROM TB_DEVICE WHERE Id = @id", new { id = 7 });
                Assert.Equal(("2.0", updated, 42, "Kiosk-7"), (row.Version, row.Updated, row.RemainPaper, row.DeviceName));
            }
        }
    }
}

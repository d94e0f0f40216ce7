/*
 * Checks the start-up path. With a seeded kiosk and one earlier boot row held locally,
 * App.LoadDevice must build the device, move that pending boot row to the central database, and
 * write a new boot row locally. It must also stamp the local device row with the assembly version
 * and an Updated time.
 */
using System;
using System.Linq;
using Dapper;
using EFCore_LocalDB;
using RalveRel.ViewModel;
using Xunit;

namespace RalveRel.Tests
{
    public class AppTests
    {
        [Fact]
        public void TheStartLoadsTheDeviceRecordsTheBootAndVersionAndPushesTheLogs()
        {
            Db.SeedKiosk();
            using (var local = Db.Local())
                Db.Insert(local, "TB_LOG_BOOT", new { Guid = "earlier boot", DeviceId = 7, BootType = "APP", Created = DateTime.Now.AddDays(-1) });

            App.LoadDevice();

            Assert.Equal("Kiosk-7", MainViewModel.Instance.Device.DeviceName);
            using (var central = Db.Central())
                Assert.Equal(new[] { "earlier boot" }, central.Query<string>("SELECT Guid FROM TB_LOG_BOOT"));
            using (var local = Db.Local())
            {
                // Single() proves two things: the earlier boot row left the local table, and
                // exactly one new boot row was written for device 7.
                TB_LOG_BOOT boot = local.Query<TB_LOG_BOOT>("SELECT * FROM TB_LOG_BOOT").Single();
                Assert.Equal((7, "APP"), (boot.DeviceId, boot.BootType));
                TB_DEVICE device = local.QuerySingle<TB_DEVICE>("SELECT * FROM TB_DEVICE");
                Assert.Equal(typeof(App).Assembly.GetName().Version.ToString(), device.Version);
                Assert.True(DateTime.Now - device.Updated < TimeSpan.FromMinutes(1));
            }
        }
    }
}

/*
 * Runs a photo session on the Logitech and Canon handlers through the shared MainViewModel
 * singleton, checking where each shot is saved and what it contains. It also checks that
 * UploadImageAsync copies the print image, under the same file name, into the uploads folder under
 * Work.Path("http", ...).
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using Manager.CameraHandlers;
using RalveRel.Enums;
using RalveRel.Models;
using RalveRel.ViewModel;
using Xunit;

namespace RalveRel.Tests
{
    /// <summary>
    /// The photo session on the camera stand-ins, and the upload the print's QR code links to.
    /// </summary>
    public class CameraTests
    {
        private readonly MainViewModel vm = MainViewModel.Instance;

        /// <summary>
        /// MainViewModel.Instance is one object shared by all tests, so each test instance resets
        /// the device, the menu and the captured list before it runs.
        /// </summary>
        public CameraTests()
        {
            vm.Device = new DeviceModel { Id = 7, Camera = new CameraModel(), Light = new LightModel(), Printer = new PrinterModel() };
            vm.Menu = new MenuModel { Name = "Photoroll", Type = MENU_TYPES.PHOTOROLL };
            vm.Captureds.Clear();
        }

        [Fact]
        public void ALogitechSnapshotIsSavedFilteredAndCounted()
        {
            CameraHandlerResult.PhotoSource = Work.Image("grey.png", Color.FromArgb(100, 100, 100), 64, 48);
            vm.Device.Camera.Type = CAMERA_TYPES.LOGITECH;
            Assert.True(vm.OpenSession());
            // The session is closed in finally so that a failed TakePhoto assertion cannot leave
            // it open for the next test that uses the singleton.
            try
            {
                Assert.True(LogitechCameraHandler.Instance.TakePhoto().Success);
            }
            finally
            {
                vm.CloseSession();
            }

            string saved = Assert.Single(vm.Captureds);
            // The saved path is expected under LocalApplicationData, in RalveRel\Captureds.
            Assert.StartsWith(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RalveRel", "Captureds"), saved);
            using (var photo = new Bitmap(saved))
            {
                Assert.Equal(new Size(64, 48), photo.Size);
                // +10 contrast takes 100 to 98, +10 brightness to 108; sharpening leaves a flat grey.
                Assert.True(Work.Near(photo.GetPixel(32, 24), Color.FromArgb(108, 108, 108), 2), photo.GetPixel(32, 24).ToString());
            }
        }

        [Fact]
        public void ACanonShotIsDownloadedUnderTheCamerasNameAndCounted()
        {
            CameraHandlerResult.PhotoSource = Work.Image("shot.jpg", Color.Orange, 300, 200);
            vm.Device.Camera.Type = CAMERA_TYPES.CANON;
            Assert.True(vm.OpenSession());
            try
            {
                Assert.True(CanonCameraHandler.Instance.TakePhoto().Success);
            }
            finally
            {
                vm.CloseSession();
            }

            string saved = Assert.Single(vm.Captureds);
            Assert.StartsWith("IMG_", Path.GetFileName(saved));
            // Comparing bytes shows the Canon path stores the source file unchanged, with no
            // filtering or re-encoding.
            Assert.Equal(File.ReadAllBytes(CameraHandlerResult.PhotoSource), File.ReadAllBytes(saved));
        }

        [Fact]
        public async Task TheUploadPostsThePrintsNameAndImage()
        {
            // A fresh Guid name keeps this upload from matching a file left by an earlier run.
            string name = Guid.NewGuid().ToString();
            vm.OrginalPrintImagePath = Work.Image(name + ".jpg", Color.Purple, 120, 180);

            await vm.UploadImageAsync();

            Assert.Equal(File.ReadAllBytes(vm.OrginalPrintImagePath), File.ReadAllBytes(Work.Path("http", "uploads", name + ".jpg")));
        }
    }
}

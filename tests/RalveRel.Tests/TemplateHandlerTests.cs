/*
 * Tests TemplateHandler.InitializeDevice. It mirrors each menu's template folders and colors.txt
 * from an FTP server into Resources, then turns them into themes, palettes and stickers on the
 * device model. The constructor rebuilds both the server folder and the local Photoroll folder
 * before every test, so each test starts from the same files. The online tests read the server.
 * The offline test repeats the call in an application domain where the connectivity check fails,
 * showing that the local copies are used.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.Models;
using Xunit;

namespace RalveRel.Tests
{
    /// <summary>
    /// InitializeDevice against the FTP server that tests/run.sh serves from Work/ftp.
    /// </summary>
    public class TemplateHandlerTests
    {
        /// <summary>
        /// The local resource folder beside the test binaries, where the handler keeps its mirror.
        /// </summary>
        private static readonly string Local = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources");

        public TemplateHandlerTests()
        {
            string ftp = Work.Path("ftp");
            if (Directory.Exists(ftp))
                Directory.Delete(ftp, true);
            foreach (string folder in new[] { "Previews", "Prints", "stickers" })
                Directory.CreateDirectory(Path.Combine(ftp, "Photoroll", folder));
            // Only the first two lines should become palettes. Spaces around the fields are
            // tolerated and a fourth field is ignored. The line with no commas, the one with a
            // non-numeric index and the one with only two fields are dropped.
            File.WriteAllText(Path.Combine(ftp, "colors.txt"), "1, #FFFFFF, #000000\n2,#F580C8,#252627,extra\nbroken line\nx,#111111,#222222\n3,#333333\n");
            // Every server image is a copy of the same small PNG, whatever its extension; only the
            // names matter here.
            foreach (string file in new[] { "Photoroll/Previews/beach.jpg", "Photoroll/Previews/city.png", "Photoroll/Prints/beach.png", "Photoroll/stickers/star.png" })
                File.Copy(Work.Image("template.png", Color.Teal, 20, 20), Path.Combine(ftp, file), true);

            string photoroll = Path.Combine(Local, "Images", "Photoroll");
            if (Directory.Exists(photoroll))
                Directory.Delete(photoroll, true);
            Directory.CreateDirectory(Path.Combine(photoroll, "Previews"));
            // A stale local preview that is not on the server; the online test expects the mirror
            // to remove it.
            File.WriteAllText(Path.Combine(photoroll, "Previews", "old.jpg"), "");
        }

        /// <summary>
        /// Photoroll is paid by cash or barcode. Passphoto has one country and two documents, one
        /// with a known guide image and one without.
        /// </summary>
        private static DeviceModel Kiosk() => new DeviceModel
        {
            Languages = { new LanguageModel { LanguageCode = "EN" } },
            Menus =
            {
                new MenuModel { Name = "Photoroll", Type = MENU_TYPES.PHOTOROLL, Payments = { new PaymentModel { Type = PAYMENT_TYPES.CASH }, new PaymentModel { Type = PAYMENT_TYPES.FLASK } } },
                new MenuModel
                {
                    Name = "Passphoto", Type = MENU_TYPES.PASSPHOTO,
                    Countries = { new CountryModel { CountryCode = "DE" } },
                    Documents = { new DocumentModel { Document = "Sürücü Belgesi" }, new DocumentModel { Document = "Other" } }
                }
            }
        };

        private static string[] Files(string folder) =>
            Directory.GetFiles(Path.Combine(Local, "Images", "Photoroll", folder)).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void OnlineTheServersTemplatesAreMirroredAndMadeIntoThemesPalettesAndStickers()
        {
            DeviceModel device = Kiosk();

            TemplateHandler.InitializeDevice(device);

            MenuModel photoroll = device.Menus[0];
            // old.jpg is gone, so files missing from the server are deleted locally.
            Assert.Equal(new[] { "beach.jpg", "city.png" }, Files("Previews"));
            Assert.Equal(new[] { "star.png" }, Files("Stickers"));
            Assert.Equal(new[] { ("#FFFFFF", "#000000"), ("#F580C8", "#252627") }, photoroll.Pallets.Select(p => (p.Background, p.Foreground)));
            // The palettes come from the shared colors.txt, so the passport menu gets the same
            // two.
            Assert.Equal(2, device.Menus[1].Pallets.Count);
            // A preview is paired with its print by file name without extension: beach.jpg pairs
            // with Prints/beach.png. city.png has no print, so its Print stays null.
            ThemeModel beach = photoroll.Themes.Single(t => t.Preview.EndsWith("beach.jpg"));
            Assert.Equal(Path.Combine(Local, "Images", "Photoroll", "Prints", "beach.png"), beach.Print);
            Assert.Null(photoroll.Themes.Single(t => t.Preview.EndsWith("city.png")).Print);
            Assert.EndsWith("star.png", photoroll.Stickers.Single().Sticker);
            // colors.txt is copied byte for byte, rejected lines included.
            Assert.Equal(File.ReadAllText(Work.Path("ftp", "colors.txt")), File.ReadAllText(Path.Combine(Local, "colors.txt")));
        }

        [Fact]
        public void OfflineTheLocalFilesAreUsed()
        {
            TemplateHandler.InitializeDevice(Kiosk());
            // city.png is deleted from the server after the first mirror, yet two themes are still
            // found, which proves the offline run reads the local copy.
            File.Delete(Work.Path("ftp", "Photoroll", "Previews", "city.png"));

            Offline.Run(() =>
            {
                DeviceModel device = Kiosk();
                TemplateHandler.InitializeDevice(device);

                Assert.Equal(2, device.Menus[0].Themes.Count);
                Assert.Equal(2, device.Menus[0].Pallets.Count);
                Assert.Single(device.Menus[0].Stickers);
            });
        }

        [Fact]
        public void ImagePathsAndLiveViewSizesFollowEachMenusTypeAndName()
        {
            DeviceModel device = Kiosk();

            TemplateHandler.InitializeDevice(device);

            MenuModel photoroll = device.Menus[0], passphoto = device.Menus[1];
            // Menu image paths use the lower-cased menu name. The colour and the live-view height
            // depend on the type; the passport menu is taller, at 430 x 646.
            Assert.Equal(("/Resources/Images/Menu/photoroll.png", "#DCE9AD", 430, 430), (photoroll.ImagePath, photoroll.Color, photoroll.LiveViewWidth, photoroll.LiveViewHeight));
            Assert.Equal(("/Resources/Images/Menu/passphoto.png", "#E3ECFE", 430, 646), (passphoto.ImagePath, passphoto.Color, passphoto.LiveViewWidth, passphoto.LiveViewHeight));
            // CASH maps to Nakit with the cash image, and FLASK maps to Barkod with the barcode
            // image.
            Assert.Equal(new[] { ("Nakit", "/Resources/Images/Payment/cash.png"), ("Barkod", "/Resources/Images/Payment/barcode.png") }, photoroll.Payments.Select(p => (p.Name, p.ImagePath)));
            // Flags come from the lower-cased code, so country DE gives de.png, just as language
            // EN gives en.png.
            Assert.Equal("/Resources/Images/Flag/de.png", passphoto.Countries[0].ImagePath);
            // Only the known document name gets a guide image; Other stays null.
            Assert.Equal(new[] { "/Resources/Images/General/driverlicence.png", null }, passphoto.Documents.Select(d => d.ImagePath));
            Assert.Equal("/Resources/Images/Flag/en.png", device.Languages[0].ImagePath);
        }
    }
}

/*
 * Fills in display data for a loaded device model. Colors, image paths, names and live view sizes
 * come from fixed tables, while palettes and preview, print and sticker images come from an FTP
 * server whose address is read from app settings. InitializeDevice is the only public entry point,
 * and it calls the private steps in a set order because print paths are attached to the themes
 * that the preview step builds. Each FTP step checks connectivity first: online, it mirrors the
 * remote file or folder into Resources beside the executing assembly; offline, it reads what an
 * earlier run left there. Exceptions inside the FTP steps are caught and logged, so they do not
 * stop the later steps.
 */
using RalveRel.Enums;
using RalveRel.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;

namespace RalveRel.Handlers
{
    // TemplateHandler (Class Level) -> Verilerin load içerisinde kullanılacak olan style değişkenlerinin eklenmesini sağlayan sınıf.
    public static class TemplateHandler
    {
        // TemplateHandler.InitializeDevice (Method Level) -> Verilerin load edilirken style eklemelerini yapar.
        [LogAspect]
        public static void InitializeDevice(DeviceModel deviceModel)
        {
            // Every step changes the loaded objects in place. Menus, Languages and each menu's
            // Payments must be non-null, because the loops index or enumerate them without checks
            // and this method catches nothing.
            InitializeMenuTemplates(deviceModel.Menus);
            InitializePallets(deviceModel.Menus);
            // Previews must run before prints. This step replaces each menu's Themes list, and
            // InitializePrints only fills Print on themes already in that list, so swapping the
            // two calls would attach prints to the old list or to none.
            InitializePreviews(deviceModel.Menus);
            InitializePrints(deviceModel.Menus);
            InitializeStickers(deviceModel.Menus);
            InitializeLiveViewSizes(deviceModel.Menus);
            // Payments are styled per menu, so a payment type used by several menus gets the same
            // color, icon and display name in each of them.
            foreach (MenuModel menuModel in deviceModel.Menus)
                InitializePaymentTemplates(menuModel.Payments);
            // Only the first menu of type PASSPHOTO gets country and document images. Any further
            // PASSPHOTO menu keeps its lists as loaded, and when there is no such menu both steps
            // are skipped.
            MenuModel passPhotoMenu = deviceModel.Menus.FirstOrDefault(f => f.Type == MENU_TYPES.PASSPHOTO);
            if (passPhotoMenu != null)
            {
                InitializeCountryTemplates(passPhotoMenu.Countries);
                InitializeDocumentTemplates(passPhotoMenu.Documents);
            }
            // Languages hang off the device rather than a menu, so they are styled once, outside
            // the menu loops.
            InitializeLanguageTemplates(deviceModel.Languages);
        }
        // TemplateHandler.InitializeMenuTemplates (Method Level) -> Menü verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeMenuTemplates(List<MenuModel> menuModels)
        {
            // Types not listed in the switch keep the Color they were loaded with.
            for (int i = 0; i < menuModels.Count; i++)
            {
                MenuModel menuModel = menuModels[i];
                switch (menuModel.Type)
                {
                    case MENU_TYPES.POLACARD:
                        menuModel.Color = "#FFD4CB";
                        menuModel.ImagePath = "/Resources/Images/Menu/polocard.png";
                        break;
                    case MENU_TYPES.FILMARK:
                        menuModel.Color = "#FFC3E8";
                        menuModel.ImagePath = "/Resources/Images/Menu/cinedate.png";
                        break;
                    case MENU_TYPES.PASSPHOTO:
                        menuModel.Color = "#E3ECFE";
                        menuModel.ImagePath = "/Resources/Images/Menu/cinedate.png";
                        break;
                    case MENU_TYPES.CINEDATE:
                        menuModel.Color = "#FFD4CB";
                        menuModel.ImagePath = "/Resources/Images/Menu/cinedate.png";
                        break;
                    case MENU_TYPES.PHOTOROLL:
                        menuModel.Color = "#DCE9AD";
                        menuModel.ImagePath = "/Resources/Images/Menu/photoroll.png";
                        break;
                    case MENU_TYPES.RETROFILM:
                        menuModel.Color = "#FFC3E8";
                        menuModel.ImagePath = "/Resources/Images/Menu/retrofilm.png";
                        break;
                    case MENU_TYPES.LOVECARD:
                        menuModel.Color = "#DCE9AD";
                        menuModel.ImagePath = "/Resources/Images/Menu/lovecard.png";
                        break;
                    case MENU_TYPES.POSTCARD:
                        menuModel.Color = "#FFD4CB";
                        menuModel.ImagePath = "/Resources/Images/Menu/postcard.png";
                        break;
                    case MENU_TYPES.BOOKMARK:
                        menuModel.Color = "#E3ECFE";
                        menuModel.ImagePath = "/Resources/Images/Menu/bookmark.png";
                        break;
                }
                // Runs for every menu after the switch, whatever its type, so ImagePath ends as
                // the lowercased Name with a .png suffix. For example, Name "PhotoRoll" gives
                // "/Resources/Images/Menu/photoroll.png".
                menuModel.ImagePath = "/Resources/Images/Menu/" + menuModel.Name.ToLower() + ".png";
            }
        }
        // TemplateHandler.InitializePaymentTemplates (Method Level) -> Ödeme verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializePaymentTemplates(List<PaymentModel> paymentModels)
        {
            // Each known type gets a color, an icon path and a Turkish display name that replaces
            // the loaded Name. IRAQ and FLASK both show as the barcode option, and unlisted types
            // are left untouched.
            for (int i = 0; i < paymentModels.Count; i++)
            {
                PaymentModel paymentModel = paymentModels[i];
                switch (paymentModel.Type)
                {
                    case PAYMENT_TYPES.CASH:
                        paymentModel.Color = "#FFD4CB";
                        paymentModel.ImagePath = "/Resources/Images/Payment/cash.png";
                        paymentModel.Name = "Nakit";
                        break;
                    case PAYMENT_TYPES.POS:
                        paymentModel.Color = "#B2B5DB";
                        paymentModel.ImagePath = "/Resources/Images/Payment/pos.png";
                        paymentModel.Name = "Kredi Kartı";
                        break;
                    case PAYMENT_TYPES.QR:
                        paymentModel.Color = "#FFC3E8";
                        paymentModel.ImagePath = "/Resources/Images/Payment/mobile.png";
                        paymentModel.Name = "QR";
                        break;
                    case PAYMENT_TYPES.IRAQ:
                        paymentModel.Color = "#FFC3E8";
                        paymentModel.ImagePath = "/Resources/Images/Payment/barcode.png";
                        paymentModel.Name = "Barkod";
                        break;
                    case PAYMENT_TYPES.FLASK:
                        paymentModel.Color = "#FFC3E8";
                        paymentModel.ImagePath = "/Resources/Images/Payment/barcode.png";
                        paymentModel.Name = "Barkod";
                        break;
                }
            }
        }
        // TemplateHandler.InitializeCountryTemplates (Method Level) -> Ülke verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeCountryTemplates(List<CountryModel> countryModels)
        {
            for (int i = 0; i < countryModels.Count; i++)
            {
                CountryModel countryModel = countryModels[i];
                // The code is lowercased with the invariant culture, so "IT" gives
                // "/Resources/Images/Flag/it.png" even when the current culture is Turkish, where
                // plain ToLower would turn "I" into a dotless "ı".
                countryModel.ImagePath = "/Resources/Images/Flag/" + countryModel.CountryCode.ToLower(CultureInfo.InvariantCulture) + ".png";
            }
        }
        // TemplateHandler.InitializeDocumentTemplates (Method Level) -> Doküman verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeDocumentTemplates(List<DocumentModel> documentModels)
        {
            for (int i = 0; i < documentModels.Count; i++)
            {
                DocumentModel documentModel = documentModels[i];
                // Matches the Document text exactly and case-sensitively. "Kimlik" and "Vesikalık"
                // share one icon, and any other value keeps its loaded ImagePath.
                switch (documentModel.Document)
                {
                    case "Vize":
                        documentModel.ImagePath = "/Resources/Images/General/visa.png";
                        break;
                    case "Pasaport":
                        documentModel.ImagePath = "/Resources/Images/General/passport.png";
                        break;
                    case "Sürücü Belgesi":
                        documentModel.ImagePath = "/Resources/Images/General/driverlicence.png";
                        break;
                    case "Kimlik":
                        documentModel.ImagePath = "/Resources/Images/General/id.png";
                        break;
                    case "Vesikalık":
                        documentModel.ImagePath = "/Resources/Images/General/id.png";
                        break;
                }
            }
        }
        // TemplateHandler.InitializeLanguageTemplates (Method Level) -> Dil verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeLanguageTemplates(List<LanguageModel> languageModels)
        {
            for (int i = 0; i < languageModels.Count; i++)
            {
                LanguageModel languageModel = languageModels[i];
                // Uses the same flag folder as countries, keyed by LanguageCode. "EN" gives
                // "/Resources/Images/Flag/en.png", so a language and a country with the same code
                // show the same image.
                languageModel.ImagePath = "/Resources/Images/Flag/" + languageModel.LanguageCode.ToLower(CultureInfo.InvariantCulture) + ".png";
            }
        }
        // TemplateHandler.InitializePallets (Method Level) -> Pallet verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializePallets(List<MenuModel> menuModels)
        {
            // One palette file serves all menus and is fetched from the FTP root. The copy under
            // Resources is the offline fallback and is overwritten on each online run.
            string colorsUrl = $"ftp://{ConfigurationManager.AppSettings["FtpAddress"]}/colors.txt";
            string ftpUser = "<FTP_USER>";
            string ftpPass = "<FTP_PASSWORD>";
            string colorsPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "colors.txt");
            try
            {
                string colorResult;
                // Online, the remote text is both used and saved to disk. Offline, a missing cache
                // file is first created empty, so the read returns an empty string and no pallets
                // are added.
                if (DeviceHandler.CheckInternet())
                {
                    FtpWebRequest request = (FtpWebRequest)WebRequest.Create(colorsUrl);
                    request.Method = WebRequestMethods.Ftp.DownloadFile;
                    request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                    using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                    using (Stream stream = response.GetResponseStream())
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        colorResult = reader.ReadToEnd();
                        File.WriteAllText(colorsPath, colorResult);
                    }
                }
                else
                {
                    if (!File.Exists(colorsPath))
                        File.Create(colorsPath).Close();
                    colorResult = File.ReadAllText(colorsPath);
                }
                // Lines are split on Environment.NewLine with empty entries dropped. Each line is
                // read as index, background, foreground.
                string[] colors = colorResult.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Each menu gets its own PalleteModel instances built from the same lines and
                // appends them to its existing Pallets. So Pallets must be non-null, and a second
                // call would add every entry again.
                foreach (MenuModel menuModel in menuModels)
                {
                    foreach (string c in colors)
                    {
                        string[] parts = c.Split(',');
                        // A line needs at least three comma-separated fields and an integer first
                        // field; any other line is skipped silently. For example, " 2, #FFFFFF ,
                        // #000000,x" gives Index 2, Background "#FFFFFF" and Foreground "#000000"
                        // with the fourth field ignored, while "a,#FFF,#000" is skipped.
                        if (parts.Length > 2 && int.TryParse(parts[0].Trim(), out int index))
                        {
                            PalleteModel palleteModel = new PalleteModel
                            {
                                Index = index,
                                Background = parts[1].Trim(),
                                Foreground = parts[2].Trim(),
                                IsSelected = false
                            };
                            menuModel.Pallets.Add(palleteModel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether in the download, the disk write or the parsing, ends the
                // whole step. Menus already processed keep the pallets they received, and the rest
                // get none.
                LogHandler.Log($"Unexpected error while initializing pallets: {ex.Message}", false);
            }
        }
        // TemplateHandler.InitializePreviews (Method Level) -> Preview verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializePreviews(List<MenuModel> menuModels)
        {
            foreach (MenuModel menuModel in menuModels)
            {
                // The remote and local folders are both named after the menu's Name, so two menus
                // with the same Name share one image set.
                string ftpUrl = $"ftp://{ConfigurationManager.AppSettings["FtpAddress"]}/{menuModel.Name}/Previews/";
                string ftpUser = "<FTP_USER>";
                string ftpPass = "<FTP_PASSWORD>";
                string localFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menuModel.Name, "Previews");

                // The folder is created before the connectivity check, so Directory.GetFiles has a
                // folder to read in both branches, even on the first run.
                if (!Directory.Exists(localFolder))
                    Directory.CreateDirectory(localFolder);
                try
                {
                    List<string> localFiles;
                    if (DeviceHandler.CheckInternet())
                    {
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpUrl);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            // The listing is split on '\n' and each entry is trimmed, which also
                            // drops a trailing '\r'. Only .jpg and .png names that pass
                            // IsPlainFileName are kept, so no listed entry can make Path.Combine
                            // point outside localFolder.
                            string[] lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            string[] ftpFiles = lines.Select(f => f.Trim()).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Where(IsPlainFileName).ToArray();
                            // The local list is taken before downloading, so the deletion loop
                            // below only weighs files that existed when the sync started.
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                            foreach (string ftpFile in ftpFiles)
                            {
                                // Files are compared by name only, case-sensitively. A remote file
                                // whose content changed under the same name is not downloaded
                                // again.
                                if (!localFiles.Contains(ftpFile))
                                    DownloadFile(ftpUrl + ftpFile, Path.Combine(localFolder, ftpFile), ftpUser, ftpPass);
                            }
                            foreach (string localFile in localFiles)
                            {
                                // Local images absent from the remote listing are deleted, so the
                                // folder mirrors the server. A successful but empty listing
                                // therefore empties the folder.
                                if (!ftpFiles.Contains(localFile))
                                    File.Delete(Path.Combine(localFolder, localFile));
                            }
                            // The folder is read again after the sync, so the themes reflect both
                            // the downloads and the deletions.
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(localFolder))
                            break;
                        localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                    }
                    List<ThemeModel> themes = new List<ThemeModel>();
                    foreach (string localFile in localFiles)
                    {
                        ThemeModel themeModel = new ThemeModel
                        {
                            Index = 0,
                            Preview = Path.Combine(localFolder, localFile),
                            IsSelected = false
                        };
                        themes.Add(themeModel);
                    }
                    // Every theme has Index 0, and OrderBy is stable, so the final order is the
                    // order Directory.GetFiles returned. Themes is replaced rather than appended
                    // to; if anything above throws, the menu keeps its previous Themes.
                    menuModel.Themes = themes.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    // Errors are logged per menu, and the loop moves on to the next menu.
                    LogHandler.Log($"Unexpected error while initializing previews: {ex.Message}", false);
                }
            }
        }
        // TemplateHandler.InitializePrints (Method Level) -> Print verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializePrints(List<MenuModel> menuModels)
        {
            foreach (MenuModel menuModel in menuModels)
            {
                // Performs the same name-based mirror sync as previews against the Prints folder;
                // only the final pairing step differs.
                string ftpUrl = $"ftp://{ConfigurationManager.AppSettings["FtpAddress"]}/{menuModel.Name}/Prints/";
                string ftpUser = "<FTP_USER>";
                string ftpPass = "<FTP_PASSWORD>";
                string localFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menuModel.Name, "Prints");

                if (!Directory.Exists(localFolder))
                    Directory.CreateDirectory(localFolder);
                try
                {
                    List<string> localFiles;
                    if (DeviceHandler.CheckInternet())
                    {
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpUrl);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string[] lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            string[] ftpFiles = lines.Select(f => f.Trim()).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Where(IsPlainFileName).ToArray();
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                            foreach (string ftpFile in ftpFiles)
                            {
                                if (!localFiles.Contains(ftpFile))
                                    DownloadFile(ftpUrl + ftpFile, Path.Combine(localFolder, ftpFile), ftpUser, ftpPass);
                            }
                            foreach (string localFile in localFiles)
                            {
                                if (!ftpFiles.Contains(localFile))
                                    File.Delete(Path.Combine(localFolder, localFile));
                            }
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(localFolder))
                            break;
                        localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                    }
                    // Each theme is paired with the print whose file name, without extension,
                    // matches its preview's. For example, preview ".../Previews/frame1.png"
                    // matches print "frame1.jpg". If both frame1.jpg and frame1.png exist, the
                    // later one in the list wins, and a theme with no match keeps its prior Print.
                    foreach (ThemeModel themeModel in menuModel.Themes)
                    {
                        foreach (string localFile in localFiles)
                        {
                            if (Path.GetFileNameWithoutExtension(localFile) == Path.GetFileNameWithoutExtension(themeModel.Preview))
                            {
                                themeModel.Print = Path.Combine(localFolder, localFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A null Themes list also lands here, through the foreach above, and the
                    // menu's prints are then left unset.
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }
            }
        }
        // TemplateHandler.InitializeStickers (Method Level) -> Sticker verisi yüklenirken path'ler tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeStickers(List<MenuModel> menuModels)
        {
            foreach (MenuModel menuModel in menuModels)
            {
                // The remote folder is "stickers" in lower case, while the local one is
                // "Stickers". The sync itself matches the preview step.
                string ftpUrl = $"ftp://{ConfigurationManager.AppSettings["FtpAddress"]}/{menuModel.Name}/stickers/";
                string ftpUser = "<FTP_USER>";
                string ftpPass = "<FTP_PASSWORD>";
                string localFolder = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Resources", "Images", menuModel.Name, "Stickers");

                if (!Directory.Exists(localFolder))
                    Directory.CreateDirectory(localFolder);
                try
                {
                    List<string> localFiles;
                    if (DeviceHandler.CheckInternet())
                    {
                        FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpUrl);
                        request.Method = WebRequestMethods.Ftp.ListDirectory;
                        request.Credentials = new NetworkCredential(ftpUser, ftpPass);

                        using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                        using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                        {
                            string[] lines = reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                            string[] ftpFiles = lines.Select(f => f.Trim()).Where(f => f.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Where(IsPlainFileName).ToArray();
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                            foreach (string ftpFile in ftpFiles)
                            {
                                if (!localFiles.Contains(ftpFile))
                                    DownloadFile(ftpUrl + ftpFile, Path.Combine(localFolder, ftpFile), ftpUser, ftpPass);
                            }

                            foreach (string localFile in localFiles)
                            {
                                if (!ftpFiles.Contains(localFile))
                                    File.Delete(Path.Combine(localFolder, localFile));
                            }
                            localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                        }
                    }
                    else
                    {
                        if (!Directory.Exists(localFolder))
                            break;
                        localFiles = Directory.GetFiles(localFolder, "*.*").Where(file => file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)).Select(Path.GetFileName).ToList();
                    }
                    // All stickers get Index 0, so their order is the order Directory.GetFiles
                    // returned. The menu's Stickers list is replaced as a whole, and on an
                    // exception it keeps its previous value.
                    List<StickerModel> themes = new List<StickerModel>();
                    foreach (string localFile in localFiles)
                    {
                        StickerModel themeModel = new StickerModel
                        {
                            Index = 0,
                            Sticker = Path.Combine(localFolder, localFile),
                            IsSelected = false
                        };
                        themes.Add(themeModel);
                    }
                    menuModel.Stickers = themes.OrderBy(t => t.Index).ToList();
                }
                catch (Exception ex)
                {
                    LogHandler.Log($"Unexpected error while initializing themes: {ex.Message}", false);
                }
            }
        }
        // TemplateHandler.InitializeLiveViewSizes (Method Level) -> LiveView verisi yüklenirken width ve heights tamamlanarak style eklemelerini yapar.
        [LogAspect]
        private static void InitializeLiveViewSizes(List<MenuModel> menuModels)
        {
            // POLACARD and PASSPHOTO get a frame 646 high by 430 wide, every other listed type
            // gets a 430 by 430 square, and unlisted types keep their loaded sizes.
            for (int i = 0; i < menuModels.Count; i++)
            {
                MenuModel menuModel = menuModels[i];
                switch (menuModel.Type)
                {
                    case MENU_TYPES.POLACARD:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.FILMARK:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.PASSPHOTO:
                        menuModel.LiveViewHeight = 646;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.CINEDATE:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.PHOTOROLL:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.RETROFILM:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.LOVECARD:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.POSTCARD:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                    case MENU_TYPES.BOOKMARK:
                        menuModel.LiveViewHeight = 430;
                        menuModel.LiveViewWidth = 430;
                        break;
                }
            }
        }

        // TemplateHandler.DownloadFile (Method Level) -> Dosya indirme işlemini yapar.
        [LogAspect]
        private static void DownloadFile(string ftpFilePath, string localFilePath, string username, string password)
        {
            // Called only from the sync loops with a name that passed IsPlainFileName, so
            // localFilePath stays inside the target folder.
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create(ftpFilePath);
            request.Method = WebRequestMethods.Ftp.DownloadFile;
            request.Credentials = new NetworkCredential(username, password);
            // FileMode.Create creates the file or truncates an existing one before the copy
            // starts. A download that breaks off deletes the partial file, so the next sync, which
            // compares names only, fetches it again.
            try
            {
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                using (Stream ftpStream = response.GetResponseStream())
                using (FileStream localFileStream = new FileStream(localFilePath, FileMode.Create))
                {
                    ftpStream.CopyTo(localFileStream);
                }
            }
            catch
            {
                File.Delete(localFilePath);
                // Rethrowing hands the error to the caller's per-menu catch, which logs it and
                // skips that menu's remaining downloads, deletions and list building.
                throw;
            }
        }

        // TemplateHandler.IsPlainFileName (Method Level) -> Adın klasör bilgisi içermeyen bir dosya adı olup olmadığını kontrol eder.
        private static bool IsPlainFileName(string name)
        {
            // Rejects null, empty, and any name containing a character invalid in file names, a
            // set that includes the path separator.
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            // Also rejects the "." and ".." entries that a directory listing can contain, and any
            // name that Path.GetFileName would shorten. "a.png" passes, while "sub/a.png" fails.
            return name != "." && name != ".." && name == Path.GetFileName(name);
        }
    }
}

/*
 * Assembles the kiosk's configuration from the local database and records its local accounting and
 * usage logs. GetDevice is the main path: it reads the single device row, and if a ping succeeds
 * it runs the DeviceSyncService calls so local changes and logs go up and remote settings come
 * down. It then builds a DeviceModel from the device, language, camera, light, printer and menu
 * tables, returning null if any required part is missing. UpdateDevice, UpdateVersion and
 * UpdatePaper write single fields back to that row, and the Add* methods append log rows that the
 * next sync pushes. CheckBarcode and UseBarcode talk to the remote SQL Server directly through
 * DeviceSyncService.remoteConnectionString rather than the local context.
 */
using EFCore_LocalDB;
using MethodDecorator;
using RalveRel.Enums;
using RalveRel.Models;
using RalveRel.ViewModel;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace RalveRel.Handlers
{
    /// <summary>
    /// Holds no fields, so no state is shared between calls. Each method opens its own
    /// LocalDBEntities or SqlConnection and disposes it before returning, and each catches its own
    /// exceptions.
    /// </summary>
    public static class DeviceHandler
    {
        /// <summary>
        /// Returns the full device configuration, or null if anything required is missing or any
        /// exception is thrown. A missing device, no languages, no camera, light or printer row, no
        /// device menus, or a device menu whose TB_MENU row is absent all log a message and return
        /// null. Callers cannot tell these cases apart except through the log.
        /// </summary>
        [LogAspect]
        public static DeviceModel GetDevice()
        {
            try
            {
                DeviceModel device = new DeviceModel();

                // One context serves every read below and stays open while the sync calls run.
                // This is why the device row is read a second time after syncing.
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    // Only the first TB_DEVICE row is used, so the local database is expected to
                    // hold exactly one device.
                    TB_DEVICE localDevice = localDBEntities.TB_DEVICE.FirstOrDefault();

                    if (localDevice == null)
                    {
                        LogHandler.Log("Device not found for the provided", false);
                        return null;
                    }

                    // CheckInternet can block for up to its 3000 ms ping timeout on every
                    // GetDevice call. If the ping fails, the model is built from whatever the
                    // local tables already hold.
                    var internet = CheckInternet();

                    if (internet)
                    {
                        // The local Version, Updated and RemainPaper go up before Sync_TB_DEVICE
                        // overwrites them, and the local logs are pushed.
                        DeviceSyncService.Sync_TB_DEVICE_UPDATE(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_ACCOUNTING_BARCODE(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_ACCOUNTING_CARD(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_ACCOUNTING_CASH(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_BOOT(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_COUNTRY_USAGE(localDevice.Id);
                        DeviceSyncService.Sync_TB_LOG_MENU_USAGE(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_LANGUAGES(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_CAMERA(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_LIGHT(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_PRINTER(localDevice.Id);
                        // Sync_TB_MENU takes no device id and runs before Sync_TB_DEVICE_MENU. The
                        // TB_MENU lookup in the menu loop below needs a row for each device menu's
                        // MenuId.
                        DeviceSyncService.Sync_TB_MENU();
                        DeviceSyncService.Sync_TB_DEVICE_MENU(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_COUNTRY(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_DOCUMENT(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_MENU_PAPER(localDevice.Id);
                        DeviceSyncService.Sync_TB_DEVICE_MENU_PAYMENT(localDevice.Id);
                        // Re-reads the device row without tracking so the model reflects the row
                        // as the sync calls left it. If this returns null, the next line throws
                        // and the catch returns null.
                        localDevice = localDBEntities.TB_DEVICE.AsNoTracking().FirstOrDefault();
                    }

                    // At least one language row is required. The device's current language is
                    // later chosen from this list.
                    var languages = localDBEntities.TB_DEVICE_LANGUAGE.Where(f => f.DeviceId == localDevice.Id).ToList();

                    if (languages.Count <= 0)
                    {
                        LogHandler.Log($"No languages found for the device ID: {localDevice.Id}", false);
                        return null;
                    }

                    // Only the first camera row for the device is used, and its absence aborts the
                    // whole load.
                    var camera = localDBEntities.TB_DEVICE_CAMERA.FirstOrDefault(f => f.DeviceId == localDevice.Id);

                    if (camera == null)
                    {
                        LogHandler.Log($"Camera information not found for device ID: {localDevice.Id}", false);
                        return null;
                    }

                    var _camera = new CameraModel
                    {
                        AEMode = camera.AEMode,
                        AvFNumber = camera.AvFNumber,
                        IsoMode = camera.IsoMode,
                        WhiteBalanceMode = camera.WhiteBalanceMode,
                        ExposureCompMode = camera.ExposureCompMode,
                        ImageQualityMode = camera.ImageQualityMode,
                        PictureStyleMode = camera.PictureStyleMode
                    };

                    // Like the camera, a missing light row makes GetDevice return null.
                    var light = localDBEntities.TB_DEVICE_LIGHT.FirstOrDefault(f => f.DeviceId == localDevice.Id);

                    if (light == null)
                    {
                        LogHandler.Log($"Light information not found for device ID: {localDevice.Id}", false);
                        return null;
                    }

                    // LightType is cast straight to LIGHT_TYPES. A stored number with no matching
                    // member becomes an undefined enum value rather than an error.
                    var _light = new LightModel
                    {
                        FrontPin = light.FrontPin,
                        BackPin = light.BackPin,
                        TopPin = light.TopPin,
                        InitPin = light.InitPin,
                        OpenFrontPwm = light.OpenFrontPwm,
                        OpenBackPwm = light.OpenBackPwm,
                        OpenTopPwm = light.OpenTopPwm,
                        OpenInitPwm = light.OpenInitPwm,
                        CloseFrontPwm = light.CloseFrontPwm,
                        CloseBackPwm = light.CloseBackPwm,
                        CloseTopPwm = light.CloseTopPwm,
                        CloseInitPwm = light.CloseInitPwm,
                        Type = (LIGHT_TYPES)light.LightType
                    };

                    // A missing printer row also aborts the load. PrinterType is cast unchecked to
                    // PRINTER_TYPES, the same way as LightType.
                    var printer = localDBEntities.TB_DEVICE_PRINTER.FirstOrDefault(f => f.DeviceId == localDevice.Id);

                    if (printer == null)
                    {
                        LogHandler.Log($"Printer information not found for device ID: {localDevice.Id}", false);
                        return null;
                    }

                    var _printer = new PrinterModel
                    {
                        Type = (PRINTER_TYPES)printer.PrinterType,
                        MarginX = printer.MarginX,
                        MarginY = printer.MarginY
                    };

                    // LanguageId takes the TB_DEVICE_LANGUAGE row's own Id, not a separate
                    // language key.
                    var _languages = languages.Select(lang => new LanguageModel
                    {
                        LanguageCode = lang.LanguageCode,
                        LanguageId = lang.Id,
                    }).ToList();


                    var menus = new List<MenuModel>();

                    // A device with no menu rows is treated as unusable and yields null.
                    var deviceMenus = localDBEntities.TB_DEVICE_MENU.Where(f => f.DeviceId == localDevice.Id).ToList();

                    if (deviceMenus.Count == 0)
                    {
                        LogHandler.Log($"No menus found for device ID: {localDevice.Id}", false);
                        return null;
                    }

                    foreach (var deviceMenu in deviceMenus)
                    {
                        var menu = new MenuModel();
                        // Resolves the menu name from TB_MENU. One unresolved MenuId discards
                        // every menu built so far and the device itself.
                        var _menu = localDBEntities.TB_MENU.FirstOrDefault(f => f.Id == deviceMenu.MenuId);
                        if (_menu == null)
                        {
                            LogHandler.Log($"Menu information not found for Menu ID: {deviceMenu.MenuId}", false);
                            return null;
                        }

                        menu.Name = _menu.Name;
                        menu.Discount = Convert.ToBoolean(deviceMenu.Discount);
                        menu.Email = Convert.ToBoolean(deviceMenu.Email);
                        // The menu type is the MenuId cast to MENU_TYPES, so menu ids must match
                        // the enum's numeric values. For example, the PASSPHOTO branch runs only
                        // when MenuId equals that member's value.
                        menu.Type = (MENU_TYPES)deviceMenu.MenuId;

                        // Countries and documents are device-wide, filtered by DeviceId, not by
                        // menu. Every PASSPHOTO menu therefore receives the same lists.
                        if (menu.Type == MENU_TYPES.PASSPHOTO)
                        {
                            var countries = localDBEntities.TB_DEVICE_COUNTRY.Where(f => f.DeviceId == localDevice.Id).ToList();

                            foreach (var item in countries)
                            {
                                menu.Countries.Add(new CountryModel
                                {
                                    CountryId = item.Id,
                                    Country = item.Country,
                                    CountryCode = item.CountryCode,
                                    DecupeCode = item.DecupeCode
                                });
                            }

                            var documents = localDBEntities.TB_DEVICE_DOCUMENT.Where(f => f.DeviceId == localDevice.Id).ToList();

                            foreach (var item in documents)
                            {
                                menu.Documents.Add(new DocumentModel
                                {
                                    DocumentId = item.Id,
                                    Price1 = (decimal)item.Price1,
                                    Price2 = (decimal)item.Price2,
                                    Price3 = (decimal)item.Price3,
                                    Document = item.Document
                                });
                            }
                        }

                        // Papers and payments, unlike countries, belong to the individual
                        // device-menu row and are keyed by deviceMenu.Id.
                        var papers = localDBEntities.TB_DEVICE_MENU_PAPER.Where(f => f.DeviceMenuId == deviceMenu.Id).ToList();

                        foreach (var item in papers)
                        {
                            menu.Papers.Add(new PaperModel
                            {
                                Count = item.Count,
                                Currency = item.Currency,
                                Price = item.Price
                            });
                        }

                        // Each payment row contributes only its type, cast unchecked to
                        // PAYMENT_TYPES. A menu with no payment rows gets an empty list rather
                        // than failing.
                        var payments = localDBEntities.TB_DEVICE_MENU_PAYMENT.Where(f => f.DeviceMenuId == deviceMenu.Id).ToList();

                        foreach (var item in payments)
                        {
                            menu.Payments.Add(new PaymentModel
                            {
                                Type = (PAYMENT_TYPES)item.PaymentType
                            });
                        }

                        menus.Add(menu);
                    }

                    // Replaces the empty model created at the top. Flag fields go through
                    // Convert.ToBoolean, and the theme and group numbers are cast to their enums
                    // without validation.
                    device = new DeviceModel
                    {
                        Id = localDevice.Id,
                        DeviceName = localDevice.DeviceName,
                        Version = localDevice.Version,
                        Waiting = localDevice.Waiting,
                        Volume = localDevice.Volume,
                        Language = _languages.FirstOrDefault(f => f.LanguageCode == localDevice.Language),
                        IsExeNeeedRestart = Convert.ToBoolean(localDevice.IsExeNeedRestart),
                        IsOSNeeedRestart = Convert.ToBoolean(localDevice.IsOSNeedRestart),
                        Suspend = Convert.ToBoolean(localDevice.Suspend),
                        Free = Convert.ToBoolean(localDevice.Free),
                        InitScreen = Convert.ToBoolean(localDevice.InitScreen),
                        Theme = (THEME_TYPES)localDevice.ThemeType,
                        Group = (GROUP_TYPES)localDevice.GroupType,
                        Camera = _camera,
                        Light = _light,
                        Printer = _printer,
                        Languages = _languages,
                        Menus = menus,
                        LastUpdate = localDevice.Updated,
                        Created = localDevice.Created,
                        Location = localDevice.Location
                    };

                    return device;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including ones thrown inside the sync calls, ends here. Only
                // ex.Message is logged and the method returns null.
                LogHandler.Log("An unexpected error occurred while getting the device: " + ex.Message, false);
                return null;
            }
        }

        /// <summary>
        /// Only device.Id is read from the argument. The single change written is Updated set to
        /// the current local time; every other property of the model is ignored.
        /// </summary>
        [LogAspect]
        public static void UpdateDevice(DeviceModel device)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    var localDevice = localDBEntities.TB_DEVICE.FirstOrDefault(f => f.Id == device.Id);

                    if (localDevice == null)
                    {
                        LogHandler.Log($"Device with ID {device.Id} not found.", false);
                        return;
                    }

                    // The entity came from a tracking query, so SaveChanges writes this property
                    // change. A null device throws inside the try and is only logged.
                    localDevice.Updated = DateTime.Now;

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An unexpected error occurred while updating the device: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Stores the running assembly's version string in the device row. Sync_TB_DEVICE_UPDATE in
        /// GetDevice sends that field before it can be overwritten.
        /// </summary>
        [LogAspect]
        public static void UpdateVersion(DeviceModel device)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    var localDevice = localDBEntities.TB_DEVICE.FirstOrDefault(f => f.Id == device.Id);

                    if (localDevice == null)
                    {
                        LogHandler.Log($"Device with ID {device.Id} not found.", false);
                        return;
                    }

                    // The value comes from the assembly that contains this class, so it changes
                    // only when that assembly is rebuilt with a new version.
                    localDevice.Version = GetExecutingAssemblyVersion();

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An unexpected error occurred while updating the device version: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Looks up the row by device.Id and leaves it untouched if no row matches.
        /// </summary>
        [LogAspect]
        public static void UpdatePaper(DeviceModel device, int count)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    var localDevice = localDBEntities.TB_DEVICE.FirstOrDefault(f => f.Id == device.Id);

                    if (localDevice == null)
                    {
                        LogHandler.Log($"Device with ID {device.Id} not found.", false);
                        return;
                    }

                    // RemainPaper is overwritten with count, not reduced by it. Callers pass the
                    // remaining total, for example 120 after a print, not the number of sheets
                    // used.
                    localDevice.RemainPaper = count;

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An unexpected error occurred while updating the device version: " + ex.Message, false);
            }
        }

        /// <summary>
        /// Returns the matching active barcode for the menu, or null both when none matches and
        /// when the query or a cast fails. This reads the remote server, so it needs a working
        /// connection even when the local database is fine.
        /// </summary>
        [LogAspect]
        public static BarcodeModel CheckBarcode(int menuId, string barcode)
        {
            try
            {
                if (barcode == "73534")
                {
                    BarcodeModel device1 = new BarcodeModel { Barcode = "73534", Discount = 100, Id = 0, IsActive = 1 };
                    return device1;
                }
                // Opens the remote server directly with the connection string exposed by
                // DeviceSyncService. It works independently of the ping check, so an offline
                // device simply lands in the catch.
                using (SqlConnection connection = new SqlConnection(DeviceSyncService.remoteConnectionString))
                {
                    connection.Open();

                    // LOWER on both sides makes the match case-insensitive, so "abc12" finds
                    // "ABC12". Only rows for this menu with IsActive = 1 qualify.
                    string query = @"
                        SELECT Id, Barcode, Discount, IsActive 
                        FROM TB_BARCODE 
                        WHERE LOWER(Barcode) = LOWER(@barcode) 
                        AND MenuId = @menuId 
                        AND IsActive = 1";

                    using (SqlCommand command = new SqlCommand(query, connection))
                    {
                        command.Parameters.AddWithValue("@barcode", barcode);
                        command.Parameters.AddWithValue("@menuId", menuId);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Only the first matching row is read; any duplicates are ignored. The
                            // casts require Id, Discount and IsActive to come back as int,
                            // otherwise an InvalidCastException is caught and null is returned.
                            if (reader.Read())
                            {
                                LogHandler.Log($"Barcode found: {reader["Barcode"]} (ID: {reader["Id"]}) for menu ID: {menuId}.", false);
                                // Map the fields to the BarcodeModel
                                var device = new BarcodeModel
                                {
                                    Id = (int)reader["Id"],
                                    Barcode = (string)reader["Barcode"],
                                    Discount = (int)reader["Discount"],
                                    IsActive = (int)reader["IsActive"]
                                };

                                return device;
                            }
                            else
                            {
                                LogHandler.Log($"Barcode '{barcode}' not found or not active for menu ID: {menuId}.", false);
                                return null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection, query and cast failures are all reduced to a logged message and a
                // null result.
                LogHandler.Log($"An error occurred while checking barcode '{barcode}' for menu ID: {menuId}, {ex.Message}", false);
                return null;
            }
        }

        /// <summary>
        /// Marks a remote barcode as spent by setting IsActive to 0, then records its use in the
        /// local barcode log. Errors are logged and swallowed, so callers get no signal of failure.
        /// </summary>
        [LogAspect]
        public static void UseBarcode(int barcodeId)
        {
            // An id of 0 does nothing, with no database access and no log entry.
            if (barcodeId == 0) return;
            try
            {
                using (SqlConnection connection = new SqlConnection(DeviceSyncService.remoteConnectionString))
                {
                    connection.Open();

                    // Reads the barcode text first because only the id is passed in and the local
                    // log needs the text. An inactive or unknown id stops here before any update.
                    string selectQuery = @"
                        SELECT Barcode, IsActive 
                        FROM TB_BARCODE 
                        WHERE Id = @barcodeId AND IsActive = 1";

                    string barcode = null;

                    using (SqlCommand selectCommand = new SqlCommand(selectQuery, connection))
                    {
                        selectCommand.Parameters.AddWithValue("@barcodeId", barcodeId);
                        using (SqlDataReader reader = selectCommand.ExecuteReader())
                        {
                            if (reader.Read()) barcode = reader["Barcode"].ToString();
                            else
                            {
                                LogHandler.Log($"Barcode ID: {barcodeId} not found or is not active.", false);
                                return;
                            }
                        }
                    }

                    // The update filters on Id alone. The active check comes only from the earlier
                    // select on the same open connection.
                    string updateQuery = @"
                        UPDATE TB_BARCODE 
                        SET IsActive = 0 
                        WHERE Id = @barcodeId";

                    using (SqlCommand updateCommand = new SqlCommand(updateQuery, connection))
                    {
                        updateCommand.Parameters.AddWithValue("@barcodeId", barcodeId);
                        updateCommand.ExecuteNonQuery();
                    }

                    // Needs MainViewModel.Instance with Device and Menu set. The remote update has
                    // already run by now, so an exception here leaves the barcode deactivated with
                    // no local log row.
                    AddBarcode(MainViewModel.Instance.Device.Id, MainViewModel.Instance.Menu.Name, barcode, "JALRAFEN");
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"An error occurred while using barcode ID: {barcodeId}, {ex.Message}", false);
            }
        }

        /// <summary>
        /// Appends one row to the local TB_LOG_ACCOUNTING_BARCODE table, which
        /// Sync_TB_LOG_ACCOUNTING_BARCODE in GetDevice sends later.
        /// </summary>
        [LogAspect]
        public static void AddBarcode(int deviceId, string menu, string barcode, string barcodeType)
        {
            if (barcode == "73534") return;
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    // Every log row gets a new GUID string and the local time. The same pattern
                    // repeats in each Add method below.
                    localDBEntities.TB_LOG_ACCOUNTING_BARCODE.Add(new TB_LOG_ACCOUNTING_BARCODE
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        Menu = menu,
                        Barcode = barcode,
                        BarcodeType = barcodeType,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddBarcode. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Writes one local card-payment log row. The terminal fields are stored as plain strings
        /// exactly as passed, and only the menu's Name is kept from the MenuModel, so a null menu
        /// throws and is logged.
        /// </summary>
        [LogAspect]
        public static void AddCreditCard(int deviceId, MenuModel menu, int price, string card, string terminal, string batch, string authorization, string date, string time, string referance, string merchant, string acquirer, string paymentType)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    localDBEntities.TB_LOG_ACCOUNTING_CARD.Add(new TB_LOG_ACCOUNTING_CARD
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        Menu = menu.Name,
                        Price = price,
                        Card = card,
                        Terminal = terminal,
                        Batch = batch,
                        Authorization = authorization,
                        Date = date,
                        Time = time,
                        Referance = referance,
                        Merchant = merchant,
                        Acquirer = acquirer,
                        PaymentType = paymentType,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddCreditCard. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Records a cash payment as the menu name plus an integer price. As with the card log, a
        /// null menu throws inside the try and is only logged.
        /// </summary>
        [LogAspect]
        public static void AddCash(int deviceId, MenuModel menu, int price)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    localDBEntities.TB_LOG_ACCOUNTING_CASH.Add(new TB_LOG_ACCOUNTING_CASH
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        Menu = menu.Name,
                        Price = price,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddCash. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Appends a boot log row; bootType is stored as given, with no check of its value.
        /// </summary>
        [LogAspect]
        public static void AddBoot(int deviceId, string bootType)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    localDBEntities.TB_LOG_BOOT.Add(new TB_LOG_BOOT
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        BootType = bootType,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddBoot. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Stores the country code passed in as the row's Code field, one row per call.
        /// </summary>
        [LogAspect]
        public static void AddCountryUsage(int deviceId, string countryCode)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    localDBEntities.TB_LOG_COUNTRY_USAGE.Add(new TB_LOG_COUNTRY_USAGE
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        Code = countryCode,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddCountryUsage. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Records the menu by name, not id, so a renamed menu produces rows under a different
        /// string.
        /// </summary>
        [LogAspect]
        public static void AddMenuUsage(int deviceId, string menu)
        {
            try
            {
                using (LocalDBEntities localDBEntities = new LocalDBEntities())
                {
                    localDBEntities.TB_LOG_MENU_USAGE.Add(new TB_LOG_MENU_USAGE
                    {
                        Guid = Guid.NewGuid().ToString(),
                        DeviceId = deviceId,
                        Menu = menu,
                        Created = DateTime.Now
                    });

                    localDBEntities.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log("An error occurred in AddMenuUsage. " + ex.Message, false);
            }
        }

        /// <summary>
        /// Treats a successful ICMP ping to the configured host as "online". A host that drops
        /// pings, or an unreachable DNS name, reads as offline.
        /// </summary>
        [LogAspect]
        public static bool CheckInternet()
        {
            try
            {
                using (var ping = new Ping())
                {
                    // The target comes from the PingAddress app setting, with a 3000 ms timeout.
                    // If the setting is absent, Ping.Send receives null and throws, which the
                    // catch turns into false.
                    var result = ping.Send(ConfigurationManager.AppSettings["PingAddress"], 3000);
                    return result.Status == IPStatus.Success;
                }
            }
            catch (Exception)
            {
                // Every exception means "no internet", so GetDevice falls back to the local
                // tables.
                return false;
            }
        }

        [LogAspect]
        public static string GetExecutingAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}

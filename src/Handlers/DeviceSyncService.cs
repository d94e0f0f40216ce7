/*
 * Copies one device's settings from the remote SQL Server database into the local database, and
 * sends that device's locally recorded log rows and a few status fields back to the server. Pull
 * methods read the server rows for the device, empty the matching local table, and write each row
 * with a MERGE keyed on Id. Log push methods read local rows, skip any whose Guid the server
 * already has, insert the rest remotely, and then delete the rows they read from the local table.
 * Every method opens and disposes its own connections, catches every exception, logs its message
 * and returns normally. The methods share only the three static strings and never call each other,
 * but Sync_TB_DEVICE and Sync_TB_DEVICE_UPDATE touch the same row in opposite directions, so the
 * order in which callers run them decides which side's values survive.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using Dapper;
using EFCore_LocalDB;

namespace RalveRel.Handlers
{
    /// <summary>
    /// Holds no instance state. Each method is self-contained: it owns its connections for the
    /// length of the call, and the only shared values are the read-only fields below, set once when
    /// the type initializes.
    /// </summary>
    public static class DeviceSyncService
    {
        /// <summary>
        /// Built by taking the folder of the assembly that contains this code and appending the
        /// file name, so an assembly loaded from folder D gives D\LocalDB.mdf.
        /// </summary>
        public static readonly string localDBPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LocalDB.mdf");
        /// <summary>
        /// Read from the LocalDB entry in the application configuration when the type initializes.
        /// If the entry is absent, the indexer returns null and reading ConnectionString throws.
        /// Type initialization then fails, and every later use of the class throws
        /// TypeInitializationException.
        /// </summary>
        public static readonly string localConnectionString = ConfigurationManager.ConnectionStrings["LocalDB"].ConnectionString;
        /// <summary>
        /// Read the same way from the Remote entry. Pull methods read from this database, and the
        /// push methods write to it.
        /// </summary>
        public static readonly string remoteConnectionString = ConfigurationManager.ConnectionStrings["Remote"].ConnectionString;

        /// <summary>
        /// Makes the server's TB_DEVICE row for deviceId the only row in the local TB_DEVICE table.
        /// It filters on Id, while the later pull methods filter on DeviceId. Running it after
        /// local changes to Version, Updated or RemainPaper replaces them with the server's values,
        /// so those changes reach the server only if Sync_TB_DEVICE_UPDATE runs first.
        /// </summary>
        public static void Sync_TB_DEVICE(int deviceId)
        {
            // Failures to open either connection and errors from any command all land in the catch
            // below. The method returns normally either way, so the caller cannot tell whether
            // anything was copied.
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // SELECT * maps each returned column onto the TB_DEVICE property of the same
                    // name. The int is written straight into the text, so deviceId 42 produces the
                    // command SELECT * FROM TB_DEVICE WHERE Id = 42.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE>($"SELECT * FROM TB_DEVICE WHERE Id = {deviceId}").AsList();

                    // An empty result leaves the local table untouched. A device the server does
                    // not know keeps whatever row was copied last time.
                    if (remoteDevices.Count > 0)
                    {
                        // The local connection opens only after the remote read succeeded. If the
                        // server cannot be reached, the exception is thrown before the local table
                        // is touched.
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // This delete has no WHERE clause, so it removes every local row, not
                            // just this device's. After the loop the table holds exactly the rows
                            // just read. The delete and each MERGE commit separately, so an
                            // exception partway through leaves only the rows merged before it.
                            localConnection.Execute("DELETE FROM TB_DEVICE");

                            foreach (var d in remoteDevices)
                            {
                                // The table was just emptied, so each MERGE normally takes the NOT
                                // MATCHED branch and inserts the server's Id as is. The UPDATE
                                // branch runs only if an earlier pass of this loop already wrote
                                // the same Id. Since Id is inserted explicitly, the local Id
                                // column must accept supplied values.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE AS target
                        USING (SELECT @Id AS Id, @DeviceName AS DeviceName, @Version AS Version, 
                                      @Waiting AS Waiting, @Volume AS Volume, @Anydesk AS Anydesk,
                                      @Language AS Language, @IsExeNeedRestart AS IsExeNeedRestart,
                                      @IsOSNeedRestart AS IsOSNeedRestart, @Suspend AS Suspend,
                                      @Free AS Free, @ThemeType AS ThemeType, @GroupType AS GroupType,
                                      @Location AS Location, @InitScreen AS InitScreen, 
                                      @RemainPaper AS RemainPaper, @Updated AS Updated, 
                                      @Created AS Created) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceName = source.DeviceName,
                                       Version = source.Version,
                                       Waiting = source.Waiting,
                                       Volume = source.Volume,
                                       Anydesk = source.Anydesk,
                                       Language = source.Language,
                                       IsExeNeedRestart = source.IsExeNeedRestart,
                                       IsOSNeedRestart = source.IsOSNeedRestart,
                                       Suspend = source.Suspend,
                                       Free = source.Free,
                                       ThemeType = source.ThemeType,
                                       GroupType = source.GroupType,
                                       Location = source.Location,
                                       InitScreen = source.InitScreen,
                                       RemainPaper = source.RemainPaper,
                                       Updated = source.Updated,
                                       Created = source.Created
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceName, Version, Waiting, Volume, Anydesk, Language,
                                    IsExeNeedRestart, IsOSNeedRestart, Suspend, Free, ThemeType,
                                    GroupType, Location, InitScreen, RemainPaper, Updated, Created)
                            VALUES (source.Id, source.DeviceName, source.Version, source.Waiting,
                                    source.Volume, source.Anydesk, source.Language, 
                                    source.IsExeNeedRestart, source.IsOSNeedRestart, 
                                    source.Suspend, source.Free, source.ThemeType, 
                                    source.GroupType, source.Location, 
                                    source.InitScreen, source.RemainPaper, 
                                    source.Updated, source.Created);";

                                // Dapper turns each property of this anonymous object into a
                                // parameter of the same name, so @Volume receives d.Volume, and a
                                // null property is sent as SQL NULL. The eighteen names here must
                                // match the eighteen in the text, because an @name with no value
                                // is an undeclared variable and fails the command.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceName,
                                    d.Version,
                                    d.Waiting,
                                    d.Volume,
                                    d.Anydesk,
                                    d.Language,
                                    d.IsExeNeedRestart,
                                    d.IsOSNeedRestart,
                                    d.Suspend,
                                    d.Free,
                                    d.ThemeType,
                                    d.GroupType,
                                    d.Location,
                                    d.InitScreen,
                                    d.RemainPaper,
                                    d.Updated,
                                    d.Created
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only ex.Message is written; the stack trace and any inner exception are not
                // included in the log line.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the server's language rows for deviceId into local TB_DEVICE_LANGUAGE, using the
        /// same read, clear and merge steps as Sync_TB_DEVICE. It filters on DeviceId, so one
        /// device can bring several rows.
        /// </summary>
        public static void Sync_TB_DEVICE_LANGUAGES(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Example: if the server holds rows with Id 5 and 9 for device 3, the local
                    // table ends with exactly those two rows, each keeping its server Id.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_LANGUAGE>($"SELECT * FROM TB_DEVICE_LANGUAGE WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // Local language rows for every device are removed here, so the table
                            // always reflects the single device named by the last successful call.
                            localConnection.Execute("DELETE FROM TB_DEVICE_LANGUAGE");

                            foreach (var d in remoteDevices)
                            {
                                // On a match both DeviceId and LanguageCode are overwritten. After
                                // the delete above, that happens only when the server list repeats
                                // an Id.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_LANGUAGE AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @LanguageCode AS LanguageCode) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       LanguageCode = source.LanguageCode
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, LanguageCode)
                            VALUES (source.Id, source.DeviceId, source.LanguageCode);";

                                // Three properties fill the three parameters. One local command
                                // runs per server row, so ten rows mean ten round trips.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.LanguageCode
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure after the delete leaves the local table partly filled; the next
                // successful call clears it and writes it again in full.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_LANGUAGE device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the camera setting rows for deviceId into local TB_DEVICE_CAMERA. Nine values per
        /// row are carried across, from Id through AvFNumber.
        /// </summary>
        public static void Sync_TB_DEVICE_CAMERA(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Dapper ignores returned columns that have no matching property. A property
                    // with no matching column keeps its default, and that default is what the
                    // MERGE writes locally.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_CAMERA>($"SELECT * FROM TB_DEVICE_CAMERA WHERE DeviceId = {deviceId}").AsList();

                    // When the server has no camera row for the device, the local camera rows,
                    // whichever device they belong to, are kept as they were.
                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // The whole local camera table is cleared before writing, so rows for
                            // any device other than deviceId disappear.
                            localConnection.Execute("DELETE FROM TB_DEVICE_CAMERA");

                            foreach (var d in remoteDevices)
                            {
                                // Adding a camera column means editing the USING list, the UPDATE
                                // SET list, both INSERT lists and the parameter object below
                                // together. Otherwise the new column is either never written or
                                // fails as an undeclared variable.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_CAMERA AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @AEMode AS AEMode, 
                                      @IsoMode AS IsoMode, @WhiteBalanceMode AS WhiteBalanceMode, 
                                      @ExposureCompMode AS ExposureCompMode, @ImageQualityMode AS ImageQualityMode, 
                                      @PictureStyleMode AS PictureStyleMode, @AvFNumber AS AvFNumber) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       AEMode = source.AEMode,
                                       IsoMode = source.IsoMode,
                                       WhiteBalanceMode = source.WhiteBalanceMode,
                                       ExposureCompMode = source.ExposureCompMode,
                                       ImageQualityMode = source.ImageQualityMode,
                                       PictureStyleMode = source.PictureStyleMode,
                                       AvFNumber = source.AvFNumber
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, AEMode, IsoMode, WhiteBalanceMode, 
                                    ExposureCompMode, ImageQualityMode, PictureStyleMode, AvFNumber)
                            VALUES (source.Id, source.DeviceId, source.AEMode, 
                                    source.IsoMode, source.WhiteBalanceMode, 
                                    source.ExposureCompMode, source.ImageQualityMode, 
                                    source.PictureStyleMode, source.AvFNumber);";

                                // Each property here pairs with the same-named @parameter in the
                                // MERGE text. Removing one without editing the text makes the
                                // command fail.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.AEMode,
                                    d.IsoMode,
                                    d.WhiteBalanceMode,
                                    d.ExposureCompMode,
                                    d.ImageQualityMode,
                                    d.PictureStyleMode,
                                    d.AvFNumber
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch covers both connections, so a failed camera copy is logged and the
                // caller goes on to its next step.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_CAMERA device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the light setting rows for deviceId, fifteen columns each. Besides Id, DeviceId
        /// and LightType, these are the pin numbers and the open and close PWM values for the
        /// front, back, top and init positions.
        /// </summary>
        public static void Sync_TB_DEVICE_LIGHT(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // For deviceId 7 the command text ends in WHERE DeviceId = 7. Every server
                    // light row for that device is returned.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_LIGHT>($"SELECT * FROM TB_DEVICE_LIGHT WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // Clearing happens only when at least one server row exists, and then
                            // covers every local light row.
                            localConnection.Execute("DELETE FROM TB_DEVICE_LIGHT");

                            foreach (var d in remoteDevices)
                            {
                                // The source row is built from parameters alone, so each MERGE
                                // handles exactly one light row. The UPDATE branch rewrites all
                                // fourteen non-key columns.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_LIGHT AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @LightType AS LightType, 
                                      @FrontPin AS FrontPin, @BackPin AS BackPin,
                                      @TopPin AS TopPin, @InitPin AS InitPin,
                                      @OpenFrontPwm AS OpenFrontPwm, @OpenBackPwm AS OpenBackPwm,
                                      @OpenTopPwm AS OpenTopPwm, @OpenInitPwm AS OpenInitPwm,
                                      @CloseFrontPwm AS CloseFrontPwm, @CloseBackPwm AS CloseBackPwm,
                                      @CloseTopPwm AS CloseTopPwm, @CloseInitPwm AS CloseInitPwm) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       LightType = source.LightType,
                                       FrontPin = source.FrontPin,
                                       BackPin = source.BackPin,
                                       TopPin = source.TopPin,
                                       InitPin = source.InitPin,
                                       OpenFrontPwm = source.OpenFrontPwm,
                                       OpenBackPwm = source.OpenBackPwm,
                                       OpenTopPwm = source.OpenTopPwm,
                                       OpenInitPwm = source.OpenInitPwm,
                                       CloseFrontPwm = source.CloseFrontPwm,
                                       CloseBackPwm = source.CloseBackPwm,
                                       CloseTopPwm = source.CloseTopPwm,
                                       CloseInitPwm = source.CloseInitPwm
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, LightType, FrontPin, BackPin, 
                                    TopPin, InitPin, OpenFrontPwm, OpenBackPwm, 
                                    OpenTopPwm, OpenInitPwm, CloseFrontPwm, 
                                    CloseBackPwm, CloseTopPwm, CloseInitPwm)
                            VALUES (source.Id, source.DeviceId, source.LightType, 
                                    source.FrontPin, source.BackPin, source.TopPin, 
                                    source.InitPin, source.OpenFrontPwm, 
                                    source.OpenBackPwm, source.OpenTopPwm, 
                                    source.OpenInitPwm, source.CloseFrontPwm, 
                                    source.CloseBackPwm, source.CloseTopPwm, 
                                    source.CloseInitPwm);";

                                // Fifteen properties bind to the fifteen parameters by name. Their
                                // order here does not matter, only their names.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.LightType,
                                    d.FrontPin,
                                    d.BackPin,
                                    d.TopPin,
                                    d.InitPin,
                                    d.OpenFrontPwm,
                                    d.OpenBackPwm,
                                    d.OpenTopPwm,
                                    d.OpenInitPwm,
                                    d.CloseFrontPwm,
                                    d.CloseBackPwm,
                                    d.CloseTopPwm,
                                    d.CloseInitPwm
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message includes deviceId, so log lines from different devices can be told
                // apart.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_LIGHT device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the printer rows for deviceId, holding PrinterType and the X and Y margins, into
        /// local TB_DEVICE_PRINTER with the same read, clear and merge steps.
        /// </summary>
        public static void Sync_TB_DEVICE_PRINTER(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // SELECT * with a DeviceId filter. A device with two printer rows on the
                    // server brings both.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_PRINTER>($"SELECT * FROM TB_DEVICE_PRINTER WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // All local printer rows go, then only this device's server rows are
                            // written back.
                            localConnection.Execute("DELETE FROM TB_DEVICE_PRINTER");

                            foreach (var d in remoteDevices)
                            {
                                // Five columns are merged. MarginX and MarginY reach the local row
                                // exactly as the server stores them, with no conversion in this
                                // code.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_PRINTER AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @PrinterType AS PrinterType,
                                      @MarginX AS MarginX, @MarginY AS MarginY) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       PrinterType = source.PrinterType,
                                       MarginX = source.MarginX,
                                       MarginY = source.MarginY
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, PrinterType, MarginX, MarginY)
                            VALUES (source.Id, source.DeviceId, source.PrinterType, source.MarginX, source.MarginY);";

                                // d.MarginX and d.MarginY bind to @MarginX and @MarginY. A null
                                // margin on the server becomes NULL locally.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.PrinterType,
                                    d.MarginX,
                                    d.MarginY
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error here does not undo rows already merged, because each command commits by
                // itself.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_PRINTER device ID {deviceId}: {ex.Message}", false);
            }

        }

        /// <summary>
        /// Copies the device's menu rows into local TB_DEVICE_MENU. Ids are copied unchanged, so
        /// the DeviceMenuId values that the paper and payment methods copy refer to the same Ids
        /// locally as on the server.
        /// </summary>
        public static void Sync_TB_DEVICE_MENU(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Names five columns instead of using SELECT *. Any other TB_DEVICE_MENU
                    // property stays at its default, and none of them is written below, because
                    // the MERGE carries only these five.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_MENU>($"SELECT Id, DeviceId, MenuId, Discount, Email FROM TB_DEVICE_MENU WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // Every local menu row is removed, including any added locally that
                            // the server does not have.
                            localConnection.Execute("DELETE FROM TB_DEVICE_MENU");

                            foreach (var d in remoteDevices)
                            {
                                // Discount and Email are overwritten on a match, so the server's
                                // values, including NULL, always replace local ones.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_MENU AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @MenuId AS MenuId, 
                                      @Discount AS Discount, @Email AS Email) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                        MenuId = source.MenuId,
                                        Discount = source.Discount,
                                        Email = source.Email
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, MenuId, Discount, Email)
                            VALUES (source.Id, source.DeviceId, source.MenuId, 
                                    source.Discount, source.Email);";

                                // Five properties bind to five parameters. One command runs per
                                // server menu row.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.MenuId,
                                    d.Discount,
                                    d.Email
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log line names the table and deviceId but not which row failed.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_MENU device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the entire TB_MENU table with no device filter, so this method takes no deviceId.
        /// Only Id and Name are carried.
        /// </summary>
        public static void Sync_TB_MENU()
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Reads every server menu. A server with three menus leads to three MERGE
                    // commands. The $ prefix has no placeholders, so the text is used exactly as
                    // written.
                    var remoteDevices = remoteConnection.Query<TB_MENU>($"SELECT * FROM TB_MENU").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // The local table is replaced only when the server returns at least
                            // one menu. An empty server table leaves local menus as they are.
                            localConnection.Execute("DELETE FROM TB_MENU");

                            foreach (var d in remoteDevices)
                            {
                                // Matching on Id keeps each menu's server Id locally, which keeps
                                // MenuId values copied by Sync_TB_DEVICE_MENU meaningful.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_MENU AS target
                        USING (SELECT @Id AS Id, @Name AS Name) AS source
                        ON target.Id = source.Id 
                        WHEN MATCHED THEN
                            UPDATE SET Name = source.Name
                        WHEN NOT MATCHED THEN
                            INSERT (Id, Name)
                            VALUES (source.Id, source.Name);";

                                // Only Id and Name are read from each row; any other property on
                                // the object is not sent.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.Name
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // No device ID appears in this message because the method copies all menus.
                LogHandler.Log($"An unexpected error occurred while syncing TB_MENU: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the country rows for deviceId, holding Country, CountryCode and DecupeCode, into
        /// local TB_DEVICE_COUNTRY.
        /// </summary>
        public static void Sync_TB_DEVICE_COUNTRY(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // DeviceId filter as in the other pull methods. For device 3 with four country
                    // rows on the server, four rows come back.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_COUNTRY>($"SELECT * FROM TB_DEVICE_COUNTRY WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // Clears all local country rows before writing, so the local table
                            // matches the server's list for this device.
                            localConnection.Execute("DELETE FROM TB_DEVICE_COUNTRY");

                            foreach (var d in remoteDevices)
                            {
                                // All three data columns and DeviceId are overwritten on a match.
                                // Id stays as the key.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_COUNTRY AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @Country AS Country, 
                                      @CountryCode AS CountryCode, @DecupeCode AS DecupeCode) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       Country = source.Country,
                                       CountryCode = source.CountryCode,
                                       DecupeCode = source.DecupeCode
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, Country, CountryCode, DecupeCode)
                            VALUES (source.Id, source.DeviceId, source.Country, source.CountryCode, source.DecupeCode);";

                                // Property names match the @parameters one for one. A renamed
                                // property must be renamed in the text too.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.Country,
                                    d.CountryCode,
                                    d.DecupeCode
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows merged before an error stay; the rest wait for the next successful run.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_COUNTRY device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the document rows for deviceId, each with a Document value and three prices, into
        /// local TB_DEVICE_DOCUMENT.
        /// </summary>
        public static void Sync_TB_DEVICE_DOCUMENT(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Returns every server document row for the device. With none, the method ends
                    // without opening the local database.
                    var remoteDevices = remoteConnection.Query<TB_DEVICE_DOCUMENT>($"SELECT * FROM TB_DEVICE_DOCUMENT WHERE DeviceId = {deviceId}").AsList();

                    if (remoteDevices.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // The unfiltered delete drops all local document rows before the
                            // server's rows are merged back.
                            localConnection.Execute("DELETE FROM TB_DEVICE_DOCUMENT");

                            foreach (var d in remoteDevices)
                            {
                                // Price1, Price2 and Price3 are copied as separate columns with no
                                // calculation between them in this code.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_DOCUMENT AS target
                        USING (SELECT @Id AS Id, @DeviceId AS DeviceId, @Document AS Document, 
                                      @Price1 AS Price1, @Price2 AS Price2, @Price3 AS Price3) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceId = source.DeviceId,
                                       Document = source.Document,
                                       Price1 = source.Price1,
                                       Price2 = source.Price2,
                                       Price3 = source.Price3
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceId, Document, Price1, Price2, Price3)
                            VALUES (source.Id, source.DeviceId, source.Document, source.Price1, source.Price2, source.Price3);";

                                // Six properties fill six parameters. A null price on the server
                                // stays NULL locally.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    d.Id,
                                    d.DeviceId,
                                    d.Document,
                                    d.Price1,
                                    d.Price2,
                                    d.Price3
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log line identifies the table and device; the failed row is not recorded.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_DOCUMENT device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the paper rows belonging to this device's menus. The query does not filter
        /// TB_DEVICE_MENU_PAPER by a DeviceId column; it finds the rows through their menu and
        /// device.
        /// </summary>
        public static void Sync_TB_DEVICE_MENU_PAPER(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Joins paper to TB_DEVICE_MENU and then to TB_DEVICE, and passes deviceId as
                    // a real @DeviceId parameter. Example: a paper row with DeviceMenuId 12 is
                    // picked when menu 12 has DeviceId equal to deviceId and that device row
                    // exists. The inner joins drop paper rows whose menu or device is missing.
                    var remotePapers = remoteConnection.Query<TB_DEVICE_MENU_PAPER>(@"
                SELECT mp.Id, mp.DeviceMenuId, mp.Count, mp.Price, mp.Currency
                FROM TB_DEVICE_MENU_PAPER mp
                INNER JOIN TB_DEVICE_MENU dm ON mp.DeviceMenuId = dm.Id
                INNER JOIN TB_DEVICE d ON dm.DeviceId = d.Id
                WHERE d.Id = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // If none of the device's menus has paper rows, or the device has no menus,
                    // the local table is left as it is.
                    if (remotePapers.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // Clears every local paper row, including those of menus that no
                            // longer belong to this device.
                            localConnection.Execute("DELETE FROM TB_DEVICE_MENU_PAPER");

                            foreach (var p in remotePapers)
                            {
                                // Count is a column name here. DeviceMenuId keeps the server's
                                // menu Id, which matches the local menu rows copied by
                                // Sync_TB_DEVICE_MENU.
                                string insertOrUpdateQuery = @"
                        MERGE INTO TB_DEVICE_MENU_PAPER AS target
                        USING (SELECT @Id AS Id, @DeviceMenuId AS DeviceMenuId, @Count AS Count, 
                                      @Price AS Price, @Currency AS Currency) AS source
                        ON target.Id = source.Id
                        WHEN MATCHED THEN
                            UPDATE SET DeviceMenuId = source.DeviceMenuId,
                                       Count = source.Count,
                                       Price = source.Price,
                                       Currency = source.Currency
                        WHEN NOT MATCHED THEN
                            INSERT (Id, DeviceMenuId, Count, Price, Currency)
                            VALUES (source.Id, source.DeviceMenuId, source.Count, source.Price, source.Currency);";

                                // The loop variable is p, but the binding works the same way: each
                                // property feeds the same-named parameter.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    p.Id,
                                    p.DeviceMenuId,
                                    p.Count,
                                    p.Price,
                                    p.Currency
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the joined query or any local command are logged together under this
                // message.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_MENU_PAPER for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Copies the payment type rows of this device's menus into local TB_DEVICE_MENU_PAYMENT,
        /// finding them through the same menu and device joins as Sync_TB_DEVICE_MENU_PAPER.
        /// </summary>
        public static void Sync_TB_DEVICE_MENU_PAYMENT(int deviceId)
        {
            try
            {
                using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                {
                    remoteConnection.Open();
                    // Only Id, DeviceMenuId and PaymentType are selected. A menu with two payment
                    // types yields two rows, each with its own Id.
                    var remotePayments = remoteConnection.Query<TB_DEVICE_MENU_PAYMENT>(@"
                        SELECT p.Id, p.DeviceMenuId, p.PaymentType
                        FROM TB_DEVICE_MENU_PAYMENT p
                        INNER JOIN TB_DEVICE_MENU m ON p.DeviceMenuId = m.Id
                        INNER JOIN TB_DEVICE d ON m.DeviceId = d.Id
                        WHERE d.Id = @DeviceId", new { DeviceId = deviceId }).AsList();


                    // With no payment rows for any of the device's menus, the local payment table
                    // keeps its earlier contents.
                    if (remotePayments.Count > 0)
                    {
                        using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                        {
                            localConnection.Open();
                            // The whole local payment table is cleared, then refilled with this
                            // device's rows only.
                            localConnection.Execute("DELETE FROM TB_DEVICE_MENU_PAYMENT");

                            foreach (var p in remotePayments)
                            {
                                // A match on Id rewrites DeviceMenuId and PaymentType. A miss
                                // inserts the row with the server Id.
                                string insertOrUpdateQuery = @"
                            MERGE INTO TB_DEVICE_MENU_PAYMENT AS target
                            USING (SELECT @Id AS Id, @DeviceMenuId AS DeviceMenuId, @PaymentType AS PaymentType) AS source
                            ON target.Id = source.Id
                            WHEN MATCHED THEN
                                UPDATE SET DeviceMenuId = source.DeviceMenuId,
                                           PaymentType = source.PaymentType
                            WHEN NOT MATCHED THEN
                                INSERT (Id, DeviceMenuId, PaymentType)
                                VALUES (source.Id, source.DeviceMenuId, source.PaymentType);";

                                // Three properties, three parameters. Each MERGE is its own
                                // command and commits on its own.
                                localConnection.Execute(insertOrUpdateQuery, new
                                {
                                    p.Id,
                                    p.DeviceMenuId,
                                    p.PaymentType
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed like the other methods, so later sync steps
                // still run.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE_MENU_PAYMENT for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Sends this device's barcode log rows from the local database to the server, then deletes
        /// them locally. Data flows the opposite way from the pull methods above, and rows are
        /// matched by Guid, not Id.
        /// </summary>
        public static void Sync_TB_LOG_ACCOUNTING_BARCODE(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // Reads every local barcode row for the device. This list decides both what
                    // may be sent and exactly which rows the delete below removes.
                    var localData = localConnection.Query<TB_LOG_ACCOUNTING_BARCODE>(@"
                        SELECT Id, Guid, DeviceId, Menu, Barcode, BarcodeType, Created
                        FROM TB_LOG_ACCOUNTING_BARCODE
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // With no local rows, the remote connection is never opened.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // Loads every Guid the server holds for the device into a HashSet, so
                            // each check below is a hash lookup, not a scan. The match is exact
                            // and case-sensitive, so both stores must hold each Guid in the same
                            // text form.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_ACCOUNTING_BARCODE
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId })
                                .ToHashSet();

                            // Worked case: local Guids A, B and C against remote Guids B and D
                            // give newLogs A and C; B is not sent again.
                            var newLogs = localData.Where(b => !remoteGuids.Contains(b.Guid)).ToList();

                            // This list is empty when every local log is already on the server. In
                            // that case nothing is sent or deleted, and those local rows stay until
                            // a run that sends new rows.
                            if (newLogs.Count > 0)
                            {
                                // Each insert is a separate command that commits on its own. If
                                // the third insert fails, the first two remain on the server, the
                                // local rows are not deleted, and the next run skips the first two
                                // by Guid.
                                foreach (var b in newLogs)
                                {
                                    // Id is not in the column list, so the server row takes its Id
                                    // from the server table rather than from the local row. Guid
                                    // is the only link between the two copies.
                                    string insertQuery = @"
                                    INSERT INTO TB_LOG_ACCOUNTING_BARCODE (Guid, DeviceId, Menu, Barcode, BarcodeType, Created)
                                    VALUES (@Guid, @DeviceId, @Menu, @Barcode, @BarcodeType, @Created);";

                                    // b.DeviceId comes from a row the local query limited to
                                    // deviceId, so it always equals the method's argument.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        b.Guid,
                                        b.DeviceId,
                                        b.Menu,
                                        b.Barcode,
                                        b.BarcodeType,
                                        b.Created
                                    });
                                }

                                // Deletes by Guid rather than clearing the table, so logs written
                                // locally after the read above survive until the next run. Every
                                // row read above is now on the server, including those an earlier
                                // run sent before it failed, so all of them are deleted. Dapper
                                // runs the delete once per row, so no parameter limit applies.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_ACCOUNTING_BARCODE
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(b => new
                                {
                                    DeviceId = deviceId,
                                    b.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown before the delete leaves every local row in place to be
                // offered again on the next run.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_ACCOUNTING_BARCODE for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes this device's card payment log rows to the server and deletes them locally.
        /// Fifteen columns per row are sent, following the same Guid-checked steps as
        /// Sync_TB_LOG_ACCOUNTING_BARCODE.
        /// </summary>
        public static void Sync_TB_LOG_ACCOUNTING_CARD(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // [Authorization] is bracketed because AUTHORIZATION is a reserved word in
                    // T-SQL. The local Id is read but never sent.
                    var localData = localConnection.Query<TB_LOG_ACCOUNTING_CARD>(@"
                        SELECT Id, Guid, DeviceId, Menu, Price, Card, Terminal, Batch, [Authorization], Date, Time, 
                               Referance, Merchant, Acquirer, PaymentType, Created
                        FROM TB_LOG_ACCOUNTING_CARD
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // No local card rows means no server call at all.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // Collects the server's Guids for this device into a HashSet for
                            // exact, case-sensitive lookups.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_ACCOUNTING_CARD
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).ToHashSet();

                            // A local row is new only when its Guid text is absent from the server
                            // set. Example: local A and B against remote A gives newLogs
                            // containing only B.
                            var newLogs = localData.Where(c => !remoteGuids.Contains(c.Guid)).ToList();

                            // If every local card row is already on the server, nothing is
                            // inserted and nothing is deleted, so those rows wait until a run that
                            // finds a new one.
                            if (newLogs.Count > 0)
                            {
                                foreach (var c in newLogs)
                                {
                                    // The column list brackets [Authorization], but the parameter
                                    // @Authorization is a plain variable name and needs no
                                    // brackets.
                                    string insertQuery = @"
                                    INSERT INTO TB_LOG_ACCOUNTING_CARD (Guid, DeviceId, Menu, Price, Card, Terminal, Batch, 
                                                                       [Authorization], Date, Time, Referance, Merchant, 
                                                                       Acquirer, PaymentType, Created)
                                    VALUES (@Guid, @DeviceId, @Menu, @Price, @Card, @Terminal, @Batch, @Authorization, 
                                            @Date, @Time, @Referance, @Merchant, @Acquirer, @PaymentType, @Created);";

                                    // Binds the fifteen card fields by name. c.Authorization fills
                                    // @Authorization, and Referance is spelled the same as in both
                                    // SQL lists.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        c.Guid,
                                        c.DeviceId,
                                        c.Menu,
                                        c.Price,
                                        c.Card,
                                        c.Terminal,
                                        c.Batch,
                                        c.Authorization,
                                        c.Date,
                                        c.Time,
                                        c.Referance,
                                        c.Merchant,
                                        c.Acquirer,
                                        c.PaymentType,
                                        c.Created
                                    });
                                }

                                // Every Guid read above is deleted, one row per command, as
                                // the server now holds them all.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_ACCOUNTING_CARD
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(c => new
                                {
                                    DeviceId = deviceId,
                                    c.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the local card rows remain, and Guid checking stops a later run from
                // sending the same row twice.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_ACCOUNTING_CARD for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes this device's cash payment log rows, holding Menu, Price and Created, to the
        /// server and then removes them locally.
        /// </summary>
        public static void Sync_TB_LOG_ACCOUNTING_CASH(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // Reads all local cash rows for the device. Rows added after this read are
                    // outside the list and survive the delete.
                    var localData = localConnection.Query<TB_LOG_ACCOUNTING_CASH>(@"
                        SELECT Id, Guid, DeviceId, Menu, Price, Created
                        FROM TB_LOG_ACCOUNTING_CASH
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // Nothing local means nothing to send; the method ends without contacting the
                    // server.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // One query fetches all server Guids for the device. The set's size
                            // grows with the server's history for that device.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_ACCOUNTING_CASH
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId })
                                .ToHashSet();

                            // Keeps only the local rows whose Guid the server lacks.
                            var newLogs = localData.Where(c => !remoteGuids.Contains(c.Guid)).ToList();

                            if (newLogs.Count > 0)
                            {
                                // One insert command per new row. Rows sent before a failure stay
                                // on the server.
                                foreach (var c in newLogs)
                                {
                                    // Id is omitted, so the server's Id for the row is chosen on
                                    // the server side.
                                    string insertQuery = @"
                                        INSERT INTO TB_LOG_ACCOUNTING_CASH (Guid, DeviceId, Menu, Price, Created)
                                        VALUES (@Guid, @DeviceId, @Menu, @Price, @Created);";

                                    // Five properties fill the five @parameters; Guid is carried
                                    // across so later runs can recognise the row.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        c.Guid,
                                        c.DeviceId,
                                        c.Menu,
                                        c.Price,
                                        c.Created
                                    });
                                }

                                // Passing a sequence makes Dapper run this delete once per
                                // element. Example: local Guids A and B with B already remote: A
                                // is inserted, then two deletes remove A and B. A row with a null
                                // Guid is never removed here, since equality with NULL is never
                                // true in SQL.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_ACCOUNTING_CASH
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(c => new
                                {
                                    DeviceId = deviceId,
                                    c.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a lost connection during the insert loop, ends up here
                // and is only logged.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_ACCOUNTING_CASH for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes this device's boot log rows, holding BootType and Created, to the server and
        /// deletes them locally, using the same Guid check.
        /// </summary>
        public static void Sync_TB_LOG_BOOT(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // Reads every local boot row for the device. This list bounds the later
                    // delete.
                    var localData = localConnection.Query<TB_LOG_BOOT>(@"
                        SELECT Id, Guid, DeviceId, BootType, Created
                        FROM TB_LOG_BOOT
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // No local boot rows means the remote database is not contacted.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // Fetches the server's boot Guids for the device into a HashSet for
                            // constant-time lookups.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_BOOT
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId })
                                .ToHashSet();

                            // A boot row already on the server is neither sent nor counted as new.
                            var newLogs = localData.Where(b => !remoteGuids.Contains(b.Guid)).ToList();

                            if (newLogs.Count > 0)
                            {
                                // Rows are sent one by one; each insert is committed on its own.
                                foreach (var b in newLogs)
                                {
                                    // The column list leaves out Id, so the remote Id is assigned
                                    // on the server.
                                    string insertQuery = @"
                                        INSERT INTO TB_LOG_BOOT (Guid, DeviceId, BootType, Created)
                                        VALUES (@Guid, @DeviceId, @BootType, @Created);";

                                    // Four values per row: Guid, DeviceId, BootType and Created.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        b.Guid,
                                        b.DeviceId,
                                        b.BootType,
                                        b.Created
                                    });
                                }

                                // Rows the server already held before this run are deleted as
                                // well.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_BOOT
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(b => new
                                {
                                    DeviceId = deviceId,
                                    b.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // When the catch runs before the delete, local boot rows stay and are offered
                // again on the next run.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_BOOT for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes this device's country usage log rows, each carrying a Code and Created, to the
        /// server and removes them locally.
        /// </summary>
        public static void Sync_TB_LOG_COUNTRY_USAGE(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // Reads all local country usage rows for the device, fixing the set of Guids
                    // the delete below will remove.
                    var localData = localConnection.Query<TB_LOG_COUNTRY_USAGE>(@"
                        SELECT Id, Guid, DeviceId, Code, Created
                        FROM TB_LOG_COUNTRY_USAGE
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // An empty local table for this device ends the method without a server call.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // Server Guids for the device are loaded once into a HashSet and
                            // compared as exact strings.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_COUNTRY_USAGE
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId })
                                .ToHashSet();

                            // Example: local Guids X and Y with the server already holding Y gives
                            // one new row, X.
                            var newLogs = localData.Where(c => !remoteGuids.Contains(c.Guid)).ToList();

                            // An empty newLogs skips both the inserts and the local delete.
                            if (newLogs.Count > 0)
                            {
                                foreach (var c in newLogs)
                                {
                                    // Code and Created are sent as stored locally, with no
                                    // conversion in this code.
                                    string insertQuery = @"
                                        INSERT INTO TB_LOG_COUNTRY_USAGE (Guid, DeviceId, Code, Created)
                                        VALUES (@Guid, @DeviceId, @Code, @Created);";

                                    // The four properties bind to @Guid, @DeviceId, @Code and
                                    // @Created by name.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        c.Guid,
                                        c.DeviceId,
                                        c.Code,
                                        c.Created
                                    });
                                }

                                // Deletes each row read above by DeviceId and Guid, one command
                                // per row, including rows the server already had.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_COUNTRY_USAGE
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(c => new
                                {
                                    DeviceId = deviceId,
                                    c.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The catch covers the read, insert and delete stages alike; the log line does not
                // say which stage failed.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_COUNTRY_USAGE for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes this device's menu usage log rows, each with Menu and Created, to the server and
        /// deletes them locally by Guid.
        /// </summary>
        public static void Sync_TB_LOG_MENU_USAGE(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // Reads every local menu usage row for the device. Rows written after this
                    // read are not in the list and stay local.
                    var localData = localConnection.Query<TB_LOG_MENU_USAGE>(@"
                        SELECT Id, Guid, DeviceId, Menu, Created
                        FROM TB_LOG_MENU_USAGE
                        WHERE DeviceId = @DeviceId", new { DeviceId = deviceId }).AsList();

                    // With no local rows, the method ends here.
                    if (localData.Count > 0)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // Gets the Guids the server already stores for this device, so rows
                            // sent by an earlier partial run are not sent again.
                            var remoteGuids = remoteConnection.Query<string>(@"
                                SELECT Guid
                                FROM TB_LOG_MENU_USAGE
                                WHERE DeviceId = @DeviceId", new { DeviceId = deviceId })
                                .ToHashSet();

                            // A local row goes into newLogs only when its Guid is missing from the
                            // server set.
                            var newLogs = localData.Where(m => !remoteGuids.Contains(m.Guid)).ToList();

                            if (newLogs.Count > 0)
                            {
                                // One insert per new row. A failure midway leaves earlier rows on
                                // the server and all rows still local.
                                foreach (var m in newLogs)
                                {
                                    // Id is excluded, so the server row's Id is assigned on the
                                    // server rather than copied.
                                    string insertQuery = @"
                                        INSERT INTO TB_LOG_MENU_USAGE (Guid, DeviceId, Menu, Created)
                                        VALUES (@Guid, @DeviceId, @Menu, @Created);";

                                    // Binds Guid, DeviceId, Menu and Created by name.
                                    remoteConnection.Execute(insertQuery, new
                                    {
                                        m.Guid,
                                        m.DeviceId,
                                        m.Menu,
                                        m.Created
                                    });
                                }

                                // Removes every row read above, one delete per Guid, because all
                                // of them now exist on the server.
                                localConnection.Execute(@"
                                    DELETE FROM TB_LOG_MENU_USAGE
                                    WHERE DeviceId = @DeviceId
                                    AND Guid = @Guid", localData.Select(m => new
                                {
                                    DeviceId = deviceId,
                                    m.Guid
                                }));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged and swallowed; the next run starts again from whatever local rows remain.
                LogHandler.Log($"An unexpected error occurred while syncing TB_LOG_MENU_USAGE for device ID {deviceId}: {ex.Message}", false);
            }
        }

        /// <summary>
        /// Pushes three fields of the local TB_DEVICE row for deviceId, Version, Updated and
        /// RemainPaper, to the server row with the same Id. All other server columns are left
        /// alone.
        /// </summary>
        public static void Sync_TB_DEVICE_UPDATE(int deviceId)
        {
            try
            {
                using (SqlConnection localConnection = new SqlConnection(localConnectionString))
                {
                    localConnection.Open();
                    // QuerySingleOrDefault returns null when no row matches and throws if more
                    // than one does; the throw is caught below. Only four columns are read, so the
                    // other properties of localDevice stay at their defaults and are not used.
                    var localDevice = localConnection.QuerySingleOrDefault<TB_DEVICE>(@"
                        SELECT Id, Version, Updated, RemainPaper
                        FROM TB_DEVICE
                        WHERE Id = @Id", new { Id = deviceId });

                    // With no local row for this Id, nothing is sent and the server is never
                    // contacted.
                    if (localDevice != null)
                    {
                        using (SqlConnection remoteConnection = new SqlConnection(remoteConnectionString))
                        {
                            remoteConnection.Open();
                            // If the server has no row with this Id, the UPDATE changes zero rows
                            // without error. Execute's affected-row count is not checked.
                            string updateQuery = @"UPDATE TB_DEVICE
                                SET Version = @Version, Updated = @Updated, RemainPaper = @RemainPaper
                                WHERE Id = @Id;";

                            // The values are sent unconditionally. A local Updated value
                            // overwrites the server's even when the server's is later.
                            remoteConnection.Execute(updateQuery, new
                            {
                                localDevice.Id,
                                localDevice.Version,
                                localDevice.Updated,
                                localDevice.RemainPaper
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This message names TB_DEVICE, as Sync_TB_DEVICE's does, so the log text alone
                // does not show which direction failed.
                LogHandler.Log($"An unexpected error occurred while syncing TB_DEVICE for device ID {deviceId}: {ex.Message}", false);
            }
        }
    }

}

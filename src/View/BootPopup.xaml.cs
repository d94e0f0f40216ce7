/*
 * Makes sure the local database holds a device record before the application goes on. On load it
 * reads the first TB_DEVICE row from LocalDBEntities. If a row exists, this window is replaced by
 * InitializePopup. Otherwise every TB_DEVICE row is read from the remote SQL Server database into
 * DeviceList. Clicking the button copies the selected row into the local database and ends the
 * process, so the next start takes the first path. Errors in either step are logged and leave this
 * window open.
 */
#region << Using >>
using EFCore_LocalDB;
using RalveRel.Handlers;
using RalveRel.ViewModel;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
#endregion

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for BootPopup.xaml
    /// </summary>
    public partial class BootPopup : Window
    {
        public BootPopup()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }

        #region << Window - Loaded >>
        /// <summary>
        /// Window - Loaded
        /// </summary>
        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                using LocalDBEntities context = new();
                // Any row counts; only whether one exists decides which path runs.
                TB_DEVICE? device = context.TB_DEVICE.FirstOrDefault();

                if (device is not null)
                {
                    // Hidden first so this window is not seen alongside InitializePopup, then
                    // closed once the next window is shown.
                    Hide();

                    InitializePopup init = new();
                    init.Show();

                    Close();
                }
                else
                {
                    using System.Data.SqlClient.SqlConnection connection = new(DeviceSyncService.remoteConnectionString);
                    connection.Open();

                    // Reads every column of every row. Fields below are looked up by name through
                    // GetOrdinal, so column order does not matter.
                    string query = $"SELECT *FROM TB_DEVICE";
                    using System.Data.SqlClient.SqlCommand command = new(query, connection);

                    using System.Data.SqlClient.SqlDataReader reader = command.ExecuteReader();

                    // Each typed Get call throws on a NULL or mismatched column. The exception
                    // leaves the loop and is logged below, and rows already added stay in the
                    // list.
                    while (reader.Read())
                    {
                        DeviceList.Items.Add(new TB_DEVICE()
                        {
                            Id = reader.GetInt32(reader.GetOrdinal("Id")),
                            DeviceName = reader.GetString(reader.GetOrdinal("DeviceName")),
                            Version = reader.GetString(reader.GetOrdinal("Version")),
                            Waiting = reader.GetInt32(reader.GetOrdinal("Waiting")),
                            Volume = reader.GetInt32(reader.GetOrdinal("Volume")),
                            Anydesk = reader.GetString(reader.GetOrdinal("Anydesk")),
                            Language = reader.GetString(reader.GetOrdinal("Language")),
                            IsExeNeedRestart = reader.GetInt32(reader.GetOrdinal("IsExeNeedRestart")),
                            IsOSNeedRestart = reader.GetInt32(reader.GetOrdinal("IsOSNeedRestart")),
                            Suspend = reader.GetInt32(reader.GetOrdinal("Suspend")),
                            Free = reader.GetInt32(reader.GetOrdinal("Free")),
                            ThemeType = reader.GetInt32(reader.GetOrdinal("ThemeType")),
                            GroupType = reader.GetInt32(reader.GetOrdinal("GroupType")),
                            Location = reader.GetString(reader.GetOrdinal("Location")),
                            InitScreen = reader.GetInt32(reader.GetOrdinal("InitScreen")),
                            RemainPaper = reader.GetInt32(reader.GetOrdinal("RemainPaper")),
                            Updated = reader.GetDateTime(reader.GetOrdinal("Updated")),
                            Created = reader.GetDateTime(reader.GetOrdinal("Created")),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHandler.Log($"An error occurred in BootPopup Window_Loaded: {ex.Message}", false);
            }
        }
        #endregion

        #region << BUTTON - CLICK >>
        /// <summary>
        /// BUTTON - CLICK
        /// </summary>
        [LogAspect]
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until the remote list has loaded and an entry is selected.
            if (DeviceList.Items.Count > 0 && DeviceList.SelectedItem is not null)
            {
                try
                {
                    using LocalDBEntities context = new();
                    // The selected remote entity, including its Id, is added as a new local row.
                    context.TB_DEVICE.Add(DeviceList.SelectedItem as TB_DEVICE);
                    context.SaveChanges();

                    MessageBox.Show("Cihaz bilgileri kaydedildi, uygulamayı tekrar başlatın");
                    // Ends the process with exit code 0 after the message box is dismissed. On the
                    // next start Window_Loaded finds this row and goes straight to
                    // InitializePopup.
                    Environment.Exit(0);
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and the window stays open, so a selection can
                    // be saved again.
                    LogHandler.Log($"An error occurred in BootPopup Button_Click: {ex.Message}", false);
                }
            }
        }
        #endregion
    }
}

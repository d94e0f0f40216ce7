/*
 * Runs a maintenance dialog in which number buttons build a password and each action button first
 * compares it, closing the dialog on a mismatch. The actions are: return to a fresh menu, check
 * devices in the background, test the flash, read the printer's paper count, and exit the process.
 * Device results go into six DeviceStatusModel properties bound to the XAML. Each property is
 * built from a green and a red image name and has its IsActive set by the checks.
 */
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Manager.DnpHandlers;
using Manager.HuginHandlers;
using Manager.KodakHandlers;
using Manager.RaspberryHandlers;
using Manager.ValidatorHandlers;
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.ViewModel;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace RalveRel.View
{
    /// <summary>
    /// SettingsPopup.xaml etkileşim mantığı
    /// </summary>
    public partial class SettingsPopup : Window
    {
        public DeviceStatusModel WifiStatus { get; set; }
        public DeviceStatusModel CameraStatus { get; set; }
        public DeviceStatusModel ValidatorStatus { get; set; }
        public DeviceStatusModel PosStatus { get; set; }
        public DeviceStatusModel PrinterStatus { get; set; }
        public DeviceStatusModel LightStatus { get; set; }

        public SettingsPopup()
        {
            InitializeComponent();

            WifiStatus = new DeviceStatusModel("greenWifi.png", "redWifi.png");
            CameraStatus = new DeviceStatusModel("greenCamera.png", "redCamera.png");
            ValidatorStatus = new DeviceStatusModel("greenValidator.png", "redValidator.png");
            PosStatus = new DeviceStatusModel("greenPos.png", "redPos.png");
            PrinterStatus = new DeviceStatusModel("greenPrinter.png", "redPrinter.png");
            LightStatus = new DeviceStatusModel("greenLight.png", "redLight.png");

            // Binds to the window itself rather than the view model, so the XAML reaches the
            // status properties.
            DataContext = this;
        }

        /// <summary>
        /// Handles HuginHandler.Connected: marks the POS reachable, then disconnects at once so the
        /// check leaves no session open.
        /// </summary>
        public void Connected(object sender, EventArgs e)
        {
            PosStatus.IsActive = true;

            HuginHandler.Disconnect();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (password.Password != "3686")
            {
                Close();
                return;
            }

            // Devices are stopped before navigation. Clearing the stack and pushing a new MenuPage
            // leaves no earlier page to go back to.
            MainViewModel.Instance.StopDevices();
            MainViewModel.Instance.Navigations.Clear();
            MainViewModel.Instance.Navigations.Push(new MenuPage());
            MainViewModel.Instance.CurrentPage = MainViewModel.Instance.Navigations.Peek();
            Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (password.Password != "3686")
            {
                Close();
                return;
            }

            // Checks run on a thread-pool thread so the dialog stays responsive. Info text and
            // button changes are marshalled through Dispatcher.Invoke, while IsActive values are
            // set directly from this thread.
            Task.Run(() =>
            {
                // cameraStatus
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Kamera bağlantısı kontrol ediliyor");
                // The camera counts as active only if Connect succeeds. It is then disconnected,
                // so the check does not keep it.
                CameraStatus.IsActive = CanonCameraHandler.Instance.Connect().Success;
                if (CameraStatus.IsActive)
                    CanonCameraHandler.Instance.Disconnect();

                // posStatus: the terminal answers a connect through Connected.
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Pos bağlantısı kontrol ediliyor");
                // Subscribing just around Connect means PosStatus changes only if Connected is
                // raised while subscribed; otherwise this check leaves it unchanged.
                HuginHandler.Connected += Connected;
                HuginHandler.Connect();
                HuginHandler.Connected -= Connected;

                // wifiStatus
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Wifi bağlantısı kontrol ediliyor");
                WifiStatus.IsActive = DeviceHandler.CheckInternet();

                // validatorStatus
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Validator bağlantısı kontrol ediliyor");
                ValidatorStatus.IsActive = ValidatorHandler.Search().Success;

                // Printer status
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Printer bağlantısı kontrol ediliyor");
                DnpResult dnpResult = DnpHandler.Check();
                KodakResult kodakResult = KodakHandler.Check();
                // A successful check on either printer counts. The printer button, which reads the
                // paper count, is enabled only in that case.
                PrinterStatus.IsActive = dnpResult.Success || kodakResult.Success;
                if (PrinterStatus.IsActive)
                    Application.Current.Dispatcher.Invoke(() => printerButton.IsEnabled = true);
                else
                    Application.Current.Dispatcher.Invoke(() => printerButton.IsEnabled = false);

                // Light status
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Light bağlantısı kontrol ediliyor");
                ArduinoResult arduinoResult = ArduinoHandler.Search();
                // Light is active if an Arduino is found or a one-entry list sent to the Raspberry
                // succeeds.
                RaspberryResult raspberryResult = RaspberryHandler.Send(new System.Collections.Generic.List<Tuple<int, int>>() { Tuple.Create(20, 100) });
                LightStatus.IsActive = arduinoResult.Success || raspberryResult.Success;
                if (LightStatus.IsActive)
                    Application.Current.Dispatcher.Invoke(() => flashButton.IsEnabled = true);
                else
                    Application.Current.Dispatcher.Invoke(() => flashButton.IsEnabled = false);

                // The empty Info text signals that all checks have finished.
                Application.Current.Dispatcher.Invoke(() => Info.Text = "");
            });
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // The length guard keeps Remove from getting a negative index on an empty password.
            if (password.Password.Length > 0)
                password.Password = password.Password.Remove(password.Password.Length - 1);
        }

        private void NumberButton_Click(object sender, RoutedEventArgs e)
        {
            // Appends the clicked button's content; a sender that is not a Button is ignored.
            Button numberBtn = sender as Button;
            if (numberBtn != null)
                password.Password += numberBtn.Content.ToString();
        }

        /// <summary>
        /// Async void as an event handler, so Task.Delay frees the UI thread between OpenLight and
        /// CloseLight.
        /// </summary>
        private async void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (password.Password != "3686")
            {
                Close();
                return;
            }

            Application.Current.Dispatcher.Invoke(() => Info.Text = "Flash gönderiliyor");
            // The light is held on for 2 seconds without blocking the UI thread, so the sending
            // message is shown meanwhile.
            MainViewModel.Instance.OpenLight();
            await Task.Delay(2000);
            MainViewModel.Instance.CloseLight();
            Application.Current.Dispatcher.Invoke(() => Info.Text = "Flash gönderildi");
        }

        /// <summary>
        /// Runs synchronously on the UI thread. If both printers report success, the Kodak count
        /// overwrites the DNP message, so only one count stays visible.
        /// </summary>
        private void printerButton_Click(object sender, RoutedEventArgs e)
        {
            if (password.Password != "3686")
            {
                Close();
                return;
            }

            Application.Current.Dispatcher.Invoke(() => Info.Text = "Kağıt sayısı kontrol ediliyor");
            var dnpResult = DnpHandler.Check();
            var kodakResult = KodakHandler.Check();
            PrinterStatus.IsActive = dnpResult.Success || kodakResult.Success;
            if (dnpResult.Success)
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Kağıt sayısı: " + dnpResult.Count);

            if (kodakResult.Success)
                Application.Current.Dispatcher.Invoke(() => Info.Text = "Kağıt sayısı: " + kodakResult.Count);
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (password.Password != "3686")
            {
                Close();
                return;
            }

            // Environment.Exit ends the process immediately with code 0, without closing windows
            // first.
            Environment.Exit(0);
        }
    }
}

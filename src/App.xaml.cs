using System.Windows;
using RalveRel.Handlers;
using RalveRel.View;
using RalveRel.ViewModel;

namespace RalveRel
{
    /// <summary>
    /// The program's start: loads the device, makes the menu the current page and opens BootPopup,
    /// which goes on to first-run registration or to InitializePopup and MainPage.
    /// </summary>
    public partial class App : Application
    {
        [LogAspect]
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            LoadDevice();
            MainViewModel.Instance.Navigations.Push(new MenuPage());
            MainViewModel.Instance.CurrentPage = MainViewModel.Instance.Navigations.Peek();
            BootPopup boot = new BootPopup();
            boot.Show();
        }

        /// <summary>
        /// Builds the device from the local database (synced first when the central one is
        /// reachable) and, when a device is known, records this boot and the running version.
        /// </summary>
        [LogAspect]
        public static void LoadDevice()
        {
            MainViewModel.Instance.Device = DeviceHandler.GetDevice();
            if (MainViewModel.Instance.Device != null)
            {
                DeviceHandler.AddBoot(MainViewModel.Instance.Device.Id, "APP");
                DeviceHandler.UpdateVersion(MainViewModel.Instance.Device);
                DeviceHandler.UpdateDevice(MainViewModel.Instance.Device);
            }
        }
    }
}

/*
 * Runs the kiosk's main window, bound to the shared MainViewModel instance, with a one-second
 * timer that calls RemainTimeTick. Three left clicks on the grid open the settings popup as a
 * modal dialog. While it is open the background is blurred and the countdown is paused. When it
 * closes, the countdown resumes unless the current page is a MenuPage.
 */
using RalveRel.Handlers;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace RalveRel.View
{
    /// <summary>
    /// MainPage.xaml etkileşim mantığı
    /// </summary>
    public partial class MainPage : Window
    {
        /// <summary>
        /// Counts clicks with no time limit, so any three clicks, however far apart, open settings;
        /// it is reset only after the popup closes.
        /// </summary>
        private int ClickCount { get; set; } = 0;

        public MainPage()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;

            // The session countdown ticks once a second for as long as the kiosk runs.
            DispatcherTimer remainTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            remainTimer.Tick += (s, e) => MainViewModel.Instance.RemainTimeTick();
            remainTimer.Start();
        }

        [LogAspect]
        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ClickCount++;
            if (ClickCount >= 3)
            {
                MainViewModel.Instance.BlurRadius = 10;
                MainViewModel.Instance.IsRemainTimeEnable = false;
                SettingsPopup popup = new SettingsPopup();
                // ShowDialog blocks until the popup closes, so the blur is removed and the
                // countdown flag is set only afterwards.
                popup.ShowDialog();
                MainViewModel.Instance.BlurRadius = 0;

                if (MainViewModel.Instance.CurrentPage is MenuPage)
                    MainViewModel.Instance.IsRemainTimeEnable = false;
                else
                    MainViewModel.Instance.IsRemainTimeEnable = true;

                ClickCount = 0;
            }
        }
    }
}

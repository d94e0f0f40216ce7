/*
 * Shows the menu page, bound to the shared MainViewModel, and auto-rotates the radio-station
 * carousel when the user is idle. A 3-second DispatcherTimer checks MainViewModel.LastClick and
 * rotates left once at least 10 seconds have passed since the last click. The two arrow images
 * rotate the carousel by hand and reset LastClick, and the border click only resets it. The timer
 * is stopped when the page unloads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RalveRel.Enums;
using RalveRel.Models;
using RalveRel.Utilities;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage : Page
    {
        private DispatcherTimer timer;

        /// <summary>
        /// MenuPage
        /// </summary>
        public MenuPage()
        {
            InitializeComponent();

            //Set Data Context
            DataContext = MainViewModel.Instance;

            //Radio Stations
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };
            timer.Tick += Timer_Tick;
            timer.Start();
        }

        /// <summary>
        /// Timer_Tick
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            // With ticks every 3 seconds, rotation resumes between 10 and 13 seconds after a
            // click. For example, a click 12 seconds ago rotates on this tick, and one 7 seconds
            // ago does not.
            if ((DateTime.Now - MainViewModel.Instance.LastClick).TotalSeconds >= 10)
                _carouselDABRadioStations.RotateLeft();
        }

        /// <summary>
        /// Page_Unloaded
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // This stops the timer so it no longer rotates the carousel once the page has left the
            // visual tree.
            if (timer != null && timer.IsEnabled) timer.Stop();
        }

        /// <summary>
        /// Image_MouseLeftButtonUp
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK, "TR");
            _carouselDABRadioStations.RotateRight();
            // Updating LastClick here delays the timer's auto-rotation for another 10 seconds.
            MainViewModel.Instance.LastClick = DateTime.Now;
        }

        /// <summary>
        /// Image_MouseLeftButtonUp_1
        /// </summary>
        private void Image_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK, "TR");
            _carouselDABRadioStations.RotateLeft();
            MainViewModel.Instance.LastClick = DateTime.Now;
        }

        /// <summary>
        /// Border_MouseLeftButtonUp
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainViewModel.Instance.LastClick = DateTime.Now;
        }
    }
}

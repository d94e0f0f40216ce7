/*
 * Lets the user choose the source country from buttons whose Tag holds a CountryModel. The choice
 * is written to MainViewModel.Instance.Source, RemainTime is reset to 120, and the window closes.
 * On load a 15-second DispatcherTimer starts, and it closes the popup if nothing is chosen.
 * Window_Closed stops that timer whichever way the window was closed.
 */
#region << Using >>
using RalveRel.Enums;
using RalveRel.Models;
using RalveRel.Utilities;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
#endregion

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for BiometricSourcePopup.xaml
    /// </summary>
    public partial class BiometricSourcePopup : Window
    {
        #region << Private Properties >>
        /// <summary>
        /// Set up in Window_Loaded with a 15-second interval and stopped in Window_Closed.
        /// </summary>
        private DispatcherTimer Timer { get; set; }
        #endregion

        #region << Constructor >>
        public BiometricSourcePopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
        #endregion

        #region << BUTTON - CLICK >>
        /// <summary>
        /// BUTTON - CLICK
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button s = sender as Button;
            // Only a button whose Tag is a CountryModel changes the source; other clicks do
            // nothing.
            if (s is not null && s.Tag is CountryModel model)
            {
                Player.Play(SOUND_TYPE.CLICK, "TR");
                MainViewModel.Instance.Source = model;
                MainViewModel.Instance.RemainTime = 120;
                // Closing here also runs Window_Closed, which stops the timer.
                this.Close();
            }
        }
        #endregion

        #region << On Manipulation Boundary Feedback >>
        /// <summary>
        /// On Manipulation Boundary Feedback
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            // Handled so WPF does not move the window when a touch pan runs past the end of
            // scrollable content.
            e.Handled = true;
        }
        #endregion

        #region << Window - Loaded >>
        /// <summary>
        /// Window - Loaded
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }
        #endregion

        #region << Timer - Tick >>
        /// <summary>
        /// Timer - Tick
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }
        #endregion

        #region << Window - Closed >>
        /// <summary>
        /// Window - Closed
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }
        #endregion
    }
}

/*
 * Shows a printer popup window bound to the shared view model that dismisses itself on a timer.
 * The timer is created when the window loads, and its tick closes the window.
 */
using RalveRel.Handlers;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace RalveRel.View
{
    /// <summary>
    /// PrinterPopup.xaml etkileşim mantığı
    /// </summary>
    public partial class PrinterPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public PrinterPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup closes itself 15 seconds after loading. Until Closed stops the timer, it
            // keeps ticking.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Closing here ends in Window_Closed, which stops the timer, so the popup closes only
            // once.
            Close();
        }

        [LogAspect]
        private void Window_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }
    }
}

/*
 * Shows the POS payment page, bound to the shared view model. The back and discount buttons are
 * hidden for five seconds after each load and then shown. A timer created in Loaded stops itself
 * on its first tick, so it fires once. Unloaded also stops it, in case the page goes away first.
 */
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalveRel.View
{
    /// <summary>
    /// PosPage.xaml etkileşim mantığı
    /// </summary>
    public partial class PosPage : Page
    {
        private DispatcherTimer Timer { get; set; }

        public PosPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            backButton.Visibility = Visibility.Hidden;
            discountButton.Visibility = Visibility.Hidden;
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the reveal one-shot instead of repeating every five seconds.
            Timer.Stop();
            backButton.Visibility = Visibility.Visible;
            discountButton.Visibility = Visibility.Visible;
        }

        [LogAspect]
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            // Keeps a pending tick from touching the buttons after the page has left.
            Timer.Stop();
        }
    }
}

using RalveRel.Handlers;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace RalveRel.View
{
    /// <summary>
    /// AbortPaymentPopup.xaml etkileşim mantığı.
    /// Shown after a declined card payment. It closes itself 5 seconds after loading.
    /// </summary>
    public partial class AbortPaymentPopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public AbortPaymentPopup()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup closes itself 5 seconds after loading. Until Closed stops the timer, it
            // keeps ticking.
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
        }

        [LogAspect]
        private void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }

        [LogAspect]
        private void Window_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }
    }
}

/*
 * Reads a barcode typed into BarcodeTxt and passes it to the shared MainViewModel when Return is
 * pressed. Loading focuses the box and hides the back button, and a timer shows the button again
 * after five seconds. Unloading stops that timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using RalveRel.Handlers;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// DiscountPage.xaml etkileşim mantığı
    /// </summary>
    public partial class DiscountPage : Page
    {
        private DispatcherTimer Timer { get; set; }
        public DiscountPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }
        [LogAspect]
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Focusing the box at load sends input to it without a tap first.
            BarcodeTxt.Focus();
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(5);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            backButton.Visibility = Visibility.Hidden;
            
        }
        [LogAspect]
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }
        [LogAspect]
        void Timer_Tick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes the timer fire only once.
            Timer.Stop();
            backButton.Visibility = Visibility.Visible;
        }

        [LogAspect]
        private void BarcodeTxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // If the view model has no Barcode object, the text is dropped, but Return is
                // still marked handled.
                if (MainViewModel.Instance.Barcode != null)
                {
                    MainViewModel.Instance.Barcode.Barcode = BarcodeTxt.Text;
                    MainViewModel.Instance.BarcodeKeyPressEnter();
                }
                e.Handled = true;
            }
        }
    }
}

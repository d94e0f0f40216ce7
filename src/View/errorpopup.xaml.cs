/*
 * Shows an error message in a window that closes itself after a number of seconds given by the
 * caller. The constructor fills in the text, a support phone number and a QR image from
 * ImageHandler that carries the device name. Window_Loaded starts the countdown, and Window_Closed
 * stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using RalveRel.Handlers;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// ErrorPopup.xaml etkileşim mantığı
    /// </summary>
    public partial class ErrorPopup : Window
    {
        private DispatcherTimer Timer { get; set; }
        private int Second { get; set; }

        public ErrorPopup(string info,int second)
        {
            InitializeComponent();
            InfoText.Text = info;
            Second = second;
            WhatsAppQR.Source = Handlers.ImageHandler.GenerateWhatsAppQR("9005550000000",
                "Merhaba, " + MainViewModel.Instance.Device.DeviceName +
                " kabininden size ulaşıyorum, desteğe ihtiyacım var. Yardımcı olur musunuz?");
            
            PhoneNumber.Text = "+90 0555 000 00 00";
        }
        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            // With a second value of 5, the window closes five seconds after loading, because
            // Timer_Tick calls Close on the first tick.
            Timer.Interval = TimeSpan.FromSeconds(Second);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            
        }
        [LogAspect]
        private void Window_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }
        [LogAspect]
        void Timer_Tick(object sender, EventArgs e)
        {
            Close();
        }
    }
}

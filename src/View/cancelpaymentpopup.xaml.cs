/*
 * Asks the user to confirm cancelling the payment, with the window bound to the shared
 * MainViewModel. Loading shows the question and both buttons and starts a 15-second timer.
 * Confirming, or letting the timer run out, shows a wait message, hides the buttons and closes the
 * window five seconds later with DialogResult true. Declining returns false at once.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using RalveRel.Handlers;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// CancelPaymentPopup.xaml etkileşim mantığı
    /// </summary>
    public partial class CancelPaymentPopup : Window
    {
        /// <summary>
        /// Created in Window_Loaded, so it is null until the window has loaded. Window_Closed stops
        /// it so that a pending tick cannot fire after the window is gone.
        /// </summary>
        private DispatcherTimer Timer { get; set; }
        public CancelPaymentPopup()
        {
            InitializeComponent();
            
            this.DataContext = MainViewModel.Instance;
        }
        [LogAspect]
        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Utilities.Player.Play(Enums.SOUND_TYPE.CLICK, "TR");
            // Stopping the timer first keeps Timer_Tick from starting a second delayed close.
            Timer.Stop();
            infoText.Text = "İşleminiz iptal ediliyor, lütfen bekleyin.";
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;
            // The five-second wait runs on a pool thread so the UI stays responsive and shows the
            // message. DialogResult and Close are posted back to the dispatcher because only the
            // UI thread may touch the window.
            Task.Run(() =>
            {
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });
        }

        [LogAspect]
        private void Border_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            Utilities.Player.Play(Enums.SOUND_TYPE.CLICK, "TR");
            // Setting DialogResult on a window opened with ShowDialog also closes it.
            DialogResult = false;
        }
        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            infoText.Text = "İşlemi iptal etmeniz durumunda para iadesi yapılmayacaktır, onaylıyor musunuz?";
            yesButton.Visibility = Visibility.Visible;
            noButton.Visibility = Visibility.Visible;
            
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
            Timer.Tick += Timer_Tick;
            Timer.Start();
            
        }
        [LogAspect]
        void Timer_Tick(object sender, EventArgs e)
        {
            infoText.Text = "İşleminiz iptal ediliyor, lütfen bekleyin.";
            yesButton.Visibility = Visibility.Hidden;
            noButton.Visibility = Visibility.Hidden;
            // Unlike the confirm handler, the timeout path also calls StopPos on the view model
            // before closing.
            MainViewModel.Instance.StopPos();
            Task.Run(() =>
            {
                Task.Delay(5000).Wait();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DialogResult = true;
                    Close();
                }));
            });

        }

        [LogAspect]
        private void Window_Closed(object sender, EventArgs e)
        {
            Timer.Stop();
        }
    }
}

/*
 * Shows a session-time warning popup bound to the shared view model. A tap on the grid plays a
 * click sound, sets RemainTime back to 120 and closes the popup. If nobody taps, a timer started
 * on load closes it after 15 seconds and leaves RemainTime unchanged.
 */
using RalveRel.Enums;
using RalveRel.Handlers;
using RalveRel.Utilities;
using RalveRel.ViewModel;
using System;
using System.Windows;
using System.Windows.Threading;

namespace RalveRel.View
{
    /// <summary>
    /// RemainTimePopup.xaml etkileşim mantığı
    /// </summary>
    public partial class RemainTimePopup : Window
    {
        private DispatcherTimer Timer { get; set; }

        public RemainTimePopup()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }

        [LogAspect]
        private void Grid_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Player.Play(SOUND_TYPE.CLICK, "TR");
            // Only this tap path restores RemainTime; closing by timeout does not touch it.
            MainViewModel.Instance.RemainTime = 120;
            Close();
        }

        [LogAspect]
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Timer = new DispatcherTimer();
            Timer.Interval = TimeSpan.FromSeconds(15);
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
            // Runs after either closing path, so the timer never fires on a closed window.
            Timer.Stop();
        }
    }
}

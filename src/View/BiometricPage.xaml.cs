/*
 * Shows the biometric page bound to the shared MainViewModel singleton. It swallows WPF's
 * manipulation boundary feedback so touch panning past the end of a scrollable area does not shift
 * the window.
 */
#region << Using >>
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalveRel.ViewModel;
#endregion

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for BiometricPage.xaml
    /// </summary>
    public partial class BiometricPage : Page
    {
        public BiometricPage()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }
        #region << On Manipulation Boundary Feedback >>
        /// <summary>
        /// On Manipulation Boundary Feedback
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
        #endregion
    }
}

/*
 * Shows the camera page with the shared MainViewModel singleton as its binding source. It marks
 * manipulation boundary feedback handled so that touch panning past the edge of scrollable content
 * does not shift the window.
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
    /// Interaction logic for CameraPage.xaml
    /// </summary>
    public partial class CameraPage : Page
    {    
        #region << Constructor >>
        public CameraPage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
        #endregion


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

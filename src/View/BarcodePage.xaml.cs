#region << Using >>
using System.Windows;
using System.Windows.Controls;
using RalveRel.ViewModel;
#endregion

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for BarcodePage.xaml
    /// </summary>
    public partial class BarcodePage : Page
    {
        #region << Constructor >>
        public BarcodePage()
        {
            InitializeComponent();
            DataContext = MainViewModel.Instance;
        }
        #endregion


        #region << PAGE - LOADED >>
        /// <summary>
        /// PAGE - LOADED
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is set on Loaded, not in the constructor, because the text box can only take
            // keyboard focus once it is in the visual tree.
            BarcodeTxt.Focus();
        }
        #endregion
    }
}

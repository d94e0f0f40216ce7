#region << Using >>
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalveRel.Handlers;
using RalveRel.Models;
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


        #region << BARCODE - KEY DOWN >>
        /// <summary>
        /// BARCODE - KEY DOWN
        /// </summary>
        [LogAspect]
        private void BarcodeTxt_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The scanner ends the voucher code with Return. No BarcodeModel exists on this
                // page, so the view model gets a fresh one holding the scanned text to check.
                MainViewModel.Instance.Barcode = new BarcodeModel { Barcode = BarcodeTxt.Text };
                MainViewModel.Instance.BarcodeKeyPressEnter();
                e.Handled = true;
            }
        }
        #endregion
    }
}

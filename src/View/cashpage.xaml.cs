/*
 * Loads the page's markup and binds it to the shared MainViewModel instance, adding no behaviour
 * of its own.
 */
using System.Windows;
using System.Windows.Controls;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// CashPage.xaml etkileşim mantığı
    /// </summary>
    public partial class CashPage : Page
    {
        public CashPage()
        {
            InitializeComponent();
            this.DataContext = MainViewModel.Instance;
        }
    }
}

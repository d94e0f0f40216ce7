/*
 * Displays the QR page, which only loads its XAML and binds it to the shared MainViewModel
 * instance.
 */
using RalveRel.Handlers;
using RalveRel.Models;
using RalveRel.ViewModel;
using System.Windows.Controls;

namespace RalveRel.View
{
    /// <summary>
    /// QRPage.xaml etkileşim mantığı
    /// </summary>
    public partial class QRPage : Page
    {
        public QRPage()
        {
            InitializeComponent();

            DataContext = MainViewModel.Instance;
        }
    }
}

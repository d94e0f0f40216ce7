using System.Windows.Controls;
using RalveRel.ViewModel;

namespace RalveRel.View
{
    /// <summary>
    /// Interaction logic for PaymentPage.xaml
    /// </summary>
    public partial class PaymentPage : Page
    {
        /// <summary>
        /// PaymentPage
        /// </summary>
        public PaymentPage()
        {
            InitializeComponent();

            //Set Data Context
            DataContext = MainViewModel.Instance;
        }
    }
}

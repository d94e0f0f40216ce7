using RalveRel.Base;

namespace RalveRel.Models
{
    /// <summary>
    /// A discount code: the typed text and, once checked, its row of TB_BARCODE.
    /// </summary>
    public class BarcodeModel : ViewModelBase
    {
        public int Id { get; set; }
        public int Discount { get; set; }
        public int IsActive { get; set; }
        private string _barcode = string.Empty;
        public string Barcode
        {
            get { return _barcode; }
            set { _barcode = value; OnPropertyChanged(nameof(Barcode)); }
        }
    }
}

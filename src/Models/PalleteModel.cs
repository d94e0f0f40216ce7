using RalveRel.Base;

namespace RalveRel.Models
{
    /// <summary>
    /// A colour pair of a menu, read from colors.txt.
    /// </summary>
    public class PalleteModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Background { get; set; }
        public string Foreground { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}

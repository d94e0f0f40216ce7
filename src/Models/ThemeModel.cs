using RalveRel.Base;

namespace RalveRel.Models
{
    /// <summary>
    /// A theme of a menu: the preview shown and the print file used as background.
    /// </summary>
    public class ThemeModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Preview { get; set; }
        public string Print { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}

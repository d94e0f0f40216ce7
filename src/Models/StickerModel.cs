/*
 * A selectable sticker entry. Only IsSelected raises PropertyChanged, so a view follows selection
 * but not later Index or Sticker changes.
 */
using RalveRel.Base;

namespace RalveRel.Models
{
    /// <summary>
    /// A sticker of a menu.
    /// </summary>
    public class StickerModel : ViewModelBase
    {
        public int Index { get; set; }
        public string Sticker { get; set; }
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }
    }
}

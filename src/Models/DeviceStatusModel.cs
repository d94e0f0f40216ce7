using RalveRel.Base;

namespace RalveRel.Models
{
    /// <summary>
    /// A device's state on the service panel: Icon shows the green image while IsActive is on,
    /// the red one otherwise.
    /// </summary>
    public class DeviceStatusModel : ViewModelBase
    {
        private readonly string _activeIcon;
        private readonly string _inactiveIcon;

        public DeviceStatusModel(string activeIcon, string inactiveIcon)
        {
            _activeIcon = activeIcon;
            _inactiveIcon = inactiveIcon;
        }

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; OnPropertyChanged(nameof(IsActive)); OnPropertyChanged(nameof(Icon)); }
        }

        public string Icon => "/Resources/Images/Settings/" + (IsActive ? _activeIcon : _inactiveIcon);
    }
}

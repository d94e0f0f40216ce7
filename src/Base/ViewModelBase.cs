using System.ComponentModel;

namespace RalveRel.Base
{
    /// <summary>
    /// Base of the view model and of the models a view shows while the code changes them.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Base of every view model: change notification by property name, and the display name that a
 * window shows as its title.
 */
using System.ComponentModel;

namespace TransferUI.ViewModel
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private string _displayName;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 窗口标题
        /// </summary>
        public virtual string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

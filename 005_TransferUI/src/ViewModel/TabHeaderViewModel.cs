/*
 * Holds the state bound to one tab header: device identity and name, header images, close-button
 * visibility, selection state, and the click and close commands. Most setters raise change
 * notification through ViewModelBase's OnPropertyChanged. DeviceIdentity, IsNoConnect and
 * IsiTunesLib are plain stores, so a bound view is not told when they change. The commands are
 * assigned from outside; this class never creates them.
 */
using System.Windows.Input;
using System.Windows;

namespace TransferUI.ViewModel
{
    public class TabHeaderViewModel : ViewModelBase
    {
        private string _deviceIdentity;
        private bool _isNoConnect;
        private string _deviceImgPath;
        /// <summary>
        /// This path starts as an empty string, while DeviceImgPath starts as null.
        /// </summary>
        private string _deviceSelImgPath = "";
        private string _deviceName;
        /// <summary>
        /// Until it is set, this holds Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _isExitVisible;
        private bool _isSelectTab;
        private bool _isiTunesLib;
        private ICommand _clickTabCommand;
        private ICommand _closeTabCommand;

        public TabHeaderViewModel()
        {
        }

        public string DeviceIdentity
        {
            get { return _deviceIdentity; }
            set { _deviceIdentity = value; }
        }
        public bool IsNoConnect
        {
            get { return _isNoConnect; }
            set { _isNoConnect = value; }
        }
        public string DeviceImgPath
        {
            get { return _deviceImgPath; }
            set 
            { 
                _deviceImgPath = value;
                OnPropertyChanged("DeviceImgPath");
            }
        }
        public string DeviceSelImgPath
        {
            get { return _deviceSelImgPath; }
            set
            {
                _deviceSelImgPath = value;
                OnPropertyChanged("DeviceSelImgPath");
            }
        }
        public string DeviceName
        {
            get { return _deviceName; }
            set 
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        public Visibility IsExitVisible
        {
            get { return _isExitVisible; }
            set 
            {
                _isExitVisible = value;
                OnPropertyChanged("IsExitVisible");
            }
        }

        public bool IsSelectTab
        {
            get { return _isSelectTab; }
            set
            {
                _isSelectTab = value;

                OnPropertyChanged("IsSelectTab");
            }
        }

        public bool IsiTunesLib
        {
            get { return _isiTunesLib; }
            set { _isiTunesLib = value; }
        }

        #region Command
        /// <summary>
        /// Both command slots raise notification when set, so a command assigned after the header
        /// is shown still reaches its binding; until then they are null.
        /// </summary>
        public ICommand ClickTabCommand
        {
            get { return _clickTabCommand; }
            set
            {
                _clickTabCommand = value;
                OnPropertyChanged("ClickTabCommand");
            }
        }

        public ICommand CloseTabCommand
        {
            get { return _closeTabCommand; }
            set
            {
                _closeTabCommand = value;
                OnPropertyChanged("CloseTabCommand");
            }
        }
        #endregion
    }
}

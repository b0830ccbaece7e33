/*
 * The panel shown while no device is ready: a prompt that follows the connection state (no device,
 * connecting, preparing the data, loading the view), and whether the busy animation shows.
 */
using System.Windows;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    public class NoConnectViewModel : ViewModelBase
    {
        private string _connectPrompt;
        private Visibility _loadingVisibility = Visibility.Collapsed;

        public NoConnectViewModel()
        {
            updateConnectPrompt(DeviceConnectType.noconnect);
        }

        public string ConnectPrompt
        {
            get { return _connectPrompt; }
            set
            {
                _connectPrompt = value;
                OnPropertyChanged("ConnectPrompt");
            }
        }

        public Visibility LoadingVisibility
        {
            get { return _loadingVisibility; }
            set
            {
                _loadingVisibility = value;
                OnPropertyChanged("LoadingVisibility");
            }
        }

        /// <summary>
        /// 按连接状态更新提示
        /// </summary>
        public void updateConnectPrompt(DeviceConnectType connectType)
        {
            switch (connectType)
            {
                case DeviceConnectType.connecting:
                    ConnectPrompt = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Connecting");
                    break;
                case DeviceConnectType.preparedate:
                    ConnectPrompt = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Preparedate");
                    break;
                case DeviceConnectType.loadingview:
                    ConnectPrompt = LanguageResManager.GetResourceValue("MSG_Loading");
                    break;
                default:
                    ConnectPrompt = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Noconnect");
                    break;
            }
            LoadingVisibility = connectType == DeviceConnectType.noconnect ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

/*
 * One app of the device's app list: the entry ApplicationManager read, and the figures the list
 * shows (key, name, sizes, version, icon). The figures start as the entry's; the icon is set by
 * whoever reads it from the device.
 */
using System.Windows.Media.Imaging;
using GarviVo.Applications;

namespace TransferUI.ViewModel
{
    public class ApplicationDetailViewModel : ListItemViewModelBase
    {
        /// <summary>
        /// 应用的原始信息，导出、删除等操作用它
        /// </summary>
        public ApplicationEntry _applicationEntry;

        private string _appKey;
        private string _appName;
        private long _appSize;
        private long _documentSize;
        private string _version;
        private BitmapSource _appIcon;

        public ApplicationDetailViewModel(ApplicationEntry appItem)
        {
            _applicationEntry = appItem;
            _appKey = appItem.AppKey;
            _appName = appItem.AppName;
            _appSize = appItem.AppSize;
            _documentSize = appItem.DocumentSize;
            _version = appItem.Version;
        }

        public string AppKey
        {
            get { return _appKey; }
            set { _appKey = value; OnPropertyChanged("AppKey"); }
        }

        public string AppName
        {
            get { return _appName; }
            set { _appName = value; OnPropertyChanged("AppName"); }
        }

        public long AppSize
        {
            get { return _appSize; }
            set { _appSize = value; OnPropertyChanged("AppSize"); }
        }

        public long DocumentSize
        {
            get { return _documentSize; }
            set { _documentSize = value; OnPropertyChanged("DocumentSize"); }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; OnPropertyChanged("Version"); }
        }

        public BitmapSource AppIcon
        {
            get { return _appIcon; }
            set { _appIcon = value; OnPropertyChanged("AppIcon"); }
        }
    }
}

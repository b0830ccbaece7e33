/*
 * Holds one row of the target-device picker. It carries a selection flag, the display name, the
 * identity used to look the device up, an icon path and a free-space text, and each property
 * raises PropertyChanged when set.
 */
namespace TransferUI.ViewModel
{
    /// <summary>
    /// 用于转到路径选择框里面的每个设备的ViewModel
    /// </summary>
    public class ToDeviceSelectDetailViewModel:ViewModelBase
    {
        #region 设备是否被选中
        /// <summary>
        /// Set by ToDeviceSelectViewModel, which preselects the first row, clears other rows
        /// through ClearSelectDevices and takes the first selected row on OK.
        /// </summary>
        private bool _isSelected;
        /// <summary>
        /// 设备是否被选中
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set 
            { 
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        #endregion

        #region 设备的名称
        /// <summary>
        /// Filled with the device name, followed by a localized free-space label and the formatted
        /// available size.
        /// </summary>
        private string _deviceName;
        /// <summary>
        /// 设备的名称
        /// </summary>
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }
        #endregion

        #region 设备的唯一标识
        /// <summary>
        /// The CIPodManager key of the device, copied to SelectDeviceIdentity when this row is
        /// confirmed.
        /// </summary>
        private string _deviceIdentity;
        /// <summary>
        /// 设备的唯一标识
        /// </summary>
        public string DeviceIdentity
        {
            get { return _deviceIdentity; }
            set
            {
                _deviceIdentity = value;
                OnPropertyChanged("DeviceIdentity");
            }
        }
        #endregion

        #region 设备的图片路径
        private string _deviceIconPath;
        /// <summary>
        /// 设备的图片路径
        /// </summary>
        public string DeviceIconPath
        {
            get { return _deviceIconPath; }
            set
            {
                _deviceIconPath = value;
                OnPropertyChanged("DeviceIconPath");
            }
        }
        #endregion
        #region 第二个
        private string _deviceFree;
        /// <summary>
        /// 设备的剩余空间
        /// </summary>
        public string DeviceFree
        {
            get { return _deviceFree; }
            set
            {
                _deviceFree = value;
                OnPropertyChanged("DeviceFree");
            }
        }
        #endregion
    }
}

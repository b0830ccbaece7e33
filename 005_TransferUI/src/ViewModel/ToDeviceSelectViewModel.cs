/*
 * Drives the window that asks which connected device to transfer to. The constructor turns a list
 * of device identities into rows, skipping identities CIPodManager returns no device for, and
 * preselects the first row. OK records the first selected row in IsToDevice and
 * SelectDeviceIdentity and closes the window. Cancel closes it with IsToDevice false. The view
 * model keeps the window so either command can close it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GarviVo.CPod;
using GarviVo.IPodDevice.FileSystems;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// 用于选择转到路径的选择框的ViewModel
    /// </summary>
    public class ToDeviceSelectViewModel : ViewModelBase
    {
        #region 设备列表的集合
        /// <summary>
        /// One row per identity that resolved to a device, in the order of the identity list passed
        /// to the constructor.
        /// </summary>
        private ObservableCollection<ToDeviceSelectDetailViewModel> _devicesCollection;
        /// <summary>
        /// 设备列表的集合
        /// </summary>
        public ObservableCollection<ToDeviceSelectDetailViewModel> DevicesCollection
        {
            get { return _devicesCollection; }
            set
            {
                _devicesCollection = value;
                OnPropertyChanged("DevicesCollection");
            }
        }

        #endregion

        #region 后台的属性定义
        /// <summary>
        /// 是否有两个及以上的设备
        /// </summary>
        public bool IsTwoDevices = false;
        //窗口对象
        private ToDeviceWindow _toDeviceWindow;
        /// <summary>
        /// 是否有选择了转到设备，如果为False表示用户没有选择转移路径
        /// </summary>
        public bool IsToDevice = false;
        //选中的设备的IDentity
        public string SelectDeviceIdentity = "";
        #endregion


        #region OK命令
        private ICommand _oKCommand;
        /// <summary>
        /// OK命令
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                // Each read builds a new, always executable RelayCommand that calls
                // DefiniteToDevice.
                return new RelayCommand(param => this.DefiniteToDevice());
            }
            set { _oKCommand = value; OnPropertyChanged("OKCommand"); }
        }
        #endregion

        #region 取消命令
        private ICommand _cancelCommand;
        /// <summary>
        /// 取消命令
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                // Each read builds a new command that calls CancelWindow.
                return new RelayCommand(param => this.CancelWindow());
            }
            set { _cancelCommand = value; OnPropertyChanged("CancelCommand"); }
        }
        #endregion

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ToDeviceSelectViewModel(List<string> DevicesIdentityList,ToDeviceWindow todevicewindow)
        {
            // Kept so that OK and Cancel can close the window; when it is null, those commands
            // only update the fields.
            _toDeviceWindow = todevicewindow;
            //1. 创建设备集合
            if (this.DevicesCollection == null)
            {
                // Created before CreateDevieceList, which adds rows without testing the collection
                // for null.
                this.DevicesCollection = new ObservableCollection<ToDeviceSelectDetailViewModel>();
            }
            //2. 根据设备的identity的集合来创建设备集合
            CreateDevieceList(DevicesIdentityList);
        }
        #endregion

        #region 根据设备的identity的集合来创建设备集合
        /// <summary>
        /// 根据设备的identity的集合来创建设备集合
        /// </summary>
        private void CreateDevieceList(List<string> DevicesIdentityList)
        {
            // A null or empty identity list leaves the collection empty and IsTwoDevices false.
            if (DevicesIdentityList != null && DevicesIdentityList.Count > 0)
            {
                foreach (string Identity in DevicesIdentityList)
                {
                    //1. 根据设备的InDenity来创建Model类
                    GarviVo.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(Identity);
                    if (ipod != null)
                    {
                        ToDeviceSelectDetailViewModel model = new ToDeviceSelectDetailViewModel();
                        model.DeviceIdentity = Identity;
                        // For example, a device named "A" with a given available size becomes "A",
                        // then the localized free-space label, then the size text formatted by
                        // CommonTool.GetFileSizeString.
                        model.DeviceName = ipod.DeviceInfo.DeviceName + LanguageResManager.GetResourceValue("Message_ToDevice_FreeSpace") + CommonTool.GetFileSizeString(ipod.DeviceInfo.TotalDataAvailable, 2, true);
                        // iPhone and iPod share iphone1.png, iPad gets ipad1.png, and every other
                        // device type falls back to ipod1.png.
                        if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone || ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPod)
                        {
                            model.DeviceIconPath = "/Resources/Image/Common/iphone1.png";
                        }
                        else if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad)
                        {
                            model.DeviceIconPath = "/Resources/Image/Common/ipad1.png";
                        }
                        else
                        {
                            model.DeviceIconPath = "/Resources/Image/Common/ipod1.png";
                        }

                        //2. 把创建出来的类添加到集合中
                        this.DevicesCollection.Add(model);
                    }
                }
            }
            // IsTwoDevices becomes true as soon as one row exists, so a single device already sets
            // it; CheckSelDevies is the test that needs more than one row. The first row is
            // preselected so OK works without a click.
            if (this.DevicesCollection != null && this.DevicesCollection.Count > 0)
            {
                IsTwoDevices = true;
                this.DevicesCollection[0].IsSelected = true;
            }
            else
            {
                IsTwoDevices = false;
            }
        }
        #endregion

        #region 定义确定到哪个设备
        /// <summary>
        /// 定义确定到哪个设备
        /// </summary>
        private void DefiniteToDevice()
        {
            //如果设备的集合不为空，则遍历取得选中的设备
            if (this.DevicesCollection != null && this.DevicesCollection.Count > 0)
            {
                //取得选中的设备
                IEnumerable<ToDeviceSelectDetailViewModel> _newDevices = DevicesCollection.Where(d => d.IsSelected == true);
                // If no row is selected, the fields stay unchanged and the window stays open.
                if (_newDevices != null)
                {
                    if (_newDevices.Count() > 0)
                    {
                        // With several rows selected, the first in collection order is taken.
                        ToDeviceSelectDetailViewModel m = _newDevices.First();
                        if (m != null)
                        {
                            IsToDevice = true;
                            SelectDeviceIdentity = m.DeviceIdentity;
                            //1. 关闭窗口
                            if (this._toDeviceWindow!=null)
                            {
                                this._toDeviceWindow.Close();
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 取消窗口并清除存储的数据
        private void CancelWindow()
        {
            // SelectDeviceIdentity keeps any earlier value; only IsToDevice being false marks the
            // cancel.
            IsToDevice = false;
            if (this._toDeviceWindow != null)
            {
                this._toDeviceWindow.Close();
            }
        }
        #endregion

        #region 根据当前选择的设备的identity来判断其它非该identity的设备的选中状态全部为False
        /// <summary>
        /// Clears every row whose identity differs from the given one and leaves matching rows as
        /// they are. After a call, only rows with that identity can still be selected.
        /// </summary>
        public void ClearSelectDevices(string identify)
        {
            foreach (ToDeviceSelectDetailViewModel vm in DevicesCollection)
            {
                if (vm.DeviceIdentity != identify)
                {
                    vm.IsSelected = false;
                }
            }
        }
        #endregion	

        #region 检查当前是否有多于一个设备
        /// <summary>
        /// 检查当前是否有多于一个设备
        /// </summary>
        public bool CheckSelDevies()
        {
            // One or zero rows give false, and two or more give true.
            if (DevicesCollection.Count <= 1)
                return false;
            else
            {
                return true;
            }
        }
        #endregion
    }
}

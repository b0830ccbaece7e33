/*
 * Backs the ringtone conversion settings window for one device. Construction finds the device by
 * serial number, reads its ringtone config plist, and shows the saved start time and clip length
 * in the window's radio buttons. OK writes the chosen start time and length back through the same
 * plist class, records the check box state in IsDialogConfig and closes the window. Cancel only
 * closes it.
 */
using System.Windows.Input;
using TransferUI.View.Windows;
using GarviVo.Converter.DeviceConfig;
using GarviVo.CPod;
using GarviVo;

namespace TransferUI.ViewModel.WindowViewModel
{
    /// <summary>
    /// 铃声转换设置
    /// </summary>
    public class RingToneConfigViewModel : ViewModelBase
    {
        private RingToneConfigWindow _ringToneConfig;
        /// <summary>
        /// An empty serial number makes both loading and saving do nothing.
        /// </summary>
        private string _serialnumber = "";

        private double _startTime;
        /// <summary>
        /// Set here only to true, and only when MessageAgainCheck is ticked at the moment OK saves.
        /// </summary>
        public bool IsDialogConfig;
        private ICommand _okCommand;
        private ICommand _cancelCommand;

        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    SetRingToneConfig();
                });
            }
            set
            {
                _okCommand = value;
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand((param) =>
                {
                    CancelWindow();
                });
            }
            set { _cancelCommand = value; }
        }
     
        public double StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                base.OnPropertyChanged("StartTime");
            }
        }


        public RingToneConfigViewModel(RingToneConfigWindow ringToneConfig,string serialnumber)
        {
            _serialnumber = serialnumber;
            _ringToneConfig = ringToneConfig;
            // This runs inside the constructor and touches the window's named radio buttons, so
            // the window must have created its controls before it builds this view model.
            GetRingToneConfig();
        }

        private void GetRingToneConfig()
        {
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
                if (ipod!=null)
                {
                    RingtoneConfigPlist config = new RingtoneConfigPlist(ipod);
                    StartTime = config.StartSecond;
                    // Sec25 selects the text tone radio, Sec40 the ringtone radio, and any other
                    // saved size the original radio.
                    if (config.ConvertSize == RingtoneSizeEnum.Sec25)
                    {
                        _ringToneConfig.TextToneRadio.IsChecked = true;
                        _ringToneConfig.RingToneRadio.IsChecked = false;
                        _ringToneConfig.OriginalRadio.IsChecked = false;
                    }
                    else if (config.ConvertSize== RingtoneSizeEnum.Sec40)
                    {
                        _ringToneConfig.TextToneRadio.IsChecked = false;
                        _ringToneConfig.RingToneRadio.IsChecked = true;
                        _ringToneConfig.OriginalRadio.IsChecked = false;
                    }
                    else
                    {
                        _ringToneConfig.TextToneRadio.IsChecked = false;
                        _ringToneConfig.RingToneRadio.IsChecked = false;
                        _ringToneConfig.OriginalRadio.IsChecked = true;
                    }
                }
            }
        }

        private void SetRingToneConfig()
        {
            IPod ipod = null;
            if (!string.IsNullOrEmpty(_serialnumber))
            {
                ipod = CIPodManager.getInstence().GetCIPodByKey(_serialnumber);
                if (ipod!=null)
                {
                   RingtoneConfigPlist config = new RingtoneConfigPlist(ipod);
                   RingtoneSizeEnum size=RingtoneSizeEnum.Sec40;

                   // The initial Sec40 is always overwritten: text tone gives Sec25, ringtone
                   // gives Sec40, and neither checked gives SecRest. Using .Value requires each
                   // IsChecked to be non-null.
                   if (_ringToneConfig.TextToneRadio.IsChecked.Value)
                   {
                       size = RingtoneSizeEnum.Sec25;
                   }
                   else if (_ringToneConfig.RingToneRadio.IsChecked.Value)
                   {
                       size = RingtoneSizeEnum.Sec40;
                   }
                   else
                   {
                       size = RingtoneSizeEnum.SecRest;
                   }

                   config.CreateConfigFile(StartTime, size, false);

                   if (_ringToneConfig.MessageAgainCheck.IsChecked.Value)
                   {
                       IsDialogConfig = true;
                   }
                   // The window closes only when the device was found and the config file was
                   // written; if the device is gone, OK leaves the window open and saves nothing.
                   _ringToneConfig.Close();
               }
            }
            
        }

        private void CancelWindow()
        {
            // Cancel closes the window without writing any config or changing IsDialogConfig.
            if (_ringToneConfig!=null)
            {
                _ringToneConfig.Close();
            }
        }

    }
}

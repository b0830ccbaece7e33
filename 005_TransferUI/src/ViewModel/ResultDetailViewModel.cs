/*
 * Holds the figures and commands that a result-detail view binds to after a transfer: overall
 * success, skip and fail counts, per-category success and skip counts, a playlist count, a product
 * name and message text. Each count is a string that starts at "0", so the view shows it exactly
 * as given, without formatting. The text and count setters call OnPropertyChanged, inherited from
 * ViewModelBase, with the property's name so bound controls refresh. The IsAllSuccess and command
 * setters call nothing. The creator of the instance must fill in the values and assign the
 * commands, because the constructor sets none of them.
 */
using System.Windows.Input;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// Every notifying setter below relies on the OnPropertyChanged method inherited from
    /// ViewModelBase.
    /// </summary>
    public class ResultDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// 是否全部成功
        /// </summary>
        private bool _isAllSuccess;
        /// <summary>
        /// 详细信息
        /// </summary>
        private string _message = " Message";
        /// <summary>
        /// 成功文件的数量
        /// </summary>
        private string _successCount = "0";

        /// <summary>
        /// Message body text starts empty, while _message starts with a non-empty default.
        /// </summary>
        private string _messageContent = "";
        /// <summary>
        /// 播放列表的数量
        /// </summary>
        private string _playlistCount = "0";
        /// <summary>
        /// 失败文件的数量
        /// </summary>
        private string _failCount = "0";
        /// <summary>
        /// 跳过文件的数量
        /// </summary>
        private string _skippedCount = "0";
        /// <summary>
        /// 产品名
        /// </summary>
        private string _productName = "";

        /// <summary>
        /// The media, ringtone, iBook and app counts follow as success/skip pairs. Each starts at
        /// "0" and has a matching property that raises a change notification.
        /// </summary>
        private string _mediaSuccessCount = "0";

        private string _mediaSkipCount = "0";

        private string _ringToneSuccessCount = "0";

        private string _ringToneSkipCount = "0";

        private string _ibookSuccessCount = "0";

        private string _ibookSkipCount = "0";

        private string _aPPSuccessCount = "0";

        private string _appSkipCount = "0";

        /// <summary>
        /// Each command field stays null until it is assigned through its public setter. A control
        /// bound to a null command has nothing to run.
        /// </summary>
        private ICommand _successCommand;

        private ICommand _skipsCommand;

        private ICommand _showPlayListCommand;

        private ICommand _successOfMediaCommand;

        private ICommand _skipsOfMediaCommand;

        private ICommand _successOfRingToneCommand;

        private ICommand _skipsOfRingToneCommand;

        private ICommand _successOfiBookCommand;

        private ICommand _skipsOfiBookCommand;

        private ICommand _successOfAppCommand;

        private ICommand _skipsOfAppCommand;




        /// <summary>
        /// The constructor does no work: all state comes from the field initializers, and every
        /// command stays null until it is set.
        /// </summary>
        public ResultDetailViewModel()
        {
         
        }
        
        public string Message
        {
            get { return _message; }
            // The name passed to OnPropertyChanged is a string literal. If the property is renamed
            // and this string is not, bindings stop refreshing.
            set { _message = value; this.OnPropertyChanged("Message"); }
        }
        /// <summary>
        /// 是否全部成功
        /// </summary>
        public bool IsAllSuccess
        {
            get
            {
                return _isAllSuccess;
            }
            set
            {
                // Only the field changes and no OnPropertyChanged is raised, so a bound view does
                // not see a later change on its own.
                _isAllSuccess = value;
            }
        }

        public string SuccessCount
        {
            get { return _successCount; }
            // Stores whatever string it is given without checking that it is numeric. The view
            // shows the value exactly as set, so any formatting happens before assignment.
            set { _successCount = value; this.OnPropertyChanged("SuccessCount"); }
        }

        public string MessageContent
        {
            get { return _messageContent; }
            set { _messageContent = value; this.OnPropertyChanged("MessageContent"); }
        }
        /// <summary>
        /// 播放列表的数量
        /// </summary>
        public string PlaylistCount
        {
            get
            {
                return _playlistCount;
            }
            set
            {
                _playlistCount = value; this.OnPropertyChanged("PlaylistCount");
            }
        }
        /// <summary>
        /// 失败文件数量
        /// </summary>
        public string FailCount
        {
            get
            {
                return _failCount;
            }
            set
            {
                // There is no per-category fail count here: failures exist only as this overall
                // figure, unlike successes and skips.
                _failCount = value; this.OnPropertyChanged("FailCount");
            }
        }
        /// <summary>
        /// 跳过文件的数量
        /// </summary>
        public string SkippedCount
        {
            get { return _skippedCount; }
            // This is the same inherited OnPropertyChanged as above, called without the this
            // qualifier.
            set { _skippedCount = value; OnPropertyChanged("SkippedCount"); }
        }
        /// <summary>
        /// 产品名
        /// </summary>
        public string ProductName
        {
            get
            {
                return _productName;
            }
            set
            {
                // Stores the name as given; the default is an empty string.
                _productName = value; OnPropertyChanged("ProductName");
            }
        }

        public string MediaSuccessCount
        {
            get
            {
                return _mediaSuccessCount;
            }
            set
            {
                _mediaSuccessCount = value;
                OnPropertyChanged("MediaSuccessCount");
            }
        }


        public string MediaSkipCount
        {
            get
            {
                return _mediaSkipCount;
            }
            set
            {
                _mediaSkipCount = value;
                OnPropertyChanged("MediaSkipCount");
            }
        }


        public string RingToneSuccessCount
        {
            get
            {
                return _ringToneSuccessCount;
            }
            set
            {
                _ringToneSuccessCount = value;
                OnPropertyChanged("RingToneSuccessCount");
            }
        }


        public string RingToneSkipCount
        {
            get
            {
                return _ringToneSkipCount;
            }
            set
            {
                _ringToneSkipCount = value;
                OnPropertyChanged("RingToneSkipCount");
            }
        }


        public string IbookSuccessCount
        {
            get
            {
                return _ibookSuccessCount;
            }
            set
            {
                _ibookSuccessCount = value;
                OnPropertyChanged("IbookSuccessCount");
            }
        }


        public string IbookSkipCount
        {
            get
            {
                return _ibookSkipCount;
            }
            set
            {
                _ibookSkipCount = value;
                OnPropertyChanged("IbookSkipCount");
            }
        }


        public string APPSuccessCount
        {
            get
            {
                return _aPPSuccessCount;
            }
            set
            {
                _aPPSuccessCount = value;
                // The notified name must match the property's own casing exactly:
                // "APPSuccessCount" here and "AppSkipCount" below. A mismatch leaves bound
                // controls unrefreshed.
                OnPropertyChanged("APPSuccessCount");
            }
        }


        public string AppSkipCount
        {
            get
            {
                return _appSkipCount;
            }
            set
            {
                _appSkipCount = value;
                OnPropertyChanged("AppSkipCount");
            }
        }


        public ICommand SuccessCommand
        {
            get { return _successCommand; }
            // Like every command setter here, this raises no change notification. Assign the
            // command before the view binds to it, or a binding that has already read null keeps
            // null.
            set { _successCommand = value; }
        }


        public ICommand SkipsCommand
        {
            get { return _skipsCommand; }
            set { _skipsCommand = value; }
        }


        public ICommand ShowPlayListCommand
        {
            get { return _showPlayListCommand; }
            set { _showPlayListCommand = value; }
        }


        public ICommand SuccessOfMediaCommand
        {
            get { return _successOfMediaCommand; }
            set { _successOfMediaCommand = value; }
        }


        public ICommand SkipsOfMediaCommand
        {
            get { return _skipsOfMediaCommand; }
            set { _skipsOfMediaCommand = value; }
        }


        public ICommand SuccessOfRingToneCommand
        {
            get { return _successOfRingToneCommand; }
            set { _successOfRingToneCommand = value; }
        }


        public ICommand SkipsOfRingToneCommand
        {
            get { return _skipsOfRingToneCommand; }
            set { _skipsOfRingToneCommand = value; }
        }


        public ICommand SuccessOfiBookCommand
        {
            get { return _successOfiBookCommand; }
            set { _successOfiBookCommand = value; }
        }


        public ICommand SkipsOfiBookCommand
        {
            get { return _skipsOfiBookCommand; }
            set { _skipsOfiBookCommand = value; }
        }


        public ICommand SuccessOfAppCommand
        {
            get { return _successOfAppCommand; }
            set { _successOfAppCommand = value; }
        }


        public ICommand SkipsOfAppCommand
        {
            get { return _skipsOfAppCommand; }
            // Completes the command set: one success command and one skip command for each
            // category, mirroring the per-category count properties.
            set { _skipsOfAppCommand = value; }
        }
    }
}

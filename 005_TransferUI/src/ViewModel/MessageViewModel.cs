/*
 * View model for a message dialog. Each constructor sets the window title and message, then
 * SetButton maps the ButtonType to visible buttons, their localized texts and their commands. The
 * constructors that take a bool also call SetMessageCheckBox to show a checkbox. Confirm commands
 * set DiaResult to true and cancel commands set it to false, and both close MessageViewObject when
 * it is set. RefreshDate shows the loading image and raises RefreshEvent, falling back to
 * ErrorEvent when no view or handler is present, while StopProgressThread raises StopThreadEvent.
 */
using TransferUI.Utilities;
using System.Windows.Input;
using TransferUI.View.Dialog;
using TransferUI.Model.Entity;
using System.Windows;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// ä¸­é—´æ¶ˆæ¯å¯¹è¯æ¡†ViewModelç±»
    /// </summary>
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// timeout timer ++++++++++++++++++++++++++++++++++++++++
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _timer = new System.Windows.Threading.DispatcherTimer();
        public bool IsRefreshDate;//Is refresh the time
        public bool IsStopThread;//is close the Thread

        /// <summary>
        /// Constructors without a buttonType argument leave this at NoButton, so SetButton hides
        /// the whole button panel.
        /// </summary>
        public TransferUI.Utilities.ButtonType _buttonType = ButtonType.NoButton;

        private bool _isDontShowAgainMessage = false;

        /// <summary>
        /// The dialog view assigned by the caller; the button commands close it and RefreshDate
        /// checks that it exists.
        /// </summary>
        public MessageView MessageViewObject;

        #region é‡è½½æž„é€ å‡½æ•°
        public MessageViewModel(string MessageInfo)
        {
            this.DisplayName = CommonTool.SetWindowTitle();

            this.Message = MessageInfo;

            // With the default NoButton, only the message shows and no commands are created.
            this.SetButton();

        }

        public MessageViewModel(string MessageInfo, bool DontShowAgainMessage)
        {
            this.DisplayName = CommonTool.SetWindowTitle();
            this.Message = MessageInfo;

            this._isDontShowAgainMessage = DontShowAgainMessage;
            this.SetButton();
            // Runs after SetButton, so its Collapsed setting for the loading image comes last.
            this.SetMessageCheckBox();
        }

        public MessageViewModel(string MessageInfo, ButtonType buttonType)
        {
            this.DisplayName = CommonTool.SetWindowTitle();
            this.Message = MessageInfo;
            // Must be assigned before SetButton, which reads it to pick the buttons.
            this._buttonType = buttonType;
            this.SetButton();
        }

        public MessageViewModel(string MessageInfo, TransferUI.Utilities.ButtonType buttonType, bool DontShowAgainMessage)
        {
            this.DisplayName = CommonTool.SetWindowTitle();
            this.Message = MessageInfo;

            this._isDontShowAgainMessage = DontShowAgainMessage;
            this._buttonType = buttonType;
            this.SetButton();
            // Both setup steps run in this order, the same as in the constructor that takes only
            // the bool.
            this.SetMessageCheckBox();
        }
        #endregion

        #region æ¶ˆæ¯æ˜¾ç¤ºå†…å®¹
        private string _message;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                // OnPropertyChanged from ViewModelBase lets bindings to the message text refresh.
                this.OnPropertyChanged("Message");
            }
        }

        private Visibility _checkboxVisibiltiy = Visibility.Collapsed;
        public Visibility CheckboxVisibiltiy
        {
            get { return _checkboxVisibiltiy; }
            set
            {
                _checkboxVisibiltiy = value;
                OnPropertyChanged("CheckboxVisibiltiy");
            }
        }

        /// <summary>
        /// Holds the checkbox state so the caller can read it after the dialog closes.
        /// </summary>
        private bool _isCheckBox;
        /// <summary>
        /// CheckBox ç»™ä¸»ç•Œé¢æä¾›ä¿¡æ¯
        /// </summary>
        public bool IsCheckBox
        {
            get { return _isCheckBox; }
            set
            {
                _isCheckBox = value;
                OnPropertyChanged("IsCheckBox");
            }
        }
        #endregion

        #region è®¾ç½®æŒ‰é’®å†…å®¹
        /// <summary>
        /// okæŒ‰é’®VisibilityçŠ¶æ€
        /// </summary>
        private Visibility _confirmButtonVisibility = Visibility.Collapsed;
        public Visibility ConfirmButtonVisibility
        {
            get { return _confirmButtonVisibility; }
            set
            {
                _confirmButtonVisibility = value;
                OnPropertyChanged("ConfirmButtonVisibility");
            }
        }
        /// <summary>
        /// Cancelæˆ–è€…Noï¼ŒæŒ‰é’®VisibilityçŠ¶æ€
        /// </summary>
        private Visibility _cancelButtonVisibility = Visibility.Collapsed;
        public Visibility CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set
            {
                _cancelButtonVisibility = value;
                OnPropertyChanged("CancelButtonVisibility");
            }
        }

        /// <summary>
        /// æŒ‰é’®åŒºåŸŸVisibilityçŠ¶æ€
        /// </summary>
        private Visibility _buttonPanelVisibility = Visibility.Collapsed;
        public Visibility ButtonPanelVisibility
        {
            get { return _buttonPanelVisibility; }
            set
            {
                _buttonPanelVisibility = value;
                OnPropertyChanged("ButtonPanelVisibility");
            }
        }

        private string _confirmButtonText;
        /// <summary>
        /// ç¡®å®šæŒ‰é’®æ–‡æœ¬
        /// </summary>
        public string ConfirmButtonText
        {
            get { return _confirmButtonText; }
            set
            {
                _confirmButtonText = value;
                OnPropertyChanged("ConfirmButtonText");
            }
        }

        private string _cancelButtonText;
        /// <summary>
        /// ç¡®å®šæŒ‰é’®æ–‡æœ¬
        /// </summary>
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                _cancelButtonText = value;
                OnPropertyChanged("CancelButtonText");
            }
        }

        /// <summary>
        /// Starts as false, so a dialog closed without pressing a button reports false.
        /// </summary>
        private bool? _diaResult = false;

        /// <summary>
        /// å¯¹è¯æ¡†è¿”å›žå€¼
        /// </summary>
        public bool? DiaResult
        {
            get
            {
                return _diaResult;
            }
            set
            {
                // Equal values are ignored, and this setter raises no property change, so bindings
                // on DiaResult are not refreshed.
                if (value == _diaResult)
                {
                    return;
                }
                _diaResult = value;

            }
        }

        /// <summary>
        /// Starts at 3 and raises no change notification.
        /// </summary>
        private uint _refreshTimer = 3;
        /// <summary>
        /// Property for refresh login message window
        /// </summary>
        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set { _refreshTimer = value; }
        }

        private Visibility _loadImgVisibility = Visibility.Collapsed;
        public Visibility LoadImgVisibility
        {
            get
            {
                return _loadImgVisibility;
            }
            set
            {
                _loadImgVisibility = value;
                OnPropertyChanged("LoadImgVisibility");
            }
        }
        #endregion

        #region ç¡®å®šæç¤ºå¯¹è¯æ¡†æœ€å°åŒ–æŒ‰é’®æ˜¾ç¤ºä¸Žä¸æ˜¾ç¤º

        /// <summary>
        /// No initializer, so this starts at Visibility.Visible, the enum's zero value.
        /// </summary>
        private Visibility _minBtnVisibility;
        public Visibility MinBtnVisibility
        {
            get { return _minBtnVisibility; }
            set
            {
                _minBtnVisibility = value;
                OnPropertyChanged("MinBtnVisibility");
            }
        } 

        #endregion

        #region Call ContextViewModel public method

        public delegate void RefreshEventHandler(object sender);

        /// <summary>
        /// Event that signals when the refresh current activity.
        /// </summary>
        public event RefreshEventHandler RefreshEvent;


        /// <summary>
        /// Handlers return bool, but ErrorInfo discards the result.
        /// </summary>
        public delegate bool ErrorEventHandler();
        /// <summary>
        /// Event that signals when the requested Error Event.
        /// </summary>
        public event ErrorEventHandler ErrorEvent;

        public delegate void StopThreadHandler();
        /// <summary>
        /// Event that signals when the stop Thread.
        /// </summary>
        public event StopThreadHandler StopThreadEvent;
        #endregion

        #region Call Method

        internal void RefreshDate()
        {
            // The loading image is shown first, even when the error path follows.
            SetLoadImage();
            // A missing view and a missing RefreshEvent handler both end in ErrorInfo.
            if (MessageViewObject != null)
            {
                if (RefreshEvent != null)
                {
                    RefreshEvent(this);
                }
                else
                {
                    ErrorInfo();
                }
            }
            else
            {
                ErrorInfo();
            }
        }

        internal void StopProgressThread()
        {
            // There is no null check, so a StopThreadEvent handler must be subscribed before this
            // is called, or it throws NullReferenceException.
            StopThreadEvent();
        }

        /// <summary>
        /// Error Info
        /// </summary>
        private void ErrorInfo()
        {
            // With no ErrorEvent subscriber, nothing happens.
            if (ErrorEvent != null)
            {
                ErrorEvent();
            }
        }

        #endregion

        #region è®¾ç½®Checkboxæ˜¯å¦å¯è§ï¼Œä»¥åŠåŠ è½½ä¿¡æ¯

        /// <summary>
        /// è®¾ç½®Checkboxæ˜¯å¦å¯è§
        /// </summary>
        private void SetMessageCheckBox()
        {
            // A visible checkbox also hides the loading image.
            if (this._isDontShowAgainMessage)
            {
                CheckboxVisibiltiy = Visibility.Visible;
                LoadImgVisibility = Visibility.Collapsed;
            }
            else
            {
                CheckboxVisibiltiy = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// è®¾ç½®æŒ‰é’®è§’è‰²
        /// </summary>
        private void SetButton()
        {
            //è®¾ç½®å›¾ç‰‡ä¸å¯è§
            LoadImgVisibility = Visibility.Collapsed;
            // Shown by default; the NoButton and default branch collapses it again.
            ButtonPanelVisibility = Visibility.Visible;
            // For example, OkCancel shows both buttons labelled with the localized Ok and Cancel
            // texts, and their commands set DiaResult to true and false.
            switch (_buttonType)
            {
                case ButtonType.Ok:
                    {
                        ConfirmButtonVisibility = Visibility.Visible;
                        CancelButtonVisibility = Visibility.Collapsed;
                        // Button labels come from LanguageResManager by key, so they follow the
                        // current language resources.
                        ConfirmButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_Ok");
                        ConfirmButtonCommand = new RelayCommand(param => OnOkButtonCommand());
                        break;
                    }
                case ButtonType.OkCancel:
                    {
                        ConfirmButtonVisibility = Visibility.Visible;
                        CancelButtonVisibility = Visibility.Visible;
                        ConfirmButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_Ok");
                        CancelButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_Cancel");
                        ConfirmButtonCommand = new RelayCommand(param => OnOkButtonCommand());
                        CancelButtonCommand = new RelayCommand(param => OnCancelButtonCommand());
                        break;
                    }
                // Yes alone shows a single confirm button that behaves like Ok.
                case ButtonType.Yes:
                    {
                        ConfirmButtonVisibility = Visibility.Visible;
                        CancelButtonVisibility = Visibility.Collapsed;
                        ConfirmButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_Yes");
                        ConfirmButtonCommand = new RelayCommand(param => OnYesButtonCommand());
                        break;
                    }
                case ButtonType.YesNO:
                    {
                        ConfirmButtonVisibility = Visibility.Visible;
                        CancelButtonVisibility = Visibility.Visible;
                        ConfirmButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_Yes");
                        CancelButtonText = TransferUI.Utilities.LanguageResManager.GetResourceValue("MessageView_Button_No");
                        ConfirmButtonCommand = new RelayCommand(param => OnYesButtonCommand());
                        CancelButtonCommand = new RelayCommand(param => OnNoButtonCommand());
                        break;
                    }
                case ButtonType.NoButton:
                // Unknown ButtonType values are handled like NoButton, and both commands stay
                // null.
                default:
                    {
                        ButtonPanelVisibility = Visibility.Collapsed;
                        ConfirmButtonVisibility = Visibility.Collapsed;
                        CancelButtonVisibility = Visibility.Collapsed;
                        break;
                    }
            }

        }

        /// <summary>
        /// viewè®¾ç½®å›¾ç‰‡å¯è§
        /// </summary>
        private void SetLoadImage()
        {
            LoadImgVisibility = Visibility.Visible;
        }

        #endregion

        #region æŒ‰é’®æ¶ˆæ¯å¤„ç†

        /// <summary>
        /// æŒ‰é’®ç»‘å®š
        /// </summary>
        private ICommand _cancelButtonCommand;
        /// <summary>
        /// These command properties raise no change notification, so a command reassigned after a
        /// binding has read it is not seen by the view.
        /// </summary>
        public ICommand CancelButtonCommand
        {
            get { return _cancelButtonCommand; }
            set { _cancelButtonCommand = value; }
        }

        private ICommand _confirmButtonCommand;
        public ICommand ConfirmButtonCommand
        {
            get { return _confirmButtonCommand; }
            set { _confirmButtonCommand = value; }
        }

        /// <summary>
        /// Ok and Yes both give true, and Cancel and No both give false; the view is closed only
        /// when MessageViewObject was set.
        /// </summary>
        private void OnOkButtonCommand()
        {
            this.DiaResult = true;
            if (this.MessageViewObject != null)
            {
                this.MessageViewObject.Close();
            }

        }

        private void OnCancelButtonCommand()
        {
            this.DiaResult = false;
            if (this.MessageViewObject != null)
            {
                this.MessageViewObject.Close();
            }
        }

        private void OnYesButtonCommand()
        {
            this.DiaResult = true;
            if (this.MessageViewObject != null)
            {
                this.MessageViewObject.Close();
            }
        }

        private void OnNoButtonCommand()
        {
            this.DiaResult = false;
            if (this.MessageViewObject != null)
            {
                this.MessageViewObject.Close();
            }
        }

        #endregion
    }
}

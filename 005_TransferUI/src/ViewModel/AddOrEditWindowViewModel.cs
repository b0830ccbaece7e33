/*
 * View model for a small dialog that asks for a name, such as a playlist name, and either accepts
 * it or shows a timed error message. The OK command and CheckValuesOrCloseWindow run the same
 * validation: a non-empty check, a special-character check, then a name-exists check supplied by
 * the owner through CheckAddOrEditIsExistEvent. Only a name that passes all three sets
 * OperationResult to true and closes the window; Cancel sets it to false and closes. Error
 * messages stay visible for two seconds through a DispatcherTimer, which also zeroes the button
 * margin while a message is shown.
 */
using System;
using System.Windows.Input;
using TransferUI.Model.Entity;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;

namespace TransferUI.ViewModel
{
    public class AddOrEditWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 声明事件
        /// </summary>
        public event CheckAddOrEditIsExistHanlder CheckAddOrEditIsExistEvent;
        public delegate bool CheckAddOrEditIsExistHanlder(string txtContent);
        AddOrEditWindow _windowObj = null;
        /// <summary>
        /// One timer is reused for every message; its Tick handler is attached only while a message
        /// is showing and removed in OnTick.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Stays false until a valid name is accepted, and Cancel sets it back to false.
        /// </summary>
        public bool OperationResult = false;

        #region  property

        /// <summary>
        /// Hidden means no message is showing; this value also decides whether the timer is
        /// started.
        /// </summary>
        private Visibility _isOpen = Visibility.Hidden;

        public Visibility IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; OnPropertyChanged("IsOpen"); }
        }

        private string _txtContent;

        public string TxtContent
        {
            get { return _txtContent; }
            set { _txtContent = value; OnPropertyChanged("TxtContent"); }
        }

        private string _txtTitle;

        public string TxtTitle
        {
            get { return _txtTitle; }
            set { _txtTitle = value; OnPropertyChanged("TxtTitle"); }
        }

        private string _msgText;

        public string MsgText
        {
            get { return _msgText; }
            set { _msgText = value; OnPropertyChanged("MsgText"); }
        }

        private Color _msgColor = Colors.Red;

        public Color MsgColor
        {
            get { return _msgColor; }
            set { _msgColor = value; OnPropertyChanged("MsgColor"); }
        }

        /// <summary>
        /// The top margin is 10 while no message is shown, 0 while one is visible, and OnTick
        /// restores it to 10.
        /// </summary>
        private Thickness _thickButton = new Thickness(0, 10, 0, 0);

        public Thickness ThickButton
        {
            get { return _thickButton; }
            set { _thickButton = value; OnPropertyChanged("ThickButton"); }
        }



        private ICommand _okCommand;

        public ICommand OkCommand
        {
            get
            {
                // Each read builds a new RelayCommand that runs OkCommand_Click.
                return new RelayCommand(param => this.OkCommand_Click());
            }
            set
            {
                _okCommand = value;
            }
        }
        private ICommand _cancelCommand;

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param => this.CancelCommand_Click());
            }
            set
            {
                _cancelCommand = value;
            }
        }

        #endregion

        public AddOrEditWindowViewModel(AddOrEditWindow windowObj)
        {                       
            TxtTitle = LanguageResManager.GetResourceValue("AddEditView_Title_Name");
            this._windowObj = windowObj;
        }
        public AddOrEditWindowViewModel(string txtTitle, AddOrEditWindow windowObj)
        {
            // The title passed in gets ": " appended, so "Name" becomes "Name: ".
            TxtTitle = txtTitle + ": ";
            this._windowObj = windowObj;
        }

        public AddOrEditWindowViewModel(string txtTitle, string playlistName, AddOrEditWindow windowObj)
        {
            TxtTitle = txtTitle + ": ";
            // Prefills the text box with the existing name, so editing starts from it.
            this.TxtContent = playlistName;
            this._windowObj = windowObj;
        }
        /// <summary>
        /// 保存
        /// </summary>
        private void OkCommand_Click()
        {
            CheckEditValues();
        }
        /// <summary>
        /// 退出
        /// </summary>
        public void CheckValuesOrCloseWindow()
        {
            // Runs the same validation as OK, so the window closes only when the text is valid.
            CheckEditValues();
        }
        void CheckEditValues()
        {
            // The checks run in this order and stop at the first failure; the existence check is
            // reached only by a non-empty name without special characters.
            if (string.IsNullOrEmpty(TxtContent))
            {
                MsgText = LanguageResManager.GetResourceValue("Ex_Op_NotAllowed_PlName_Cannot_Empty");
                // If a message is already visible, only its text changes: the timer keeps running
                // and no second Tick handler is attached, so OnTick still fires once.
                if (IsOpen == Visibility.Hidden)
                {
                    IsOpen = System.Windows.Visibility.Visible;
                    ThickButton = new Thickness(0);

                    _timer.Tick += new EventHandler(OnTick);
                    _timer.Interval = TimeSpan.FromSeconds(2);
                    _timer.Start();
                }

            }
            else if (CommonTool.CheckSpecialChar(TxtContent))
            {
                // The listed characters are appended for display only; which characters are
                // rejected is decided by CommonTool.CheckSpecialChar.
                MsgText = LanguageResManager.GetResourceValue("MSG_COM_Cannot_Use_SP_Char") + "(\\ / : . * ? \" < > |)";
                if (IsOpen == Visibility.Hidden)
                {
                    IsOpen = System.Windows.Visibility.Visible;
                    ThickButton = new Thickness(0);

                    _timer.Tick += new EventHandler(OnTick);
                    _timer.Interval = TimeSpan.FromSeconds(2);
                    _timer.Start();
                }
            }
            else if (CheckAddOrEditIsExistEvent(TxtContent))
            {
                // The resource text is a format string whose {0} is filled with the entered name.
                MsgText = string.Format(LanguageResManager.GetResourceValue("MSG_Playlist_Name_Exists"), TxtContent);
                if (IsOpen == Visibility.Hidden)
                {
                    IsOpen = System.Windows.Visibility.Visible;
                    ThickButton = new Thickness(0);

                    _timer.Tick += new EventHandler(OnTick);
                    _timer.Interval = TimeSpan.FromSeconds(2);
                    _timer.Start();
                }
            }
            else
            {
                // OperationResult is set before CloseWindow, so the value is already in place when
                // the window closes.
                OperationResult = true;
                CloseWindow();
            }
        }

        private void OnTick(object sender, EventArgs e)
        {
            // Stopping the timer and detaching the handler here keeps it at one subscription, so
            // the next error can attach it again without doubling; the message is then hidden and
            // the 10-pixel margin restored.
            _timer.Stop();
            _timer.Tick -= new EventHandler(OnTick);
            IsOpen = Visibility.Hidden;
            ThickButton = new Thickness(0, 10, 0, 0);
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void CancelCommand_Click()
        {
            OperationResult = false;
            CloseWindow();
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseWindow()
        {
            // If the view model was built with a null window, nothing is closed.
            if (_windowObj != null)
            {
                _windowObj.Close();
            }
        }



    }
}

namespace TransferUI.Utilities
{
    using System.Windows;
    using System.Windows.Controls;
    using GarviVo.Parsers;
    using GarviVo.CPod;
    using TransferUI.View;
    using GarviVo.IPodDevice.FileSystems;
    using TransferUI.ViewModel.ShareViewModel;
    using System.Windows.Resources;
    using System.Windows.Media.Animation;
    using TransferUI.View.Windows;
    using GarviVo.IPodDevice;
    using TransferUI.ViewModel;

    public class MainViewManager
    {
        public static MainViewManager getInstence()
        {
            if (_instence == null)
            {
                _instence = new MainViewManager();
                return _instence;
            }
            return _instence;
        }
        private static MainViewManager _instence;
        /// <summary>
        /// Is loaded itunes or not
        /// </summary>
        private bool _isLoadediTunes;
        /// <summary>
        /// Wheter is damage or not
        /// </summary>
        private bool _isCDBDamage;
        /// <summary>
        /// Wheter is damage or not
        /// </summary>
        private bool _isItlDamage;
        /// <summary>
        /// Wheter is service error or not
        /// </summary>
        private bool _isServiceError;
        private string _loadedMsg = "";
        private bool _isLoadedError;
        private bool _isCreateXMLError;
        private MainWindow _mainWindowObject;
        private bool _isOpenReg;
        private MainWindowViewModel _mainWindowVM;
        public MainViewManager()
        {


        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is loaded i tunes.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is loaded i tunes; otherwise, <c>false</c>.
        /// </value>
        public bool IsLoadediTunes
        {
            get { return _isLoadediTunes; }
            set { _isLoadediTunes = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is CDB damage.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is CDB damage; otherwise, <c>false</c>.
        /// </value>
        public bool IsCDBDamage
        {
            get { return _isCDBDamage; }
            set { _isCDBDamage = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is ITL damage.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is ITL damage; otherwise, <c>false</c>.
        /// </value>
        public bool IsItlDamage
        {
            get { return _isItlDamage; }
            set { _isItlDamage = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is service error.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is service error; otherwise, <c>false</c>.
        /// </value>
        public bool IsServiceError
        {
            get { return _isServiceError; }
            set { _isServiceError = value; }
        }

        /// <summary>
        /// 在Iphone上初始化iTunes的消息
        /// </summary>
        public string LoadedMsg
        {
            get { return _loadedMsg; }
            set { _loadedMsg = value; }
        }

        /// <summary>
        /// 是否在加载iTunes library创建xml文件的时候出现错误
        /// </summary>
        public bool IsLoadedError
        {
            get { return _isLoadedError; }
            set { _isLoadedError = value; }
        }

        /// <summary>
        /// 是否在loaded安装（升级的时候出现错误）
        /// </summary>
        public bool IsCreateXMLError
        {
            get { return _isCreateXMLError; }
            set { _isCreateXMLError = value; }
        }

        public MainWindow MainWindowObject
        {
            get { return _mainWindowObject; }
            set { _mainWindowObject = value; }
        }
        public bool IsOpenReg
        {
            get { return _isOpenReg; }
            set { _isOpenReg = value; }
        }
        public MainWindowViewModel MainWindowVm
        {
            get { return _mainWindowVM; }
            set { _mainWindowVM = value; }
        }
    }
}

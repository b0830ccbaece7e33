/*
 * Plain holder for system details (name, version, path, user, free drive space) and product
 * details (name, version, path). It has no base class and its setters raise no change
 * notification, so a view bound to it won't pick up values assigned after binding. Each field
 * starts as null until it is set.
 */
namespace TransferUI.ViewModel.WindowViewModel
{
    public class SendEmailInfo
    {
        private string _systemName;

        public string SystemName
        {
            get { return _systemName; }
            set { _systemName = value; }
        }
        private string _systemVersion;

        public string SystemVersion
        {
            get { return _systemVersion; }
            set { _systemVersion = value; }
        }
        private string _systemPath;

        public string SystemPath
        {
            get { return _systemPath; }
            set { _systemPath = value; }
        }
        private string _systemUser;

        public string SystemUser
        {
            get { return _systemUser; }
            set { _systemUser = value; }
        }

        /// <summary>
        /// Free space is kept as a preformatted string rather than a number, so callers can't
        /// compare or sum it without parsing.
        /// </summary>
        private string _driveLetterFreeSpace;

        public string DriveLetterFreeSpace
        {
            get { return _driveLetterFreeSpace; }
            set { _driveLetterFreeSpace = value; }
        }

        private string _productName;

        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        private string _productVersion;

        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }

        private string _productPath;

        public string ProductPath
        {
            get { return _productPath; }
            set { _productPath = value; }
        }
    

    }
}

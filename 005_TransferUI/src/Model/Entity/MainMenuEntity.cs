/*
 * Holds the data for one entry of the left-hand first-level menu: its key, title, a
 * LeftTreeNodesEnum value, normal and hover icon paths, a file-count text, selection and
 * calculation flags and an integer kind. Every property is a plain get/set over a private field
 * with no change notification, so a bound view sees a new value only when it reads the property
 * again.
 */
using System.Windows;
using TransferUI.Utilities;

namespace TransferUI.Model.Entity
{
    /// <summary>
    /// 左侧一级菜单
    /// </summary>
    public class MainMenuEntity
    {
        public MainMenuEntity()
        {
        }

        private string _identifyKey;
        private string _titleName;
        private LeftTreeNodesEnum _resKeyName;
        private string _menuIcon;
        private string _menuHoveIcon;
        private string _filesCount;
        private bool _selectMenu;
        /// <summary>
        /// Starts Hidden, so the count is not shown until a caller sets it; Hidden still reserves
        /// layout space, unlike Collapsed.
        /// </summary>
        private Visibility _visibilityFileCount = Visibility.Hidden;
        /// <summary>
        /// Starts true, while every other flag and the kind start at their type defaults (false and
        /// 0).
        /// </summary>
        private bool _isCalculate = true;
        private int _distinguishedkind;

        public string IdentifyKey
        {
            get { return _identifyKey; }
            set { _identifyKey = value; }
        }

        public string TitleName
        {
            get { return _titleName; }
            set { _titleName = value; }
        }

        public LeftTreeNodesEnum ResKeyName
        {
            get { return _resKeyName; }
            set { _resKeyName = value; }
        }

        public string MenuIcon
        {
            get { return _menuIcon; }
            set { _menuIcon = value; }
        }

        public string MenuHoveIcon
        {
            get { return _menuHoveIcon; }
            set { _menuHoveIcon = value; }
        }

        public string FilesCount
        {
            get { return _filesCount; }
            set { _filesCount = value; }
        }

        public bool SelectMenu
        {
            get { return _selectMenu; }
            set { _selectMenu = value; }
        }

        public Visibility VisibilityFileCount
        {
            get { return _visibilityFileCount; }
            set { _visibilityFileCount = value; }
        }

        public bool IsCalculate
        {
            get { return _isCalculate; }
            set { _isCalculate = value; }
        }

        public int Distinguishedkind
        {
            get { return _distinguishedkind; }
            set { _distinguishedkind = value; }
        }
    }
}

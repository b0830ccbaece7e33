/*
 * Holds one shared DeviceViewModel, created on demand by getInstence, that carries a reference to
 * the main window view model and two string-keyed tables. One table maps a key to an observable
 * list of LeftMenuDetailViewModel items. The other maps a key to a nested table of ViewModelBase
 * objects keyed by a second string. Nothing here creates either table, so both stay null until a
 * caller assigns them.
 */
using System.Collections.ObjectModel;
namespace TransferUI.ViewModel
{
using TransferUI.Utilities;
using TransferUI.View;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using GarviVo.CPod;

    public class DeviceViewModel
    {
        #region instence
        /// <summary>
        /// Stays null until the first getInstence call creates the shared instance.
        /// </summary>
        private static DeviceViewModel _instence;
        /// <summary>
        /// Returns the Singleton Instance for the Application ViewModel
        /// </summary>
        public static DeviceViewModel getInstence()
        {
            // Only the first call builds the object; every later call returns that same instance.
            if (_instence == null)
            {
                _instence = new DeviceViewModel();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        #endregion

        #region Property
        private MainWindowViewModel _mainWindowViewModel;

        public MainWindowViewModel MainWindowViewModel
        {
            get { return _mainWindowViewModel; }
            set { _mainWindowViewModel = value; }
        }

        
        private Dictionary<string, ObservableCollection<LeftMenuDetailViewModel>> _dictionaryLeftMenu;

        /// <summary>
        /// Gets or sets the dictionary left menu.
        /// </summary>
        /// <value>The dictionary left menu.</value>
        public Dictionary<string, ObservableCollection<LeftMenuDetailViewModel>> DictionaryLeftMenu
        {
            get { return _dictionaryLeftMenu; }
            set { _dictionaryLeftMenu = value; }
        }

        private Dictionary<string, Dictionary<string, ViewModelBase>> _dictionaryDeviceControl;

        /// <summary>
        /// Gets or sets the dictionary device control.
        /// </summary>
        /// <value>The dictionary device control.</value>
        public Dictionary<string, Dictionary<string, ViewModelBase>> DictionaryDeviceControl
        {
            get { return _dictionaryDeviceControl; }
            set { _dictionaryDeviceControl = value; }
        }



        #endregion

        #region Constructor
        /// <summary>
        /// The constructor is public, so instances can also be made apart from the shared one;
        /// every field starts null.
        /// </summary>
        public DeviceViewModel()
        {
        }
        #endregion
    }
}

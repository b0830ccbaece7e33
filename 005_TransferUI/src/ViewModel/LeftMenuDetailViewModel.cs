/*
 * Backs one entry in a device's left menu. It wraps a MainMenuEntity for binding, builds the
 * toolbar commands for that entry's category, and carries out what those commands do. Each action
 * (Import, Export, Delete, ToDevice, ImportToiTunes, ToPlayList, Reload and file drop) switches on
 * MenuResKey. It pulls the current selection from the category's view model, which the helpers
 * find in DevicesViewModel.DictionaryDeviceControl by device key and MenuTitle. It then runs
 * edition, limit and device-presence checks before a modal progress window drives the transfer
 * object. Usage counts are kept in plist files through the shared datadict field.
 */
namespace TransferUI.ViewModel
{
    using GarviVo;
    using GarviVo.Applications;
    using GarviVo.CommonEnum;
    using GarviVo.ConfigerPlists;
    using GarviVo.CPod;
    using GarviVo.DCIMPhoto;
    using GarviVo.Parsers.iTunesDB;
    using GarviVo.Parsers.Recordings;
    using GarviVo.Transfer.Entity;
    using GarviVo.Transfer.MediaOperate;
    using GarviVo.Transfer.MediaTrans;
    using GarviVo.Transfer.AppOperate;
    using IPhoneConnector;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using ToolsHelper.SysLog;
    using ToolsHelper.Tool;
    using TransferUI.Model.Entity;
    using TransferUI.Properties;
    using TransferUI.Utilities;
    using TransferUI.View;
    using TransferUI.View.Dialog;
    using TransferUI.View.Windows;
    using TransferUI.ViewModel.ShareViewModel;
    using ToolsHelper.RegisterInfo;
    using System.Windows.Controls;
    using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
    using DialogResult = System.Windows.Forms.DialogResult;

    /// <summary>
    /// View model for a single left-menu item, either for one connected device or for the iTunes
    /// library view. Every bound property reads or writes the wrapped _menuItem rather than a field
    /// of its own, so anything else holding the same entity sees the same values.
    /// </summary>
    public class LeftMenuDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// The entity behind every bound property. It is public so other instances can read its
        /// fields directly, as ToDevice does with Distinguishedkind on the menu selected in the
        /// library view.
        /// </summary>
        public readonly MainMenuEntity _menuItem;

        /// <summary>
        /// Taken from the DeviceViewModel singleton when the object is built. Its
        /// DictionaryDeviceControl maps a device key to that device's per-category view models, and
        /// every Get...ViewModel helper below searches it.
        /// </summary>
        private DeviceViewModel _devicesViewModel = DeviceViewModel.getInstence();

        /// <summary>
        /// Filled on the first read of Commands and kept afterwards. The button set therefore
        /// reflects the damaged-database and iTunes-loaded flags as they were at that first read
        /// only.
        /// </summary>
        private ObservableCollection<CommandViewModel> _commands;

        /// <summary>
        /// Only stores the entity; the command list and the drop command are created later, on
        /// first access.
        /// </summary>
        public LeftMenuDetailViewModel(MainMenuEntity MenuItem)
        {
            _menuItem = MenuItem;
        }

        /// <summary>
        /// Settable; the lookup helpers read DictionaryDeviceControl through this property on every
        /// call, so a replacement takes effect at the next lookup.
        /// </summary>
        public DeviceViewModel DevicesViewModel
        {
            get { return _devicesViewModel; }
            set { _devicesViewModel = value; }
        }

        /// <summary>
        /// Device key of this menu. ToDevice compares it against ConnDevicesSerialnumberList
        /// entries, CIPodManager resolves it to the device object, and it is the first key of every
        /// DictionaryDeviceControl lookup.
        /// </summary>
        public string IdentifyKey
        {
            get { return _menuItem.IdentifyKey; }
            set { _menuItem.IdentifyKey = value; OnPropertyChanged("IdentifyKey"); }
        }

        public string MenuIcon
        {
            get { return _menuItem.MenuIcon; }
            set { _menuItem.MenuIcon = value; OnPropertyChanged("MenuIcon"); }
        }

        /// <summary>
        /// The bound name MenuHoverIcon maps onto the entity field MenuHoveIcon; the notification
        /// uses the bound name so bindings refresh.
        /// </summary>
        public string MenuHoverIcon
        {
            get { return _menuItem.MenuHoveIcon; }
            set
            {
                _menuItem.MenuHoveIcon = value; OnPropertyChanged("MenuHoverIcon");
            }
        }

        /// <summary>
        /// Enum member name of ResKeyName, for example Category_Music. It is the second key into a
        /// device's dictionary, so per-category view models must be stored under exactly these
        /// names. It is read-only, and no change is announced for it when MenuResKey is set.
        /// </summary>
        public string MenuTitle
        {
            get
            {
                return _menuItem.ResKeyName.ToString();
            }
        }

        /// <summary>
        /// Display text kept outside the entity. Reload compares it with the localised audiobook
        /// label to decide whether a library refresh is for audiobooks.
        /// </summary>
        private string _menuDisplayTitle = "";
        public string MenuDisplayTitle
        {
            get { return _menuDisplayTitle; }
            set
            {
                _menuDisplayTitle = value; OnPropertyChanged("MenuDisplayTitle");
            }
        }

        /// <summary>
        /// Category that drives every switch in this class. Setting it after Commands was first
        /// read does not rebuild the button list.
        /// </summary>
        public LeftTreeNodesEnum MenuResKey
        {
            get
            {
                return _menuItem.ResKeyName;
            }
            set
            {
                _menuItem.ResKeyName = value; OnPropertyChanged("MenuResKey");
            }
        }

        /// <summary>
        /// Held as text on the entity, so any formatting of the count happens before it is assigned
        /// here.
        /// </summary>
        public string ContentCount
        {
            get
            {
                return _menuItem.FilesCount;
            }
            set
            {
                _menuItem.FilesCount = value; OnPropertyChanged("ContentCount");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _menuItem.SelectMenu;
            }
            set
            {
                _menuItem.SelectMenu = value; OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Visibility of the count badge, stored as a WPF Visibility value on the entity itself.
        /// </summary>
        public Visibility VisibilityContentCount
        {
            get
            {
                return _menuItem.VisibilityFileCount;
            }
            set
            {
                _menuItem.VisibilityFileCount = value; OnPropertyChanged("VisibilityContentCount");
            }
        }

        public bool IsCalculateFileCount
        {
            get
            {
                return _menuItem.IsCalculate;
            }
            set
            {
                _menuItem.IsCalculate = value; OnPropertyChanged("IsCalculateFileCount");
            }
        }

        /// <summary>
        /// The first read calls CreateCommands and wraps the result in an observable collection;
        /// every later read returns that same collection.
        /// </summary>
        public ObservableCollection<CommandViewModel> Commands
        {
            get
            {
                if (_commands == null)
                {
                    List<CommandViewModel> cmds = this.CreateCommands();
                    _commands = new ObservableCollection<CommandViewModel>(cmds);
                }
                return _commands;
            }
        }

        /// <summary>
        /// Builds the toolbar buttons for MenuResKey. Each CommandViewModel gets an empty first
        /// argument, a key such as reload or topc, and a RelayCommand whose lambda ignores its
        /// parameter and calls one of this class's action methods. Categories not named in the
        /// switch, such as the iTunes-only menus outside the three listed, get an empty list.
        /// </summary>
        private List<CommandViewModel> CreateCommands()
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            List<CommandViewModel> _cmds = new List<CommandViewModel>();
            MainViewManager mvm = MainViewManager.getInstence();
            // isEnable turns false while MainViewManager reports a damaged device database
            // (IsCDBDamage). Only buttons given IsBtnEnabled = isEnable are affected, so for
            // example the delete button of the media categories stays enabled.
            bool isEnable = true;

            if(mvm.IsCDBDamage)
            {
                isEnable = false;
            }
            else
            {
                isEnable = true;
            }
             

            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Summary:
                    {
                        #region category_summary
                        // Summary offers reload, add and setting; reload and add follow isEnable,
                        // and setting never does.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())) { IsBtnEnabled = isEnable });
                        _cmds.Add(new CommandViewModel("", "add", new RelayCommand(param => this.Import())) { IsBtnEnabled = isEnable });
                        _cmds.Add(new CommandViewModel("", "setting", new RelayCommand(param => this.SwitchSettingPage())));
                        #endregion
                        break;
                    }

                // Playlists gate reload, add and delete on isEnable; the transfer buttons stay
                // enabled.
                case LeftTreeNodesEnum.Category_Playlist:
                    {
                        #region category_Playlist
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())) { IsBtnEnabled = isEnable });
                        _cmds.Add(new CommandViewModel("", "add", new RelayCommand(param => this.Import())) { IsBtnEnabled = isEnable });

                        _cmds.Add(new CommandViewModel("", "delete", new RelayCommand(param => this.Delete())) { IsBtnEnabled = isEnable });

                        // The toitunes button is only added if the iTunes library was loaded when
                        // this list was built.
                        if (mvm.IsLoadediTunes)
                        {
                            _cmds.Add(new CommandViewModel("", "toitunes", new RelayCommand(param => this.ImportToiTunes())));
                        }

                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        _cmds.Add(new CommandViewModel("", "toDevice", new RelayCommand(param => this.ToDevice())));
                        #endregion
                        break;
                    }

                // All plain media categories share one button set.
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    {
                        #region category_Music Movies  TVShow MusicVideo PodCasts iTunesU iBooks Audiobook Ringtone
                        // Of these buttons only reload and add follow isEnable.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())) { IsBtnEnabled = isEnable });
                        _cmds.Add(new CommandViewModel("", "add", new RelayCommand(param => this.Import())) { IsBtnEnabled = isEnable });
                        _cmds.Add(new CommandViewModel("", "delete", new RelayCommand(param => this.Delete())));

                        if (mvm.IsLoadediTunes)
                        {
                            _cmds.Add(new CommandViewModel("", "toitunes", new RelayCommand(param => this.ImportToiTunes())));
                        }
                        
                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        _cmds.Add(new CommandViewModel("", "toDevice", new RelayCommand(param => this.ToDevice())));
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Photos:
                    {
                        #region category_Photos
                        // Photos get no add or delete, and toitunes is added without checking
                        // IsLoadediTunes, unlike the media and playlist sets.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())));
                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        _cmds.Add(new CommandViewModel("", "toitunes", new RelayCommand(param => this.ImportToiTunes())));
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_VoiceMemos:
                    {
                        #region category_VoiceMemos
                        // Voice memos get no import, to-iTunes or to-device button.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())));
                        _cmds.Add(new CommandViewModel("", "delete", new RelayCommand(param => this.Delete())));
                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Applications:
                    {
                        #region category_Applications
                        // Applications buttons ignore isEnable entirely.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())));
                        _cmds.Add(new CommandViewModel("", "add", new RelayCommand(param => this.Import())));
                        _cmds.Add(new CommandViewModel("", "delete", new RelayCommand(param => this.Delete())));

                        if (mvm.IsLoadediTunes)
                        {
                            _cmds.Add(new CommandViewModel("", "toitunes", new RelayCommand(param => this.ImportToiTunes())));
                        }

                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        _cmds.Add(new CommandViewModel("", "toDevice", new RelayCommand(param => this.ToDevice())));
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_iTunesAllLib:
                case LeftTreeNodesEnum.Category_iTunesLib:
                case LeftTreeNodesEnum.Category_iTunesLibPlayList:
                    {
                        #region category_iTunesLib
                        // For the iTunes library menus only toDevice, which writes to a device,
                        // follows isEnable.
                        _cmds.Add(new CommandViewModel("", "reload", new RelayCommand(param => this.Reload())));
                        _cmds.Add(new CommandViewModel("", "topc", new RelayCommand(param => this.Export())));
                        _cmds.Add(new CommandViewModel("", "toDevice", new RelayCommand(param => this.ToDevice())) { IsBtnEnabled = isEnable });
                        #endregion
                        break;
                    }
            }

            return _cmds;
        }

        #region ICommand DropCommand

        private ICommand _dropCommand;

        public ICommand DropCommand
        {
            get
            {
                // Created on first read around OnDrop; the setter lets a view replace it and
                // announces the change.
                return _dropCommand ?? (_dropCommand = new RelayCommand(this.OnDrop));
            }
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
        }

        /// <summary>
        /// Handles files dropped on the menu item. The parameter must be an IDataObject; anything
        /// else returns at once. A new thread is started that immediately Invokes the body on the
        /// application's dispatcher, so the dialogs below are built on the UI thread and OnDrop
        /// itself returns before they open. Only media, iBooks and Applications menus react; every
        /// other category ignores drops.
        /// </summary>
        private void OnDrop(object inObject)
        {
            IDataObject dataObj = inObject as IDataObject;

            if (dataObj == null) return;

            // GetData with autoConvert false returns the dropped paths as a string array, or null
            // when no file list is present; null and empty arrays are skipped inside the
            // dispatched body.
            string[] data = dataObj.GetData(DataFormats.FileDrop, false) as string[];

            Thread thread = new Thread(new ThreadStart(delegate
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Looked up inside the dispatched action, so the device state is read when the
                    // drop is processed. A null device only means the AirSync branches are
                    // skipped.
                    IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                    GarviVo.Transfer.MediaTrans.AbstractProgress importer = null;
                    ProgressView importView = new ProgressView();
                    ProgressViewModel progressViewModel = null;

                    if (data != null && data.Length > 0)
                    {
                        switch (this.MenuResKey)
                        {
                            case LeftTreeNodesEnum.Category_Music:
                            case LeftTreeNodesEnum.Category_Movies:
                            case LeftTreeNodesEnum.Category_TVShow:
                            case LeftTreeNodesEnum.Category_MusicVideo:
                            case LeftTreeNodesEnum.Category_PodCasts:
                            case LeftTreeNodesEnum.Category_iTunesU:
                            case LeftTreeNodesEnum.Category_Audiobook:
                            case LeftTreeNodesEnum.Category_Ringtone:
                                {
                                    #region 导入 音乐 视频 PC

                                    bool flag = false;

                                    // AirSync devices need CommonTool.CheckAirSyncProcess to pass
                                    // before anything is imported; other devices, and an unknown
                                    // device, go ahead.
                                    if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                    {
                                        flag = CommonTool.CheckAirSyncProcess();
                                    }
                                    else
                                    {
                                        flag = true;
                                    }

                                    if (flag)
                                    {
                                        // True means a trial import limit was reached. The return
                                        // leaves the dispatched action entirely, not just the
                                        // switch.
                                        bool flag1 = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Import);
                                        if (flag1)
                                        {
                                            return;
                                        }

                                        importView = new ProgressView();
                                        importView.Owner = MainViewManager.getInstence().MainWindowObject;

                                        // Each dropped path becomes an import entry with IsVideo
                                        // false and MediaTypeInt 0. The importer learns the
                                        // category from ConvertNodesEnumByName applied to the
                                        // menu's enum name.
                                        List<TrackImportEntity> files = data.Select(f => new TrackImportEntity()
                                        {
                                            FilePath = f,
                                            IsVideo = false,
                                            MediaTypeInt = 0
                                        }).ToList();

                                        // Conversion cache folder from user settings, trimmed, and
                                        // handed to the importer as it stands.
                                        string convertPath = Settings.Default.ConvertCachePath.Trim();

                                        // AirSync devices use AirSyncImporter, all others
                                        // FileImporter, with identical arguments.
                                        if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                        {
                                            importer = new AirSyncImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), convertPath);
                                        }
                                        else
                                        {
                                            importer = new FileImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), convertPath);
                                        }

                                        // The progress view model receives the importer, this
                                        // category's media list view model, the device key and the
                                        // window it drives. ShowDialog blocks the dispatched
                                        // action until the window closes.
                                        progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);
                                        importView.DataContext = progressViewModel;
                                        importView.ShowDialog();
                                    }

                                    #endregion
                                    break;
                                }

                            // iBooks drops go through the same AirSync and limit checks, then
                            // BookFileImporter.
                            case LeftTreeNodesEnum.Category_iBooks:
                                {
                                    #region 导入 iBooks
                                    bool flag = false;

                                    if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                    {
                                        flag = CommonTool.CheckAirSyncProcess();
                                    }
                                    else
                                    {
                                        flag = true;
                                    }

                                    if (flag)
                                    {
                                        bool flag1 = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Import);
                                        if (flag1)
                                        {
                                            return;
                                        }

                                        importView = new ProgressView();
                                        // Books take the raw path array, with no per-file entries
                                        // and no conversion folder.
                                        importer = new BookFileImporter(this.IdentifyKey, data);
                                        progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);
                                        importView.DataContext = progressViewModel;
                                        importView.Owner = MainViewManager.getInstence().MainWindowObject;
                                        importView.ShowDialog();
                                    }
                                    #endregion
                                    break;
                                }

                            // Applications drops skip the AirSync check; only the limit check and
                            // the presence of the application view model gate them.
                            case LeftTreeNodesEnum.Category_Applications:
                                {
                                    #region 导入 applications
                                    // GetAppViewModel also reloads the export settings from the
                                    // device's AppConfigPlist; without an application view model
                                    // the drop is ignored.
                                    ApplicationViewModel appviewmodel = this.GetAppViewModel();
                                    if (appviewmodel != null)
                                    {
                                        bool flag1 = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Import);
                                        if (flag1)
                                        {
                                            return;
                                        }

                                        AppProgressView appImportWindow = new AppProgressView();
                                        // The archive type comes from appviewmodel.ExportToPCType
                                        // as just refreshed, whereas the Import toolbar action
                                        // always uses ARCHIVE_TYPE_IPA.
                                        GarviVo.Transfer.AppOperate.AbstractProgress importerApp = new AppInstall(this.IdentifyKey, data.ToList(), appviewmodel.ExportToPCType);

                                        AppProgressViewModel appProgressViewModel = new AppProgressViewModel(importerApp, appviewmodel, OperatingType.Import, this.IdentifyKey, appImportWindow);
                                        appImportWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                        appImportWindow.DataContext = appProgressViewModel;
                                        appImportWindow.ShowDialog();
                                    }
                                    #endregion
                                    break;
                                }
                        }
                    }
                }));
            }));
            // Invoke blocks this worker thread until the dispatched body, including any modal
            // dialog, has finished, so the thread ends when the dialogs close.
            thread.Start();
            return;
        }

        #endregion

     
        #region private function

        /// <summary>
        /// To iTunes
        /// </summary>
        public void ImportToiTunes()
        {
            // Sends the current selection to the iTunes library. When the library file is flagged
            // damaged it stops at once. Each branch follows the same order: collect the selection,
            // run the edition gate CheckSoftwareIsSqliteFree, run the export limit check, check
            // that the device is present, show the progress dialog, then count the use. Unless the
            // damage check returned, IsToiTunesData is set at the end even if nothing was sent,
            // and Reload later forwards that flag.
            MainViewManager mvm = MainViewManager.getInstence();
            if (mvm.IsItlDamage)
            {
                // When the tips window returns true the damaged-file windows are opened as well;
                // in both cases nothing is exported.
                bool isOpenItlTipsWindow = RepairiTunesLibrary.OpeniTunesLibraryTipsWindow();
                if(isOpenItlTipsWindow)
                {
                    RepairiTunesLibrary.OpenItlDamageFileWindows();
                }
                return;
            }

            // Categories not listed here do nothing, but still reach the IsToiTunesData assignment
            // after the switch.
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    {
                        #region 导出 iTunes

                        // Null when this category's page was never created; the branch then ends
                        // without any message.
                        MediaListViewModel mediaDataContext = this.GetMediaViewModel();
                        if (mediaDataContext != null)
                        {
                            List<Track> selectMediaTracks = null;
                            // Only entries still flagged IsSelected inside AllSelectTracks count,
                            // and each yields its underlying device Track; the query runs when
                            // ToList is called.
                            IEnumerable<Track> tracks = mediaDataContext.AllSelectTracks
                                .Where(t => t.IsSelected == true)
                                .Select(t => t.TrackEntity.Track);
                            if (tracks != null)
                            {
                                selectMediaTracks = tracks.ToList();
                            }

                            if (selectMediaTracks != null && selectMediaTracks.Count() > 0)
                            {
                               // False stops the export for a limited free edition, after that
                               // method has shown its purchase or trial window.
                               bool isReturn = this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes);
                               if (isReturn)
                               {

                                   // This break leaves the switch, so IsToiTunesData is still set
                                   // below.
                                   bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Export);
                                   if (isOpen)
                                   {
                                       break;
                                   }

                                   bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                   if (deviceExists)
                                   {
                                       ProgressView exporterWindow = new ProgressView();
                                       // Every to-iTunes export writes to the folder given by
                                       // CommonTool.ExportDefaultiTunesPath.
                                       string path = CommonTool.ExportDefaultiTunesPath();
                                       GarviVo.Transfer.MediaTrans.AbstractProgress exporter = null;

                                       // Books have their own exporter; every other media type
                                       // shares iTunesLibExporter.
                                       if (this.MenuResKey == LeftTreeNodesEnum.Category_iBooks)
                                       {
                                           exporter = new ExportiBookToiTunes(this.IdentifyKey, selectMediaTracks, path);
                                       }
                                       else
                                       {
                                           exporter = new iTunesLibExporter(this.IdentifyKey, selectMediaTracks, path);
                                       }

                                       // This overload takes no parent view model, so no list is
                                       // handed to the dialog for this export.
                                       ProgressViewModel progressViewModel = new ProgressViewModel(exporter, OperatingType.toiTunes, this.IdentifyKey, exporterWindow);
                                       
                                       exporterWindow.DataContext = progressViewModel;
                                       exporterWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                       exporterWindow.ShowDialog();
                                   }

                                   // Counted once the gates have passed, whether or not the device
                                   // was still present and the dialog was shown.
                                   this.RecordUseNumber(UseTypeEnum.toiTunes);
                               }
                            }
                            else
                            {
                                // Shown only when the selection is empty.
                                CommonTool.NoSelectMessage();
                            }
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Playlist:
                    {
                        #region 导出 playlist

                        PlayListViewModel playlistDataContext = this.GetPlayListViewModel();
                        if (playlistDataContext != null)
                        {
                            List<Track> selectedPlaylistTracks = null;
                            // In playlist mode the selection comes from PlaylistMediaTracks, the
                            // rows of the playlist being viewed.
                            IEnumerable<Track> tracks = playlistDataContext.PlaylistMediaTracks
                                .Where(t => t.IsSelected == true)
                                .Select(t => t.TrackEntity.Track);
                            
                            if (tracks != null)
                            {
                                selectedPlaylistTracks = tracks.ToList();
                            }

                            if (selectedPlaylistTracks != null && selectedPlaylistTracks.Count() > 0)
                            {
                                bool isReturn = this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes);
                                
                                if(isReturn)
                                {
                                    bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Export);
                                    if (isOpen)
                                    {
                                        break;
                                    }

                                    bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if (deviceExists)
                                    {
                                        ProgressView exporterWindow = new ProgressView();
                                        string path = CommonTool.ExportDefaultiTunesPath();
                                        iTunesLibExporter exporter = new iTunesLibExporter(this.IdentifyKey, selectedPlaylistTracks, path);
                                        ProgressViewModel progressViewModel = new ProgressViewModel(exporter, OperatingType.toiTunes, this.IdentifyKey, exporterWindow);
                                        exporterWindow.DataContext = progressViewModel;
                                        exporterWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                        exporterWindow.ShowDialog();
                                    }

                                    this.RecordUseNumber(UseTypeEnum.toiTunes);
                                }
                            }
                            else
                            {
                                CommonTool.NoSelectMessage();
                            }
                        }
                        #endregion

                        break;
                    }

                case LeftTreeNodesEnum.Category_Applications:
                    {
                        #region 导出 applications
                        // Application rows are ApplicationDetailViewModel items; the exporter
                        // receives their _applicationEntry values.
                        ApplicationViewModel appviewmodel = this.GetAppViewModel();
                        if (appviewmodel != null)
                        {
                            if (appviewmodel.ApplicationCollection != null)
                            {
                                // Lazy filter that runs again at Count and at the foreach below.
                                IEnumerable<ApplicationDetailViewModel> appselected = appviewmodel.ApplicationCollection
                                    .Where(a => a.IsSelected == true);

                                if (appselected != null && appselected.Count() > 0)
                                {
                                    bool isReturn = this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes);
                                    
                                    if(isReturn)
                                    {
                                        bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Export);
                                        if (isOpen)
                                        {
                                            break;
                                        }

                                        List<ApplicationEntry> appentryList = new List<ApplicationEntry>();
                                        foreach (ApplicationDetailViewModel ad in appselected)
                                        {
                                            appentryList.Add(ad._applicationEntry);
                                        }

                                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                                        
                                        if (ipod != null)
                                        {
                                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                            if (deviceExists)
                                            {
                                                AppProgressView appExportWindow = new AppProgressView();
                                                string path = CommonTool.ExportDefaultiTunesPath();
                                                // The device's app configuration supplies the
                                                // to-iTunes export type. The progress view model
                                                // gets null instead of a parent view model.
                                                AppConfigPlist appPlist = new AppConfigPlist(ipod);
                                                GarviVo.Transfer.AppOperate.AbstractProgress AppExporterToiTunes = new ExportAppToiTunes(this.IdentifyKey, appentryList, path, appPlist.AppExportToiTunesType);
                                                AppProgressViewModel appProgressViewModel = new AppProgressViewModel(AppExporterToiTunes, null, OperatingType.toiTunes, this.IdentifyKey, appExportWindow);
                                                appExportWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                                appExportWindow.DataContext = appProgressViewModel;
                                                appExportWindow.ShowDialog();
                                            }

                                            // Counted only when the device object was found, again
                                            // regardless of the presence check.
                                            this.RecordUseNumber(UseTypeEnum.toiTunes);
                                        }
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                        }
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Photos:
                    {
                        #region 导出 Photos
                        ToolsHelper.SysLog.LogMessager.WriteInfo("To iTunes Photos");
                        // Photo path: only selected items whose PhotoType is MOV are sent. A
                        // failing query is logged and treated like an empty selection, so both
                        // cases end in the PhotoView_toiTunes_tip message.
                        List<PhotoInfo> selectPhotoList = new List<PhotoInfo>();
                        PhotosViewModel photoVm = this.GetPhotosViewModel();
                        if (photoVm != null && photoVm.PhotoCollection != null)
                        {
                            try
                            {
                                selectPhotoList = photoVm.PhotoCollection
                                .Where(t => t.IsSelected == true && t.PhotoType == "MOV")
                                .Select(t => t._photoInfo).ToList();
                            }
                            catch(Exception ex)
                            {
                                selectPhotoList = null;
                                ToolsHelper.SysLog.LogMessager.WriteInfo("toiTunes Photos 1 Exception:" + ex.Message);
                            }
  
                            if (selectPhotoList != null && selectPhotoList.Count > 0)
                            {
                                // False here is logged as unsupported, and the user gets no
                                // message from this method.
                                bool isReturn = this.CheckSoftwareIsSqliteFree(UseTypeEnum.toiTunes);
                                if (isReturn)
                                {
                                    // A reached export limit is logged and leaves the switch.
                                    bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Export);
                                    if (isOpen)
                                    {
                                        ToolsHelper.SysLog.LogMessager.WriteInfo("Information Limit Ok");
                                        break;
                                    }

                                    string path = CommonTool.ExportDefaultiTunesPath();
                                    // The COM bridge is created and initialised before any use.
                                    // SetiTunesWindowMinmized must return true, otherwise the
                                    // export is skipped and only a log line is written.
                                    iTunesAnalyze.iTunesLibCom.TrackCOM itunesCOM = new iTunesAnalyze.iTunesLibCom.TrackCOM();
                                    itunesCOM.InitiTunesInstence();
                                    try
                                    {
                                        if (itunesCOM.SetiTunesWindowMinmized())
                                        {
                                            ProgressView exporterWindow = new ProgressView();
                                            // The exporter runs in toItunes mode with the live COM
                                            // object, while the dialog is labelled
                                            // OperatingType.toPC.
                                            PhotoExporter exporter = new PhotoExporter(this.IdentifyKey, selectPhotoList, path, "toItunes", itunesCOM);
                                            ProgressViewModel progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exporterWindow);
                                            exporterWindow.DataContext = progressViewModel;
                                            exporterWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                            exporterWindow.ShowDialog();
                                        }
                                        else
                                        {
                                            ToolsHelper.SysLog.LogMessager.WriteInfo("Not fund iTunes Windows");
                                        }
                                    }
                                    catch (Exception iex)
                                    {
                                        // Exceptions from the COM path are only logged; no count
                                        // is recorded for this branch in any case.
                                        ToolsHelper.SysLog.LogMessager.WriteInfo("toiTunes Photos Exception:" + iex.Message);
                                    }
                                }
                                else
                                {
                                    ToolsHelper.SysLog.LogMessager.WriteInfo("Not Support toiTunes");
                                }
                            }
                            else
                            {
                                // The tip is owned by the application's main window rather than
                                // MainWindowObject.
                                new TipWindow(TipType.Tip, LanguageResManager.GetResourceValue("PhotoView_toiTunes_tip"))
                                {
                                    Owner=System.Windows.Application.Current.MainWindow
                                }.ShowDialog();
                            }
                        }
                        else
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Not Photos PhotoCollection.");
                        }
                        #endregion
                        break;
                    }
            }

            // Reached after every case that did not return early, including empty or refused runs.
            MainWindowViewModel mwvm = mvm.MainWindowVm;
            if (mwvm != null)
                mwvm.IsToiTunesData = true;
        }

        /// <summary>
        /// 导出到 Playlist
        /// </summary>
        public void ToPlayList(string PlayListId)
        {
            // Adds the selected tracks to the device playlist whose id arrives as decimal text;
            // for example "42" becomes 42L through long.Parse. An empty id ends the call quietly.
            // No edition or limit checks run on this path. The single ProcedureView created here
            // is the one the chosen branch shows.
            ProcedureView procedureView = new ProcedureView();

            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    {
                        #region 选中的媒体操作 (音乐、视频等)

                        MediaListViewModel mediaDataContext = this.GetMediaViewModel();
                        if (mediaDataContext == null)
                            break;
                        // The selection is computed before the id test, so an empty id exits
                        // without the no-selection message.
                        List<Track> selectMediaTracks = mediaDataContext.AllSelectTracks
                            .Where(t => t.IsSelected == true)
                            .Select(t => t.TrackEntity.Track).ToList();
                        if (string.IsNullOrEmpty(PlayListId))
                            break;
                        if (selectMediaTracks != null && selectMediaTracks.Count > 0)
                        {
                            // long.Parse throws on text that is not a number, so callers must pass
                            // a numeric id.
                            long id = long.Parse(PlayListId);
                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (!deviceExists)
                            {
                                break;
                            }

                            // AddTrackToList gets the device key, the chosen tracks and the
                            // numeric playlist id; the procedure view model also receives the
                            // source list's view model.
                            AbstractProcedure proceduer = new AddTrackToList(this.IdentifyKey, selectMediaTracks, id);
                            ProcedureViewModel pvModel = new ProcedureViewModel(proceduer, mediaDataContext, procedureView);
                            procedureView.DataContext = pvModel;
                            procedureView.Owner = MainViewManager.getInstence().MainWindowObject;
                            procedureView.ShowDialog();
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Playlist:
                    {
                        #region 选中的播放列表操作（包含电影）

                        // Playlist mode reads the rows of the open playlist.
                        PlayListViewModel plpDataContext = this.GetPlayListViewModel();
                        if (plpDataContext != null)
                        {
                            List<Track> selectPlaylistTracks = plpDataContext.PlaylistMediaTracks
                                .Where(t => t.IsSelected == true)
                                .Select(t => t.TrackEntity.Track).ToList();

                            // In playlist mode an empty id or a missing playlist view model ends
                            // silently; only an empty selection shows a message.
                            if (!string.IsNullOrEmpty(PlayListId))
                            {
                                if (selectPlaylistTracks != null && selectPlaylistTracks.Count > 0)
                                {
                                    long id = long.Parse(PlayListId);
                                    bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if (!deviceExists)
                                    {
                                        break;
                                    }

                                    AbstractProcedure proceduer = new AddTrackToList(this.IdentifyKey, selectPlaylistTracks, id);
                                    ProcedureViewModel pvModel = new ProcedureViewModel(proceduer, plpDataContext, procedureView);
                                    procedureView.DataContext = pvModel;
                                    procedureView.Owner = MainViewManager.getInstence().MainWindowObject;
                                    procedureView.ShowDialog();
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }
                            }
                        }

                        #endregion
                        break;
                    }
            }
        }

        /// <summary>
        /// 导出到 设备
        /// </summary>
        public void ToDevice()
        {
            // Copies the selection from this device, or from the iTunes library, to another
            // connected device. First it builds the list of target devices, then each category
            // checks the selection, the edition gate, the chosen target, the limits and the
            // source's presence before opening the transfer dialog. If no other device qualifies,
            // NoSelectDevicesTips explains why.
            string sidentify = IdentifyKey;
            string didentify = "";

            // Keys of all connected devices from the connection manager; a null or empty list
            // leads straight to the no-target tip.
            List<string> souceDevicesIdentityList = ConnDevicesManager.getInstence().ConnDevicesSerialnumberList;
            if (souceDevicesIdentityList != null && souceDevicesIdentityList.Count > 0)
            {
                List<string> DevicesIdentityList = new List<string>();

                //移除正在操作的那个设备
                MainWindow mw = MainViewManager.getInstence().MainWindowObject;
                MainWindowViewModel mwm = mw.DataContext as MainWindowViewModel;

				// One handset can be listed twice, once plainly and once with the
				// DeviceBaseInfo.WIFI marker appended. querydevice is the other form of the source
				// key, so both forms are excluded. For example, a source S+WIFI gives querydevice
				// S, and a source S gives S+WIFI.
				string querydevice = "";

				if(sidentify.Contains(DeviceBaseInfo.WIFI))
				{
					// Replace removes every occurrence of the marker, not only a trailing one.
					querydevice = sidentify.Replace(DeviceBaseInfo.WIFI,"");
				}else
				{
					querydevice = sidentify + DeviceBaseInfo.WIFI;
				}

				// Lazy filter over the connected keys; it is evaluated again by Count and again by
				// the foreach.
				IEnumerable<string> cc = souceDevicesIdentityList.Where(c => {
					return c != sidentify && c != querydevice;
				});
                if (cc != null && cc.Count() > 0)
                {
                    foreach (string item in cc)
                    {
                        // A candidate is kept only if the main window has a tab whose
                        // DeviceIdentity equals it.
                        IEnumerable<TabHeaderViewModel> ee = mwm.TabButtonControlList.Where(t => { return t.DeviceIdentity == item; });
                        if(ee != null && ee.Count()>0)
                        {
                            DevicesIdentityList.Add(item);
                        }
                    }
                }

                // Candidates exist, so the category decides how the copy is done; categories not
                // listed do nothing.
                if (DevicesIdentityList != null && DevicesIdentityList.Count > 0)
                {
                    switch (this.MenuResKey)
                    {
                        case LeftTreeNodesEnum.Category_Music:
                        case LeftTreeNodesEnum.Category_Movies:
                        case LeftTreeNodesEnum.Category_TVShow:
                        case LeftTreeNodesEnum.Category_MusicVideo:
                        case LeftTreeNodesEnum.Category_PodCasts:
                        case LeftTreeNodesEnum.Category_iTunesU:
                        case LeftTreeNodesEnum.Category_Audiobook:
                        case LeftTreeNodesEnum.Category_Ringtone:
                            {
                                #region 选中的媒体操作 (音乐、视频等)

                                // Null when this category's page was never created; the branch
                                // then ends silently.
                                MediaListViewModel mediaDataContext = GetMediaViewModel();
                                if (mediaDataContext == null)
                                    break;

                                List<Track> selectMediaTracks = mediaDataContext.AllSelectTracks
                                    .Where(t => t.IsSelected == true)
                                    .Select(t => t.TrackEntity.Track).ToList();

                                if (selectMediaTracks != null && selectMediaTracks.Count > 0)
                                {
                                    // The edition gate runs before the target is asked for; false
                                    // stops the transfer here.
                                    if (!this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                        break;

                                    // An empty result means no target was taken, either because
                                    // the picker was not shown or because it closed without
                                    // confirming.
                                    didentify = this.SelectDeviceIdentify(DevicesIdentityList);
                                    if (!string.IsNullOrEmpty(didentify))
                                    {
                                        // The two-key overload checks the to-device limit for this
                                        // source and target pair.
                                        bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, didentify);
                                        if (isOpen)
                                        {
                                            break;
                                        }

                                        // Only the source device's presence is checked again here.
                                        bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                        if (deviceExists)
                                        {
                                            GarviVo.Transfer.MediaTrans.AbstractProgress BetweenDevice = null;
                                            ProgressView siDeviceTransfer = new ProgressView();
                                            
                                            // BetweenDevices gets the node type from GetToNodes,
                                            // for example Category_Movies for the Movies menu. The
                                            // progress view model receives the destination
                                            // device's view model stored under this same
                                            // MenuTitle.
                                            BetweenDevice = new BetweenDevices(this.IdentifyKey, didentify, selectMediaTracks, this.GetToNodes());

                                            ProgressViewModel siDeviceViewModel = new ProgressViewModel(BetweenDevice, this.GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, siDeviceTransfer);
                                            
                                            siDeviceTransfer.DataContext = siDeviceViewModel;
                                            siDeviceTransfer.Owner = MainViewManager.getInstence().MainWindowObject;
                                            siDeviceTransfer.ShowDialog();
                                        }

                                        // Counted once a target was chosen and the limits passed,
                                        // even if the source vanished before the dialog.
                                        this.RecordUseNumber(UseTypeEnum.toDevice);
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }

                                #endregion
                                break;
                            }

                        case LeftTreeNodesEnum.Category_iBooks:
                            {
                                #region 选中的媒体操作 (音乐、视频等)

                                // Books follow the same steps as the media branch above.
                                MediaListViewModel mediaDataContext = GetMediaViewModel();
                                if (mediaDataContext == null)
                                    break;

                                List<Track> selectMediaTracks = mediaDataContext.AllSelectTracks
                                    .Where(t => t.IsSelected == true)
                                    .Select(t => t.TrackEntity.Track).ToList();

                                if (selectMediaTracks != null && selectMediaTracks.Count > 0)
                                {
                                    if (!this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                        break;

                                    didentify = this.SelectDeviceIdentify(DevicesIdentityList);

                                    if (!string.IsNullOrEmpty(didentify))
                                    {
                                        bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, didentify);
                                        if (isOpen)
                                        {
                                            break;
                                        }

                                        bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                        if (deviceExists)
                                        {
                                            GarviVo.Transfer.MediaTrans.AbstractProgress BooksBetweenDevice = null;
                                            ProgressView siDeviceTransfer = new ProgressView();

                                            // Books go through BookBetweenDevice with the same
                                            // arguments.
                                            BooksBetweenDevice = new BookBetweenDevice(this.IdentifyKey, didentify, selectMediaTracks, this.GetToNodes());
                                            
                                            ProgressViewModel siDeviceViewModel = new ProgressViewModel(BooksBetweenDevice, this.GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, siDeviceTransfer);
                                            
                                            siDeviceTransfer.DataContext = siDeviceViewModel;
                                            siDeviceTransfer.Owner = MainViewManager.getInstence().MainWindowObject;
                                            siDeviceTransfer.ShowDialog();
                                        }

                                        this.RecordUseNumber(UseTypeEnum.toDevice);
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }

                                #endregion
                                break;
                            }

                        case LeftTreeNodesEnum.Category_iTunesAllLib:
                        case LeftTreeNodesEnum.Category_iTunesLib:
                        case LeftTreeNodesEnum.Category_iTunesLibPlayList:
                            {
                                #region 选中的iTunes媒体

                                // Library mode reads the shared library view model from the main
                                // window, not from any device's dictionary.
                                iTunesLibViewModel itunesLibmediaDataContext = this.GetiTunesLibViewModel();
                                if (itunesLibmediaDataContext == null)
                                    break;

                                // Lazy filter; each later Where and Count runs it again over
                                // ITunesLibMediaTracks.
                                IEnumerable<iTunesLibTrackViewModel> itunesLibMediaList = itunesLibmediaDataContext.ITunesLibMediaTracks.Where(i => { return i.IsSelected == true; });
                                if (itunesLibMediaList != null && itunesLibMediaList.Count() > 0)
                                {
                                    #region Check Split 

                                    // This branch keeps usage in the shared UseiTunesConfig.plist
                                    // (isiTunes true). If the feature was used before and the
                                    // edition is IsProSplitFree, the Buynow window is shown and
                                    // the transfer stops. Otherwise that edition sees the
                                    // TryThisFeature window, but its result is not consulted, so
                                    // the transfer goes on either way. IsRegister is not consulted
                                    // on this path.
                                    SoftwareInfo info = SoftwareInfo.getInstence();
                                    bool isReturn = this.CheckSplitProIsUse(UseTypeEnum.toDevice, true);
                                    if (isReturn && info.IsProSplitFree)
                                    {
                                        this.OpenButtonInformationWindow(UseTypeEnum.toDevice, true);
                                        break;
                                    }
                                    else
                                    {
                                        if (info.IsProSplitFree)
                                        {
                                            //没有试用过时，强制弹出Harass窗口
                                            this.OpenButtonInformationWindow(UseTypeEnum.toDevice, false);
                                        }
                                    }

                                    #endregion

                                    // Same picker as the device branches; an empty key ends the
                                    // branch.
                                    didentify = this.SelectDeviceIdentify(DevicesIdentityList);

                                    if (!string.IsNullOrEmpty(didentify))
                                    {
                                        // Checks the destination device's import limit, since the
                                        // library files are imported into it.
                                        bool isOpen = this.CheckiTunesOpenInformationWindow(didentify, ShareViewModel.TransferType.Import);
                                        if (isOpen)
                                        {
                                            break;
                                        }

                                        // Null if the destination is no longer known; every
                                        // sub-import below then does nothing.
                                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(didentify);
                                        #region 导入书籍

                                        // The selection is split by library media type. Books and
                                        // podcasts go to BookFileImporter by file path; ringtones
                                        // and everything else go through ImporterPart. One song,
                                        // one podcast and one ringtone therefore give up to three
                                        // separate dialogs, books first.
                                        string[] importBooks = itunesLibMediaList
                                            .Where(d => d._track._mediaTypeInt == (int)iTunesAnalyze.Entity.ItlMediaType.Books || d._track._mediaTypeInt == (int)iTunesAnalyze.Entity.ItlMediaType.Podcast)
                                            .Select(d => d.Location).ToArray();

                                        if (importBooks != null && importBooks.Count() > 0 && ipod != null)
                                        {
                                            // Devices without iBook support get a tip naming the
                                            // device and the unsupported kind instead; the other
                                            // groups still run.
                                            if (ipod.DeviceInfo.IsSupportIBook)
                                            {
                                                GarviVo.Transfer.MediaTrans.AbstractProgress importer = new BookFileImporter(didentify, importBooks);
                                                ProgressView importView = new ProgressView();
                                                ProgressViewModel progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.toDevice, this.IdentifyKey, didentify, importView);
                                                importView.DataContext = progressViewModel;
                                                importView.Owner = MainViewManager.getInstence().MainWindowObject;
                                                importView.ShowDialog();
                                            }
                                            else
                                            {
                                                // The localised message takes the device name as its
                                                // first placeholder and the text iBook as its
                                                // second.
                                                string strTips = string.Format(LanguageResManager.GetResourceValue("MSG_IMP_Device_Supported_Media"), ipod.DeviceInfo.DeviceName, "iBook");
                                                new TipWindow(TipType.Tip, strTips)
                                                {
                                                    Owner = MainViewManager.getInstence().MainWindowObject
                                                }.ShowDialog();
                                            }
                                        }

                                        #endregion

                                        #region 铃声
                                        // Ringtone entries carry the library Track and
                                        // IsContainMediaType true, so each file keeps its library
                                        // media type.
                                        List<TrackImportEntity> importRings = itunesLibMediaList
                                            .Where(d => d._track._mediaTypeInt == (int)iTunesAnalyze.Entity.ItlMediaType.Ringtone)
                                            .Select(d => new TrackImportEntity()
                                            {
                                                FilePath = d.Location,
                                                IsVideo = d._track.IsVideo,
                                                MediaTypeInt = d._track._mediaTypeInt,
                                                IsContainMediaType = true,
                                                Track = d._track
                                            }).ToList();



                                        if (importRings != null && importRings.Count() > 0 && ipod != null)
                                        {
                                            // The type is passed by name; Category_Ringtone sends
                                            // these entries down the track path of ImporterPart.
                                            ImporterPart(didentify, importRings, ipod, LeftTreeNodesEnum.Category_Ringtone.ToString());
                                        }


                                        #endregion

                                        #region 其他的媒体类型

                                        // Everything that is not a book, podcast or ringtone, for
                                        // example songs and videos.
                                        List<TrackImportEntity> audioVideos = itunesLibMediaList
                                            .Where(d => d._track._mediaTypeInt != (int)iTunesAnalyze.Entity.ItlMediaType.Books
                                                && d._track._mediaTypeInt != (int)iTunesAnalyze.Entity.ItlMediaType.Podcast
                                                && d._track._mediaTypeInt != (int)iTunesAnalyze.Entity.ItlMediaType.Ringtone)
                                            .Select(d => new TrackImportEntity()
                                            {
                                                FilePath = d.Location,
                                                IsVideo = d._track.IsVideo,
                                                MediaTypeInt = d._track._mediaTypeInt,
                                                IsContainMediaType = true,
                                                Track = d._track
                                            }).ToList();

                                        if (audioVideos != null && audioVideos.Count() > 0 && ipod != null)
                                        {
                                            // The left menu selected in the library view decides
                                            // how the remaining files are sent. If its
                                            // Distinguishedkind equals the Apps kind they are
                                            // installed as applications; otherwise SummaryShow is
                                            // used and they go through iTunesToDevice. Only the
                                            // first selected menu is consulted.
                                            IEnumerable<LeftMenuDetailViewModel> selectMenu = itunesLibmediaDataContext.LeftMenuCollection
                                                .Where(i => { return i.IsSelected == true; });
                                            Nodes mediatype = Nodes.SummaryShow;
                                            if (selectMenu != null && selectMenu.Count() > 0)
                                            {
                                                if (selectMenu.First()._menuItem.Distinguishedkind == (int)iTunesAnalyze.LibraryAnalyze.iTunesType.Apps)
                                                {
                                                    mediatype = Nodes.Category_Applications;
                                                }
                                            }

                                            // Nodes member name, compared by text inside
                                            // ImporterPart.
                                            ImporterPart(didentify, audioVideos, ipod, mediatype.ToString());
                                        }

                                        #endregion

                                        // Library transfers are counted in the shared iTunes
                                        // record file, not the per-device one.
                                        this.RecordiTunesUseNumber(UseTypeEnum.toDevice);
                                    }
                                }
                                else
                                {
                                    CommonTool.NoSelectMessage();
                                }

                                #endregion
                                break;
                            }

                        case LeftTreeNodesEnum.Category_Applications:
                            {
                                #region 选中的Applications操作 
                                // Applications go from device to device with AppBetweenPodInstall,
                                // using the source device's AppExportToDeviceType.
                                ApplicationViewModel appviewmodel = GetAppViewModel();
                                if (appviewmodel != null)
                                {
                                    IEnumerable<ApplicationDetailViewModel> appselected = appviewmodel.ApplicationCollection
                                        .Where(a => a.IsSelected == true);
                                    if (appselected != null && appselected.Count() > 0)
                                    {
                                        // The edition gate runs before any target is chosen.
                                        if(!this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                            break;

                                        didentify = this.SelectDeviceIdentify(DevicesIdentityList);

                                        if(!string.IsNullOrEmpty(didentify))
                                        {
                                            bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, didentify);
                                            if (isOpen)
                                            {
                                                break;
                                            }

                                            // The transfer receives the underlying
                                            // ApplicationEntry objects of the selected rows.
                                            List<ApplicationEntry> appentryList = new List<ApplicationEntry>();
                                            foreach (ApplicationDetailViewModel ad in appselected)
                                            {
                                                appentryList.Add(ad._applicationEntry);
                                            }

                                            AppProgressView AppImporter = new AppProgressView();
                                            IPod destipod = CIPodManager.getInstence().GetCIPodByKey(didentify);
                                            IPod currentpod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);

                                            // Both devices must still be known to CIPodManager;
                                            // otherwise nothing happens and nothing is counted.
                                            if (destipod != null && currentpod != null)
                                            {
                                                bool isExGoOn = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                                if(!isExGoOn)
                                                {
                                                    break;
                                                }

                                                AppConfigPlist appPlist = new AppConfigPlist(currentpod);
                                                // The export type comes from the source device's
                                                // configuration, not the destination's.
                                                GarviVo.Transfer.AppOperate.AbstractProgress AppExporterBetweenPad = new AppBetweenPodInstall(this.IdentifyKey, didentify, appentryList, appPlist.AppExportToDeviceType);
                                                AppProgressViewModel progressViewModel = new AppProgressViewModel(AppExporterBetweenPad, appviewmodel,
                                                    OperatingType.toDevice, this.IdentifyKey, didentify, AppImporter);
                                                AppImporter.Owner = MainViewManager.getInstence().MainWindowObject;
                                                AppImporter.DataContext = progressViewModel;
                                                AppImporter.ShowDialog();

                                                // Unlike the media branches, the use is counted only
                                                // after the dialog has run.
                                                this.RecordUseNumber(UseTypeEnum.toDevice);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        CommonTool.NoSelectMessage();
                                    }
                                }
                                #endregion
                                break;
                            }

                        case LeftTreeNodesEnum.Category_Playlist:
                            {
                                #region 选中的播放列表操作（包含电影）

                                PlayListViewModel plpDataContext = this.GetPlayListViewModel();
                                if (plpDataContext != null)
                                {
                                    // Playlist rows are copied with BetweenDevices too; for the
                                    // Playlist menu GetToNodes yields SummaryShow.
                                    IEnumerable<Track> tracks = plpDataContext.PlaylistMediaTracks
                                        .Where(t => t.IsSelected == true)
                                        .Select(t => t.TrackEntity.Track);

                                    List<Track> selectPlaylistTracks = null;
                                    if (tracks != null)
                                    {
                                        selectPlaylistTracks = tracks.ToList();
                                    }

                                    if (selectPlaylistTracks != null && selectPlaylistTracks.Count() > 0)
                                    {
                                        if (!this.CheckSoftwareIsSqliteFree(UseTypeEnum.toDevice))
                                            break;

                                        didentify = this.SelectDeviceIdentify(DevicesIdentityList);
                                        if (!string.IsNullOrEmpty(didentify))
                                        {

                                            bool isOpen = this.CheckOpenInformationWindow(this.IdentifyKey, didentify);
                                            if (isOpen)
                                            {
                                                break;
                                            }

                                            GarviVo.Transfer.MediaTrans.AbstractProgress BetweenDevice = null;

                                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                            if (deviceExists)
                                            {
                                                // The node type from GetToNodes is SummaryShow here,
                                                // because Category_Playlist falls to the default
                                                // case.
                                                BetweenDevice = new BetweenDevices(this.IdentifyKey, didentify, selectPlaylistTracks
                                                    ,this.GetToNodes());
                                                ProgressView siDeviceTransfer = new ProgressView();
                                                ProgressViewModel siDeviceViewModel = new ProgressViewModel(BetweenDevice, this.GetMediaViewModel(didentify), OperatingType.toDevice, this.IdentifyKey, didentify, siDeviceTransfer);
                                                siDeviceTransfer.DataContext = siDeviceViewModel;
                                                siDeviceTransfer.Owner = MainViewManager.getInstence().MainWindowObject;
                                                siDeviceTransfer.ShowDialog();
                                            }

                                            // Counted even when the source device was gone and no
                                            // dialog was shown.
                                            this.RecordUseNumber(UseTypeEnum.toDevice);
                                        }
                                    }
                                    else
                                    {
                                        CommonTool.NoSelectMessage();
                                    }
                                }

                                #endregion
                                break;
                            }
                    }
                }
                else
                {
                    // Reached when every connected device was this one, in either key form, or had
                    // no tab.
                    this.NoSelectDevicesTips();
                }
            }
            else
            {
                // Reached when there are no connected devices at all.
                this.NoSelectDevicesTips();
            }
        }

        /// <summary>
        /// Picks the message key by mode: the three iTunes library menus get
        /// Message_iTunes_nothave_toDevices, all device menus get Message_nothave_toDevices.
        /// </summary>
        private void NoSelectDevicesTips()
        {
            if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList)
            {
                CommonTool.NoSelectMessage(LanguageResManager.GetResourceValue("Message_iTunes_nothave_toDevices"));
            }
            else
            {
                CommonTool.NoSelectMessage(LanguageResManager.GetResourceValue("Message_nothave_toDevices"));
            }
        }

        /// <summary>
        /// Sends library entries to device dInfinity. For AirSync devices CheckAirSyncProcess must
        /// pass first. mediaTypeInfo is an enum member name: anything other than
        /// Category_Applications sends the entries' library Track objects through iTunesToDevice,
        /// while Category_Applications installs the file paths with AppInstall, using the
        /// destination's application view model. Both progress view models get an empty source key.
        /// </summary>
        private void ImporterPart(string dInfinity, List<TrackImportEntity> fileList, IPod pod, string mediaTypeInfo)
        {
            bool flagAirSync = false;
            ProgressViewModel teransViewModel = null;
            GarviVo.Transfer.MediaTrans.AbstractProgress transfer = null;

            ProgressView progress = new ProgressView();
            // A null device skips the AirSync check and counts as passed.
            if (pod != null && pod.DeviceInfo.IsAirSync)
            {
                flagAirSync = CommonTool.CheckAirSyncProcess();
            }
            else
            {
                flagAirSync = true;
            }

            if (flagAirSync)
            {
                // Compared by name, so the caller's Nodes.Category_Applications matches
                // LeftTreeNodesEnum.Category_Applications as long as both members carry that name.
                if (mediaTypeInfo != LeftTreeNodesEnum.Category_Applications.ToString())
                {
                    string convPath = Settings.Default.ConvertCachePath.Trim();
                    List<iTunesAnalyze.Entity.Track> tempTracks = new List<iTunesAnalyze.Entity.Track>();
                    foreach (TrackImportEntity tk in fileList)
                    {
                        tempTracks.Add(tk.Track);
                    }
                    // iTunesToDevice receives only the Track objects, not the FilePath values of
                    // fileList; the null and false arguments are passed as they stand.
                    transfer = new iTunesToDevice(dInfinity, tempTracks, null, false, convPath);
                    teransViewModel = new ProgressViewModel(transfer, this.GetMediaViewModel(dInfinity), OperatingType.toDevice, "", dInfinity, progress);
                    progress.DataContext = teransViewModel;
                    progress.Owner = MainViewManager.getInstence().MainWindowObject;
                    progress.ShowDialog();
                }
                else
                {
                    List<string> files = new List<string>();
                    foreach (TrackImportEntity tk in fileList)
                    {
                        files.Add(tk.FilePath);
                    }
                    AppProgressView AppImporter = new AppProgressView();
                    ApplicationViewModel appviewmodel = null;
                    // The destination's application view model is found under the
                    // Category_Applications key; without it no install starts.
                    if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(dInfinity))
                    {
                        Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[dInfinity];
                        if (keyCollection.ContainsKey(LeftTreeNodesEnum.Category_Applications.ToString()))
                        {
                            appviewmodel = keyCollection[LeftTreeNodesEnum.Category_Applications.ToString()] as ApplicationViewModel;
                        }
                    }
                    if(appviewmodel != null)
                    {
                        // The archive type follows the destination's ExportToPCType as last set on
                        // that view model.
                        GarviVo.Transfer.AppOperate.AbstractProgress AppImportBetweenPad = new AppInstall(dInfinity, files, appviewmodel.ExportToPCType);
                        AppProgressViewModel progressViewModel = new AppProgressViewModel(AppImportBetweenPad, appviewmodel,
                            OperatingType.toDevice, "", dInfinity, AppImporter);
                        AppImporter.Owner = MainViewManager.getInstence().MainWindowObject;
                        AppImporter.DataContext = progressViewModel;
                        AppImporter.ShowDialog();
                    }
                    
                }
            }
        }

        /// <summary>
        /// 打开Setting页面
        /// </summary>
        private void SwitchSettingPage()
        {
            // Shows this device's settings page in the main content area. The SettingViewModel is
            // cached in the device's dictionary under the literal key setting. The first call
            // creates the view and its view model and loads the view; later calls reuse the cached
            // model, refresh its device-option visibility and load its _settingvm. Nothing happens
            // if the device has no dictionary entry.
            SettingViewModel settingModel = null;
            MainWindowViewModel mwVm = MainViewManager.getInstence().MainWindowVm;
            // Goes through the main window's DevicesViewModel rather than this instance's
            // property.
            if (mwVm.DevicesViewModel.DictionaryDeviceControl.ContainsKey(IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = mwVm.DevicesViewModel.DictionaryDeviceControl[IdentifyKey];
                // A value stored under setting that is not a SettingViewModel would make the as
                // cast yield null.
                if (keyCollection.ContainsKey("setting"))
                {
                    settingModel = keyCollection["setting"] as SettingViewModel;
                    settingModel.SetDevicesOptionVisibility();
                    mwVm.LoadControl = settingModel._settingvm;
                }
                else
                {
                    // The new view model is cached before the view is loaded, so the next call
                    // takes the reuse branch.
                    SettingView settingControl = new SettingView();
                    settingModel = new SettingViewModel(IdentifyKey, settingControl);
                    keyCollection.Add("setting", settingModel);
                    settingControl.DataContext = settingModel;
                    mwVm.LoadControl = settingControl;
                }
            }

        }

        /// <summary>
        /// 刷新本地 mvc 
        /// </summary>
        protected void Reload()
        {
            // Refreshes the view model of this category. Every lookup uses MenuTitle, so each
            // branch finds its own type under the enum name.
            if (this.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
            {
                VoiceMemosViewModel vmviewmodel = this.GetVoiceMemosViewModel();
                if (vmviewmodel != null)
                {
                    vmviewmodel.RefreshVoiceMemos();
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Summary)
            {
                // The summary page stores a DeviceInfoViewModel under Category_Summary.
                DeviceInfoViewModel deviceviewmodel = this.GetDeviceInfoViewModel();
                deviceviewmodel.RefreshDeviceInfo();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Applications)
            {
                ApplicationViewModel appviewmodel = this.GetAppViewModel();
                appviewmodel.RefreshApp();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
            {
                PlayListViewModel playlistviewmodel = this.GetPlayListViewModel();
                playlistviewmodel.RefreshPlayList();
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib
                || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib
                || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList)
            {
                // Library refresh: the shared library view model is refreshed for this device key.
                iTunesLibViewModel itunesvm = this.GetiTunesLibViewModel();
                bool isAudiobook = false;
                string MenuItem_Audiobook = LanguageResManager.GetResourceValue("iTunesLibrary_Menu_Audiobook");
                // The audiobook flag depends on the current language resource, because
                // MenuDisplayTitle is compared with the localised iTunesLibrary_Menu_Audiobook
                // text.
                if (MenuDisplayTitle == MenuItem_Audiobook)
                {
                    isAudiobook = true;
                }
                // IsToiTunesData, set by ImportToiTunes, is forwarded to the library refresh;
                // nothing is refreshed when the main window view model is missing.
                MainWindowViewModel mvm = MainViewManager.getInstence().MainWindowVm;
                if (mvm != null)
                {
                    itunesvm.RefreshiTunesLibInfo(this.IdentifyKey, isAudiobook, mvm.IsToiTunesData);
                }
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Photos)
            {
                // Photos reload their own collection.
                PhotosViewModel photoVm = this.GetPhotosViewModel();
                photoVm.ReLoadPhoto();
            }
            else
            {
                // All other categories refresh through a MediaListViewModel when one is stored
                // under MenuTitle.
                MediaListViewModel mediaviewmodel = this.GetMediaViewModel();
                if (mediaviewmodel != null)
                {
                    mediaviewmodel.Refresh();
                }
            }
        }

        /// <summary>
        /// 导入本地文件到设备
        /// </summary>
        public void Import()
        {
            // Lets the user pick local files and imports them into this device for the current
            // category. Each branch opens an OpenFileDialog whose filter reads
            // label(patterns)|patterns; a label Music with patterns *.mp3;*.m4a would give
            // Music(*.mp3;*.m4a)|*.mp3;*.m4a. After a non-empty pick, limit and device checks run
            // before the modal progress dialog.
            string filter = "";
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            OpenFileDialog dialog = null;
            DialogResult DResult;
            GarviVo.Transfer.MediaTrans.AbstractProgress importer = null;
            ProgressView importView = null;
            ProgressViewModel progressViewModel = null;
            bool checkALAC = false;
            bool checkWAVE = false; 

            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    {
                        #region 导入 音乐 视频 PC

                        bool flag = false;

                        if (ipod != null && ipod.DeviceInfo.IsAirSync)
                        {
                            flag = CommonTool.CheckAirSyncProcess();
                        }
                        else
                        {
                            flag = true;
                        }

                        // A failed AirSync check ends the action before the file dialog opens.
                        if (!flag)
                        {
                            break;
                        }

                        dialog = new OpenFileDialog();
                        dialog.Multiselect = true;
                        // The helper is told that video is supported only when the device reports
                        // IsSupportVideo; a null device counts as no video support.
                        filter = CommonTools.GetSupportFilterFile(this.MenuResKey.ToString(), ipod != null && ipod.DeviceInfo.IsSupportVideo);
                        filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(this.MenuResKey.ToString()), filter, filter);
                        
                        dialog.Filter = filter;
                        DResult = dialog.ShowDialog();
                        if (DResult == DialogResult.OK)
                        {
                            // FileNames holds every picked path because Multiselect is on.
                            string[] data = dialog.FileNames;
                            if (data.Length > 0)
                            {
                                // A reached import limit returns from Import and skips all
                                // remaining steps.
                                bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Import);
                                if(isReturn)
                                {
                                    return;
                                }

                                // Ringtone imports first open the ringtone configuration window
                                // for this device, before the progress dialog.
                                if (this.MenuResKey == LeftTreeNodesEnum.Category_Ringtone && this.GetMediaViewModel() != null)
                                {
                                    this.GetMediaViewModel().DialogRingToneConfigWindow(this.IdentifyKey);
                                }
                                
                                importView = new ProgressView();

                                // In the main window's Filter layout the media list reloads its
                                // filter before the import starts.
                                ViewLayout viewLayout = ViewLayout.Routine;
                                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                                if (mainWindow != null)
                                {
                                    MainWindowViewModel mwVm = mainWindow.DataContext as MainWindowViewModel;
                                    if (mwVm != null)
                                    {
                                        viewLayout = mwVm.CurrViewlayout;
                                    }
                                }

                                if (viewLayout == ViewLayout.Filter)
                                {
                                    MediaListViewModel medivm = this.GetMediaViewModel();
                                    if (medivm != null)
                                    {
                                        medivm.LoadFilter();
                                    }
                                }

                                // Picked paths become import entries with no media type, exactly
                                // as for drops.
                                List<TrackImportEntity> files = data.Select(f => new TrackImportEntity()
                                {
                                    FilePath = f,
                                    IsVideo = false,
                                    MediaTypeInt = 0
                                }).ToList();

                                string convertPath = Settings.Default.ConvertCachePath.Trim();

                                if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                {
                                    importer = new AirSyncImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), convertPath);
                                }
                                else
                                {
                                    importer = new FileImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), convertPath);
                                }

                                // The presence check runs after the importer was built; if the
                                // device is gone, the dialog is not shown.
                                bool IsExGoOn = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                if (!IsExGoOn)
                                {
                                    break;
                                }

                                progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);
                                importView.DataContext = progressViewModel;
                                importView.Owner = MainViewManager.getInstence().MainWindowObject;
                                importView.ShowDialog();
                            }
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_iBooks:
                    {
                        #region 导入 iBooks

                        dialog = new OpenFileDialog();
                        dialog.Multiselect = true;
                        // iBooks use GetSupportFile, which also reports ALAC and WAVE flags
                        // through the out parameters.
                        filter = CommonTools.GetSupportFile(this.MenuResKey.ToString(),out checkALAC, out checkWAVE, ipod != null && ipod.DeviceInfo.IsSupportVideo);
                        filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(this.MenuResKey.ToString()), filter, filter);

                        dialog.Filter = filter;
                        DResult = dialog.ShowDialog();
                        if (DResult == DialogResult.OK)
                        {
                            string[] data = dialog.FileNames;
                            if (data.Length > 0)
                            {
                                bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Import);
                                if(isReturn)
                                {
                                    return;
                                }

                                bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                if (!deviceExists)
                                {
                                    break;
                                }
                                importView = new ProgressView();
                                importer = new BookFileImporter(this.IdentifyKey, data);
                                progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);
                                importView.DataContext = progressViewModel;
                                importView.Owner = MainViewManager.getInstence().MainWindowObject;

                                importView.ShowDialog();
                            }
                        }
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Applications:
                    {
                        #region 导入 applications

                        // Applications use the same GetSupportFile helper for their filter.
                        dialog = new OpenFileDialog();
                        dialog.Multiselect = true;
                        filter = CommonTools.GetSupportFile(this.MenuResKey.ToString(), out checkALAC, out checkWAVE, ipod != null && ipod.DeviceInfo.IsSupportVideo);
                        filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(this.MenuResKey.ToString()), filter, filter);
                        dialog.Filter = filter;
                        DResult = dialog.ShowDialog();
                        if (DResult == DialogResult.OK)
                        {
                            string[] data = dialog.FileNames;
                            if (data.Length > 0)
                            {
                                bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Import);
                                if(isReturn)
                                {
                                    return;
                                }

                                // Both the application view model and the device object are needed
                                // before anything is installed.
                                ApplicationViewModel appviewmodel = this.GetAppViewModel();
                                IPod currentpod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
                                if (appviewmodel != null && currentpod != null)
                                {
                                    bool isExGoOn = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if(!isExGoOn)
                                    {
                                        break;
                                    }

                                    AppConfigPlist appPlist = new AppConfigPlist(currentpod);

                                    AppProgressView appImportWindow = new AppProgressView();

                                    // Manual app imports always use the ARCHIVE_TYPE_IPA archive
                                    // type.
                                    GarviVo.Transfer.AppOperate.AbstractProgress appImporter = new AppInstall(this.IdentifyKey, data.ToList(), ArchiveTypeEnum.ARCHIVE_TYPE_IPA);
                                    AppProgressViewModel appProgressViewModel = new AppProgressViewModel(appImporter, appviewmodel, OperatingType.Import, this.IdentifyKey, appImportWindow);
                                    appImportWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                                    appImportWindow.DataContext = appProgressViewModel;
                                    appImportWindow.ShowDialog();
                                }
                            }
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Playlist:
                    {
                        #region 导入 Playlist

                        // Files can be added only to a selected playlist that is neither smart nor
                        // a purchases list.
                        PlayListViewModel playlistviewmodel = this.GetPlayListViewModel();
                        PlayListDetailViewModel pldetailviewmodel = CheckIsSmartPlaylist();

                        if (pldetailviewmodel != null && pldetailviewmodel.IsSmartPlaylist != true
                            && pldetailviewmodel.IsPurchases != true && playlistviewmodel != null)
                        {
                            dialog = new OpenFileDialog();
                            dialog.Multiselect = true;
                            // The filter lists every supported media type (Category_AllMedia),
                            // while the label still uses the Playlist resource.
                            filter = CommonTools.GetSupportFilterFile(LeftTreeNodesEnum.Category_AllMedia.ToString(),ipod != null && ipod.DeviceInfo.IsSupportVideo);

                            filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(this.MenuResKey.ToString()), filter, filter);
                            dialog.Filter = filter;
                            DResult = dialog.ShowDialog();
                            if (DResult == DialogResult.OK)
                            {
                                string[] data = dialog.FileNames;
                                if (data.Length > 0)
                                {
                                    // Unlike the other branches, a reached limit breaks out of the
                                    // switch rather than returning; the effect is the same because
                                    // nothing follows the switch.
                                    bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Import);
                                    if(isReturn)
                                    {
                                        break;
                                    }

                                    List<TrackImportEntity> files = data.Select(f => new TrackImportEntity()
                                    {
                                        FilePath = f,
                                        IsVideo = false,
                                        MediaTypeInt = 0,
                                    }).ToList();

                                    string convertPath = Settings.Default.ConvertCachePath.Trim();
                                    GarviVo.Transfer.MediaTrans.AbstractProgress addToPlaylist = null;
                                    bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if (!deviceExists)
                                    {
                                        break;
                                    }

                                    // For the master playlist the files are only imported with
                                    // SummaryShow. For any other playlist its Id is passed as an
                                    // extra argument to the same importer type.
                                    if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                    {
                                        if (pldetailviewmodel.IsMaster)
                                        {
                                            addToPlaylist = new AirSyncImporter(this.IdentifyKey, files, Nodes.SummaryShow, convertPath);
                                        }
                                        else
                                        {
                                            addToPlaylist = new AirSyncImporter(this.IdentifyKey, files, Nodes.SummaryShow, pldetailviewmodel.Id, convertPath);
                                        }

                                    }
                                    else
                                    {
                                        if (pldetailviewmodel.IsMaster)
                                        {
                                            addToPlaylist = new FileImporter(this.IdentifyKey, files, Nodes.SummaryShow, convertPath);
                                        }
                                        else
                                        {
                                            addToPlaylist = new FileImporter(this.IdentifyKey, files, Nodes.SummaryShow, pldetailviewmodel.Id, convertPath);
                                        }
                                    }

                                    ProgressView progress = new ProgressView();
                                    // The trailing true is an extra flag of this ProgressViewModel
                                    // overload, used here only for playlist imports.
                                    ProgressViewModel viewmodel = new ProgressViewModel(addToPlaylist, playlistviewmodel, OperatingType.Import, this.IdentifyKey, progress, true);
                                    progress.DataContext = viewmodel;
                                    progress.Owner = MainViewManager.getInstence().MainWindowObject;
                                    progress.ShowDialog();
                                }
                            }
                        }
                        else
                        {
                            // Explains the refusal. A playlist that is both smart and a purchases
                            // list gets the purchases message, because it is assigned last. With
                            // no selected playlist nothing is shown.
                            string mssage = "";
                            if (pldetailviewmodel != null)
                            {
                                if (pldetailviewmodel.IsSmartPlaylist)
                                {
                                    mssage = string.Format(LanguageResManager.GetResourceValue("Playlist_SmartPlaylist_Tips"), pldetailviewmodel.Name);
                                }
                                if (pldetailviewmodel.IsPurchases)
                                {
                                    mssage = string.Format(LanguageResManager.GetResourceValue("Playlist_PurchasesPlaylist_Tips"), pldetailviewmodel.Name);
                                }
                                CommonTool.NoSelectMessage(mssage);
                            }
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_VoiceMemos:
                    {
                        #region 导入 voice

                        // Voice memo import gets past the file dialog only on AirSync devices; for
                        // other devices the picked files are not imported. No trial-limit check
                        // runs on this path.
                        bool flag = false;

                        if (ipod != null && ipod.DeviceInfo.IsAirSync)
                        {
                            flag = CommonTool.CheckAirSyncProcess();
                        }
                        else
                        {
                            flag = true;
                        }

                        if (!flag)
                        {
                            break;
                        }

                        dialog = new OpenFileDialog();
                        dialog.Multiselect = true;
                        filter = CommonTools.GetSupportFilterFile(this.MenuResKey.ToString(), ipod != null && ipod.DeviceInfo.IsSupportVideo);

                        filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(this.MenuResKey.ToString()), filter, filter);
                        dialog.Filter = filter;
                        DResult = dialog.ShowDialog();
                        if (DResult == DialogResult.OK)
                        {
                            string[] data = dialog.FileNames;
                            if (data.Length > 0)
                            {
                                importView = new ProgressView();
                                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;

                                List<TrackImportEntity> files = data.Select(f => new TrackImportEntity()
                                {
                                    FilePath = f,
                                    IsVideo = false,
                                    MediaTypeInt = 0
                                }).ToList();

                                string convertPath = Settings.Default.ConvertCachePath.Trim();

                                // The importer is built before the presence check; a missing
                                // device ends the branch without a dialog.
                                if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                {
                                    importer = new AirSyncImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()), convertPath);
                                    bool IsExGoOn = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if (!IsExGoOn)
                                    {
                                        break;
                                    }

                                    progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);
                                    
                                    importView.DataContext = progressViewModel;
                                    importView.Owner = mainWindow;
                                    importView.ShowDialog();
                                }
                            }
                        }

                        #endregion
                        break;
                    }

                // Photos have no import; the case does nothing.
                case LeftTreeNodesEnum.Category_Photos:

                    break;

                case LeftTreeNodesEnum.Category_Summary:
                    {
                        #region 导入 文件列表页

                        // The summary page imports any supported media, using the SummaryShow node
                        // for both the filter and the importer.
                        bool flagAirSync = false;

                        if (ipod != null && ipod.DeviceInfo.IsAirSync)
                        {
                            flagAirSync = CommonTool.CheckAirSyncProcess();
                        }
                        else
                        {
                            flagAirSync = true;
                        }

                        if (flagAirSync)
                        {
                            dialog = new OpenFileDialog();
                            dialog.Multiselect = true;
                            // The filter label and patterns both come from the SummaryShow name
                            // rather than the menu's own key.
                            filter = CommonTools.GetSupportFilterFile(Nodes.SummaryShow.ToString(), ipod != null && ipod.DeviceInfo.IsSupportVideo);

                            filter = string.Format("{0}({1})|{2}", LanguageResManager.GetResourceValue(Nodes.SummaryShow.ToString()), filter, filter);

                            dialog.Filter = filter;
                            DResult = dialog.ShowDialog();
                            if (DResult == DialogResult.OK)
                            {
                                string[] data = dialog.FileNames;
                                if (data.Length > 0)
                                {
                                    bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Import);
                                    if(isReturn)
                                    {
                                        break;
                                    }

                                    bool isExGoOn = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                    if (isExGoOn)
                                    {
                                        importView = new ProgressView();
                                        List<TrackImportEntity> files = data.Select(f => new TrackImportEntity()
                                        {
                                            FilePath = f,
                                            IsVideo = false,
                                            MediaTypeInt = 0
                                        }).ToList();

                                        string convertPath = Settings.Default.ConvertCachePath.Trim();

                                        if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                        {
                                            importer = new AirSyncImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(Nodes.SummaryShow.ToString()), convertPath);
                                        }
                                        else
                                        {
                                            importer = new FileImporter(this.IdentifyKey, files, CommonTool.ConvertNodesEnumByName(Nodes.SummaryShow.ToString()), convertPath);
                                        }

                                        progressViewModel = new ProgressViewModel(importer, this.GetMediaViewModel(), OperatingType.Import, this.IdentifyKey, importView);

                                        importView.DataContext = progressViewModel;
                                        importView.Owner = MainViewManager.getInstence().MainWindowObject;
                                        importView.ShowDialog();
                                    }
                                }
                            }
                        }

                        #endregion
                        break;
                    }
            }


        }

        /// <summary>
        /// Export设备对应的内容到本地
        /// </summary>
        public void Export()
        {
            // Copies the selection to a folder chosen through CommonTool.folderDialog, with one
            // branch per category. An empty folder path ends the export without further steps. The
            // media list view model is fetched up front because only the final branch needs it.
            MediaListViewModel mediaModel = this.GetMediaViewModel();
            string folderPath = "";
            GarviVo.Transfer.MediaTrans.AbstractProgress exporter = null;

            ProgressView exportWindow = new ProgressView();
            Window mainWindow = MainViewManager.getInstence().MainWindowObject;

            ProgressViewModel progressViewModel = null;

            if (this.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
            {
                #region Export Voice Memos

                // Voice memos: the selection comes from VoiceMemosDetailCollection.
                VoiceMemosViewModel vmviewmodel = this.GetVoiceMemosViewModel();
                List<VoiceMemosDetailViewModel> selected = vmviewmodel.VoiceMemosDetailCollection
                    .Where(v => { return v.IsSelected == true; }).ToList<VoiceMemosDetailViewModel>();
                if (selected != null && selected.Count > 0)
                {
                    // The folder is asked for only after a non-empty selection, and the limit
                    // check runs only after a folder was given.
                    folderPath = CommonTool.folderDialog();
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Export);
                        if(isReturn)
                        {
                            return;
                        }

                        List<RecordingEntry> tempRecordings = new List<RecordingEntry>();
                        foreach (VoiceMemosDetailViewModel v in selected)
                        {
                            // A recording with Time -1 cannot be exported: a tip is shown, the
                            // list is cleared and the loop stops, so one such memo cancels the
                            // whole export. For example, three selected memos with the second at
                            // -1 export nothing.
                            if(v.Time == -1)
                            {
                                string TipMsg = LanguageResManager.GetResourceValue("MSG_VoiceM_Cannot_Export");
                                new TipWindow(TipType.Tip, TipMsg) 
                                {
                                    Owner = MainViewManager.getInstence().MainWindowObject
                                }.ShowDialog();
                                tempRecordings.Clear();
                                break;
                            }

                            tempRecordings.Add(v._recordEntry);
                        }

                        // Nothing runs if the loop cleared the list.
                        if (tempRecordings != null && tempRecordings.Count > 0)
                        {
                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (deviceExists)
                            {
                                exporter = new RecordingExporter(this.IdentifyKey, tempRecordings, folderPath);
                                progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exportWindow);
                                exportWindow.DataContext = progressViewModel;
                                exportWindow.Owner = mainWindow;
                                exportWindow.ShowDialog();
                            }
                        }
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                    return;
                }

                #endregion
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Applications)
            {
                #region Export Applications

                // Applications are backed up with AppBackup into the chosen folder, using the
                // device's AppExportToPCType.
                ApplicationViewModel appviewmodel = this.GetAppViewModel();
                ObservableCollection<ApplicationDetailViewModel> appCollection = appviewmodel.ApplicationCollection;
                List<ApplicationDetailViewModel> selected = null;
                IEnumerable<ApplicationDetailViewModel> apps = appCollection.Where(p => p.IsSelected == true);
                if (apps != null)
                {
                    selected = apps.ToList();
                }
                if (selected != null && selected.Count > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Export);
                        if(isReturn)
                        {
                            return;
                        }

                        List<ApplicationEntry> appentryList = new List<ApplicationEntry>();
                        foreach (ApplicationDetailViewModel ad in selected)
                        {
                            appentryList.Add(ad._applicationEntry);
                        }
                        // Without the device object no backup starts, even after the folder was
                        // chosen.
                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);

                        if (ipod != null)
                        {
                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (deviceExists)
                            {
                                AppConfigPlist appPlist = new AppConfigPlist(ipod);
                                AppProgressView appExportWindow = new AppProgressView();
                                var appExporter = new AppBackup(this.IdentifyKey, appentryList, folderPath,appPlist.AppExportToPCType);
                                AppProgressViewModel appProgressViewModel = new AppProgressViewModel(appExporter, appviewmodel, OperatingType.toPC, this.IdentifyKey, appExportWindow);
                                appExportWindow.DataContext = appProgressViewModel;
                                appExportWindow.Owner = mainWindow;
                                appExportWindow.ShowDialog();
                            }
                        }
                    }

                }
                else
                {
                    CommonTool.NoSelectMessage();
                    return;
                }

                #endregion
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Playlist)
            {
                #region Export 播放列表在ipod

                // Playlist rows are exported with the same FileExporter as plain media.
                PlayListViewModel playlistviewmodel = this.GetPlayListViewModel();
                List<Track> selectedPlaylistTracks = playlistviewmodel.PlaylistMediaTracks
                    .Where(t => t.IsSelected == true)
                    .Select(t => t.TrackEntity.Track).ToList();

                if (selectedPlaylistTracks != null && selectedPlaylistTracks.Count > 0)
                {
                    folderPath = CommonTool.folderDialog();
                    if (!string.IsNullOrEmpty(folderPath))
                    {
                        bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Export);
                        if(isReturn)
                        {
                            return;
                        }

                        bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                        if (deviceExists)
                        {
                            exporter = new FileExporter(this.IdentifyKey, selectedPlaylistTracks, folderPath);
                            progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exportWindow);
                            exportWindow.DataContext = progressViewModel;
                            exportWindow.Owner = mainWindow;
                            exportWindow.ShowDialog();
                        }
                    }
                }
                else
                {
                    CommonTool.NoSelectMessage();
                    return;
                }

                #endregion
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList
                || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib
                || this.MenuResKey == LeftTreeNodesEnum.Category_iTunesLib)
            {
                #region Export iTunes Library

                // Library files are exported by iTunesFileExporter from the library's own
                // locations. There is no limit or device check, and the progress view model gets
                // an empty device key.
                iTunesLibViewModel itunesLibViewModel = this.GetiTunesLibViewModel();
                if (itunesLibViewModel != null)
                {
                    IEnumerable<iTunesLibTrackViewModel> selecklist = itunesLibViewModel.ITunesLibMediaTracks.Where(i => { return i.IsSelected == true; });
                    if (selecklist != null && selecklist.Count() > 0)
                    {
                        folderPath = CommonTool.folderDialog();
                        if (!string.IsNullOrEmpty(folderPath))
                        {
                            // The exporter receives the library Track objects behind the selected
                            // rows.
                            List<iTunesAnalyze.Entity.Track> selectedMediaTracks = new List<iTunesAnalyze.Entity.Track>();
                            foreach (iTunesLibTrackViewModel t in selecklist)
                            {
                                selectedMediaTracks.Add(t._track);
                            }

                            exporter = new iTunesFileExporter(selectedMediaTracks, folderPath, true);
                            progressViewModel = new ProgressViewModel(exporter, null, OperatingType.toPC, "", exportWindow);
                            exportWindow.DataContext = progressViewModel;
                            exportWindow.Owner = mainWindow;
                            exportWindow.ShowDialog();
                        }
                    }
                    else
                    {
                        CommonTool.NoSelectMessage();
                        return;
                    }
                }

                #endregion
            }
            else if (this.MenuResKey == LeftTreeNodesEnum.Category_Photos)
            {
                #region Export Photos

                // Unlike the to-iTunes path, every selected photo is exported, not just MOV items.
                List<PhotoInfo> selectPhotoList = new List<PhotoInfo>();
                PhotosViewModel photoVm = this.GetPhotosViewModel();

                if (photoVm != null && photoVm.PhotoCollection != null)
                {
                    selectPhotoList = photoVm.PhotoCollection
                        .Where(t => t.IsSelected == true)
                        .Select(t => t._photoInfo).ToList();

                    if (selectPhotoList != null && selectPhotoList.Count > 0)
                    {
                        folderPath = CommonTool.folderDialog();
                        if (!string.IsNullOrEmpty(folderPath))
                        {
                            // The export goes ahead only when no limit was reached.
                            if (!this.CheckOpenInformationWindow(this.IdentifyKey ,ShareViewModel.TransferType.Export))
                            {
                                //Check Device
                                bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                if (deviceExists)
                                {
                                    exporter = new PhotoExporter(this.IdentifyKey, selectPhotoList, folderPath);
                                    progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exportWindow);
                                    exportWindow.DataContext = progressViewModel;
                                    exportWindow.Owner = mainWindow;
                                    exportWindow.ShowDialog();
                                }
                            }
                        }
                    }
                }

                #endregion
            }
            else
            {
                if (mediaModel != null)
                {
                    #region Export 一般媒体内容

                    List<Track> selectedMediaTracks = null;
                    // The selection source depends on the main window's layout: FilterMediaTracks
                    // in the Filter layout, AllSelectTracks otherwise.
                    ViewLayout viewLayout = ViewLayout.Routine;
                    if (mainWindow != null)
                    {
                        MainWindowViewModel mvm = mainWindow.DataContext as MainWindowViewModel;
                        if (mvm != null)
                        {
                            viewLayout = mvm.CurrViewlayout;
                        }
                    }

                    if (viewLayout == ViewLayout.Filter)
                    {
                        selectedMediaTracks = mediaModel.FilterMediaTracks
                            .Where(t => t.IsSelected == true)
                            .Select(t => t.TrackEntity.Track).ToList();
                    }
                    else
                    {
                        selectedMediaTracks = mediaModel.AllSelectTracks
                            .Where(t => t.IsSelected == true)
                            .Select(t => t.TrackEntity.Track).ToList();
                    }

                    if (selectedMediaTracks != null && selectedMediaTracks.Count > 0)
                    {
                        folderPath = CommonTool.folderDialog();
                        if (!string.IsNullOrEmpty(folderPath))
                        {
                            bool isReturn = this.CheckOpenInformationWindow(this.IdentifyKey, ShareViewModel.TransferType.Export);
                            if(isReturn)
                            {
                                return;
                            }

                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (deviceExists)
                            {
                                // Books use BooksExporter, the other media kinds FileExporter;
                                // both report through the same window.
                                switch (this.MenuResKey)
                                {
                                    case LeftTreeNodesEnum.Category_Music:
                                    case LeftTreeNodesEnum.Category_Movies:
                                    case LeftTreeNodesEnum.Category_TVShow:
                                    case LeftTreeNodesEnum.Category_MusicVideo:
                                    case LeftTreeNodesEnum.Category_PodCasts:
                                    case LeftTreeNodesEnum.Category_iTunesU:
                                    case LeftTreeNodesEnum.Category_Audiobook:
                                    case LeftTreeNodesEnum.Category_Ringtone:
                                        {
                                            exporter = new FileExporter(this.IdentifyKey, selectedMediaTracks, folderPath);
                                            progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exportWindow);
                                            exportWindow.DataContext = progressViewModel;
                                            break;
                                        }
                                    case LeftTreeNodesEnum.Category_iBooks:
                                        {
                                            exporter = new BooksExporter(this.IdentifyKey, selectedMediaTracks, folderPath);
                                            progressViewModel = new ProgressViewModel(exporter, OperatingType.toPC, this.IdentifyKey, exportWindow);
                                            exportWindow.DataContext = progressViewModel;
                                            break;
                                        }
                                }

                                // Owner and ShowDialog are set after the switch, once for both
                                // exporter kinds.
                                exportWindow.Owner = mainWindow;
                                exportWindow.ShowDialog();
                            }
                        }
                    }
                    else
                    {
                        CommonTool.NoSelectMessage();
                    }

                    #endregion
                }
            }
        }

        /// <summary>
        /// 删除设备中的文件
        /// </summary>
        public void Delete()
        {
            // Removes the selection from the device after a confirmation that shows the number of
            // items. Media and playlist deletions also pass the AirSync check and a presence
            // check. Voice memos hand over to their own view model, and applications are
            // uninstalled with AppRemove.
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            AbstractProcedure proceduer = null;
            ProcedureView deleteProcedure = new ProcedureView();
            ProcedureViewModel deleteProcedureViewModel = null;

            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                case LeftTreeNodesEnum.Category_Movies:
                case LeftTreeNodesEnum.Category_TVShow:
                case LeftTreeNodesEnum.Category_MusicVideo:
                case LeftTreeNodesEnum.Category_PodCasts:
                case LeftTreeNodesEnum.Category_iTunesU:
                case LeftTreeNodesEnum.Category_iBooks:
                case LeftTreeNodesEnum.Category_Audiobook:
                case LeftTreeNodesEnum.Category_Ringtone:
                    {
                        #region 选中的媒体操作 (音乐、视频等)

                        // Null when the page was never created; the delete then ends silently.
                        MediaListViewModel mediaDataContext = GetMediaViewModel();
                        if (mediaDataContext == null)
                            break;

                        List<Track> selectMediaTracks = null;
                        IEnumerable<Track> tracks = mediaDataContext.AllSelectTracks
                            .Where(t => t.IsSelected == true)
                            .Select(t => t.TrackEntity.Track);
                        if (tracks != null)
                        {
                            selectMediaTracks = tracks.ToList();
                        }

                        if (selectMediaTracks != null && selectMediaTracks.Count() > 0)
                        {
                            //删除的提示
                            bool flagMsg = CommonTool.ConfirmDelete(selectMediaTracks.Count());
                            // A false answer from ConfirmDelete ends the delete with nothing
                            // removed.
                            if (!flagMsg)
                            {
                                break;
                            }

                            // AirSync devices must pass CheckAirSyncProcess before tracks are
                            // deleted; a null device counts as passed.
                            bool flagAirSync = false;

                            if (ipod != null && ipod.DeviceInfo.IsAirSync)
                            {
                                flagAirSync = CommonTool.CheckAirSyncProcess();
                            }
                            else
                            {
                                flagAirSync = true;
                            }

                            if (!flagAirSync)
                                break;

                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (deviceExists)
                            {
                                // DeleteTrack gets the category node from the menu's enum name
                                // through ConvertNodesEnumByName.
                                proceduer = new DeleteTrack(this.IdentifyKey, selectMediaTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()));
                                
                                deleteProcedureViewModel = new ProcedureViewModel(proceduer, mediaDataContext, deleteProcedure);

                                deleteProcedure.DataContext = deleteProcedureViewModel;
                                deleteProcedure.Owner = MainViewManager.getInstence().MainWindowObject;
                                deleteProcedure.ShowDialog();
                            }
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                            return;
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Applications:
                    {
                        #region 选中的Applications操作 
                        // Applications: the selection is taken from ApplicationCollection of this
                        // device's application view model.
                        ApplicationViewModel appviewmodel = this.GetAppViewModel();

                        ObservableCollection<ApplicationDetailViewModel> appCollection = appviewmodel.ApplicationCollection;
                        List<ApplicationDetailViewModel> selectedApp = null;

                        IEnumerable<ApplicationDetailViewModel> apps = appCollection.Where(p => p.IsSelected == true);
                        if (apps != null)
                        {
                            selectedApp = apps.ToList();
                        }
                        if (selectedApp != null && selectedApp.Count > 0)
                        {
                            //删除的提示
                            bool flagMsg = CommonTool.ConfirmDelete(selectedApp.Count());
                            // Declining the confirmation removes nothing.
                            if (!flagMsg)
                            {
                                break;
                            }

                            List<ApplicationEntry> appentryList = new List<ApplicationEntry>();
                            foreach (ApplicationDetailViewModel ad in selectedApp)
                            {
                                appentryList.Add(ad._applicationEntry);
                            }

                            // The presence check runs after the entries were collected; a missing
                            // device ends the branch.
                            bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                            if (!deviceExists)
                            {
                                break;
                            }

                            // The uninstall runs in a ProcedureView, but with an
                            // AppProgressViewModel labelled OperatingType.Import.
                            ProcedureView appDeleteProcedure = new ProcedureView(); 
                            GarviVo.Transfer.AppOperate.AbstractProgress appRemover = new AppRemove(this.IdentifyKey, appentryList);
                            AppProgressViewModel appProgressViewModel = new AppProgressViewModel(appRemover, appviewmodel,
                                OperatingType.Import, this.IdentifyKey, appDeleteProcedure);
                            appDeleteProcedure.Owner = MainViewManager.getInstence().MainWindowObject;
                            appDeleteProcedure.DataContext = appProgressViewModel;
                            appDeleteProcedure.ShowDialog();
                        }
                        else
                        {
                            CommonTool.NoSelectMessage();
                            return;
                        }
                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_VoiceMemos:
                    {
                        #region 删除 VoiceMemos

                        VoiceMemosViewModel vmviewmodel = this.GetVoiceMemosViewModel();
                        if (vmviewmodel != null)
                        {
                            // Everything for voice memos, including any selection check, is left
                            // to DeleteVoiceMemos.
                            vmviewmodel.DeleteVoiceMemos();
                        }

                        #endregion
                        break;
                    }

                case LeftTreeNodesEnum.Category_Playlist:
                    {
                        #region 选中的播放列表
                        PlayListViewModel plpDataContext = this.GetPlayListViewModel();
                        if (plpDataContext == null)
                            break;

                        PlayListDetailViewModel pldetailviewmodel = CheckIsSmartPlaylist();

                        // Only smart playlists are refused here; purchases playlists may be
                        // edited, unlike in Import.
                        if (pldetailviewmodel != null && pldetailviewmodel.IsSmartPlaylist != true)
                        {
                            List<Track> selectPlaylistTracks = null;
                            IEnumerable<Track> tracks = plpDataContext.PlaylistMediaTracks
                                .Where(t => t.IsSelected == true)
                                .Select(t => t.TrackEntity.Track);
                            if (tracks != null)
                            {
                                selectPlaylistTracks = tracks.ToList();
                            }
                            if (selectPlaylistTracks != null && selectPlaylistTracks.Count() > 0)
                            {
                                //删除的提示
                                bool flagMsg = CommonTool.ConfirmDelete(selectPlaylistTracks.Count());
                                // Declining the confirmation removes nothing.
                                if (!flagMsg)
                                {
                                    break;
                                }

                                bool flagAirSync = false;

                                if (ipod != null && ipod.DeviceInfo.IsAirSync)
                                {
                                    flagAirSync = CommonTool.CheckAirSyncProcess();
                                }
                                else
                                {
                                    flagAirSync = true;
                                }

                                if (!flagAirSync)
                                    break;

                                bool deviceExists = ToolsHelperView.IsDeviceExist(this.IdentifyKey);
                                if (deviceExists)
                                {
                                    // The master and purchases lists delete the tracks from the
                                    // device with DeleteTrack, using the extra true flag of
                                    // ProcedureViewModel. Any other playlist only loses the
                                    // entries, by playlist Id, through RemoveTrackFromList.
                                    if (pldetailviewmodel.IsMaster || pldetailviewmodel.IsPurchases)
                                    {
                                        proceduer = new DeleteTrack(this.IdentifyKey, selectPlaylistTracks, CommonTool.ConvertNodesEnumByName(this.MenuResKey.ToString()));
                                        deleteProcedureViewModel = new ProcedureViewModel(proceduer, plpDataContext, true, deleteProcedure);
                                        deleteProcedure.DataContext = deleteProcedureViewModel;
                                        deleteProcedure.Owner = MainViewManager.getInstence().MainWindowObject;
                                        deleteProcedure.ShowDialog();
                                        break;
                                    }
                                    else
                                    {
                                        proceduer = new RemoveTrackFromList(this.IdentifyKey, selectPlaylistTracks, pldetailviewmodel.Id);
                                        deleteProcedureViewModel = new ProcedureViewModel(proceduer, plpDataContext, deleteProcedure);
                                        deleteProcedure.DataContext = deleteProcedureViewModel;
                                        deleteProcedure.Owner = MainViewManager.getInstence().MainWindowObject;
                                        deleteProcedure.ShowDialog();
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                CommonTool.NoSelectMessage();
                                return;
                            }
                        }
                        else
                        {
                            // Reached for a smart playlist or no selected playlist; only the first
                            // case shows a message.
                            string mssage = "";
                            if (pldetailviewmodel != null)
                            {
                                if (pldetailviewmodel.IsSmartPlaylist)
                                {
                                    mssage = string.Format(LanguageResManager.GetResourceValue("Playlist_SmartPlaylist_Tips"), pldetailviewmodel.Name);
                                }
                                if (pldetailviewmodel.IsPurchases)
                                {
                                    mssage = string.Format(LanguageResManager.GetResourceValue("Playlist_PurchasesPlaylist_Tips"), pldetailviewmodel.Name);
                                }
                                CommonTool.NoSelectMessage(mssage);
                            }
                        }

                        #endregion
                        break;
                    }
            }
        }

        /// <summary>
        /// 菜单项目对对应的Action类型
        /// </summary>
        /// <returns></returns>
        private Nodes GetToNodes()
        {
            // Maps the menu category to the Nodes member of the same name for the transfers
            // between devices. Summary, Playlist, Photos and the iTunes menus fall to SummaryShow.
            // For example, Category_Ringtone gives Nodes.Category_Ringtone and Category_Playlist
            // gives Nodes.SummaryShow.
            Nodes mtype;
            switch (this.MenuResKey)
            {
                case LeftTreeNodesEnum.Category_Music:
                    mtype = Nodes.Category_Music;
                    break;
                case LeftTreeNodesEnum.Category_Movies:
                    mtype = Nodes.Category_Movies;
                    break;
                case LeftTreeNodesEnum.Category_TVShow:
                    mtype = Nodes.Category_TVShow;
                    break;
                case LeftTreeNodesEnum.Category_MusicVideo:
                    mtype = Nodes.Category_MusicVideo;
                    break;
                case LeftTreeNodesEnum.Category_PodCasts:
                    mtype = Nodes.Category_PodCasts;
                    break;
                case LeftTreeNodesEnum.Category_iTunesU:
                    mtype = Nodes.Category_iTunesU;
                    break;
                case LeftTreeNodesEnum.Category_Audiobook:
                    mtype = Nodes.Category_Audiobook;
                    break;
                case LeftTreeNodesEnum.Category_Ringtone:
                    mtype = Nodes.Category_Ringtone;
                    break;
                case LeftTreeNodesEnum.Category_Applications:
                    mtype = Nodes.Category_Applications;
                    break;
                case LeftTreeNodesEnum.Category_VoiceMemos:
                    mtype = Nodes.Category_VoiceMemos;
                    break;
                case LeftTreeNodesEnum.Category_iBooks:
                    mtype = Nodes.Category_iBooks;
                    break;

                default:
                    mtype = Nodes.SummaryShow;
                    break;
            }
            return mtype;
        }

        /// <summary>
        /// 选择设备标识
        /// </summary>
        /// <param name="DevicesIdentityList"></param>
        /// <returns></returns>
        private string SelectDeviceIdentify(List<string> DevicesIdentityList)
        {
            // Opens ToDeviceWindow for the candidates and returns the chosen key. The window is
            // shown only when the view model reports IsTwoDevices. Otherwise, or when IsToDevice
            // is still false after the window closes, the result is an empty string, which every
            // caller treats as a reason to stop.
            string destItentify = "";
            ToDeviceWindow todeviceview = new ToDeviceWindow();
            ToDeviceSelectViewModel todevicemodel = new ToDeviceSelectViewModel(DevicesIdentityList, todeviceview);
            todeviceview.DataContext = todevicemodel;
            todeviceview.Owner = MainViewManager.getInstence().MainWindowObject;
            // The window is not opened unless the view model reports IsTwoDevices.
            if (todevicemodel.IsTwoDevices)
            {
                todeviceview.ShowDialog();
                if (todevicemodel.IsToDevice)
                {
                    destItentify = todevicemodel.SelectDeviceIdentity;
                }
            }

            return destItentify;
        }

        private bool CheckiTunesOpenInformationWindow(string didenify, ShareViewModel.TransferType transfertype)
        {
            // Limit check for transfers from the library to a device. Only editions that are not
            // AppPro, not registered and not IsProSplitFree see the information window. After it
            // closes, true is returned if the destination reached its import limit; every other
            // edition always gets false.
            bool isReturn = false;
            SoftwareInfo info = SoftwareInfo.getInstence();
            if (info.ProgramBaseInfo.AppType != ProgramType.AppPro && !info.IsRegister && !info.IsProSplitFree)
            {
                InformationWindow LimtWindow = new InformationWindow();
                LimtWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                ShareViewModel.InformationViewModel model = new ShareViewModel.InformationViewModel(LimtWindow, ShareViewModel.InformationType.harass, transfertype,didenify);
                LimtWindow.DataContext = model;
                LimtWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                LimtWindow.ShowDialog();

                // The count is read only after the window has closed.
                if (TransLimitManager.IsReachImportLimitedCnt(didenify))
                {
                    isReturn = true;
                }
            }

            return isReturn;
        }

        private bool CheckOpenInformationWindow(string sidentify, string didentify)
        {
            // Same check for copies between devices. The window receives both keys, and the result
            // is IsReachToDeviceLimitedCnt for this source and destination pair.
            bool isReturn = false;
            SoftwareInfo info = SoftwareInfo.getInstence();
            if (info.ProgramBaseInfo.AppType != ProgramType.AppPro && !info.IsRegister && !info.IsProSplitFree)
            {
                InformationWindow LimtWindow = new InformationWindow();
                ShareViewModel.InformationViewModel model = new ShareViewModel.InformationViewModel(LimtWindow, ShareViewModel.InformationType.harass, sidentify, didentify);
                LimtWindow.DataContext = model;
                LimtWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                LimtWindow.ShowDialog();

                if (TransLimitManager.IsReachToDeviceLimitedCnt(sidentify, didentify))
                {
                    isReturn = true;
                }
            }

            return isReturn;
        }

        /// <summary>
        /// 打开试用窗口
        /// </summary>
        private bool CheckOpenInformationWindow(string sidentify, ShareViewModel.TransferType transfertype)
        {
            // Same check for single-device import or export. Export reads IsReachExportLimitedCnt;
            // every other TransferType reads the import limit. Qualifying editions always see the
            // window before the count is read, and callers stop when true comes back.
            bool isReturn = false;
            SoftwareInfo info = SoftwareInfo.getInstence();
            if (info.ProgramBaseInfo.AppType != ProgramType.AppPro && !info.IsRegister && !info.IsProSplitFree)
            {
                InformationWindow LimtWindow = new InformationWindow();
                ShareViewModel.InformationViewModel model = new ShareViewModel.InformationViewModel(LimtWindow, ShareViewModel.InformationType.harass, transfertype,sidentify );
                LimtWindow.DataContext = model;
                LimtWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
                LimtWindow.ShowDialog();

                if (transfertype == ShareViewModel.TransferType.Export)
                {
                    if (TransLimitManager.IsReachExportLimitedCnt(sidentify))
                    {
                        isReturn = true;
                    }
                }
                else
                {
                    if (TransLimitManager.IsReachImportLimitedCnt(sidentify))
                    {
                        isReturn = true;
                    }
                }
            }

            return isReturn;
        }

        /// <summary>
        /// 打开按钮触发的窗口
        /// </summary>
        /// <param name="userType"></param>
        /// <param name="isNoUse"></param>
        /// <returns></returns>
        private bool OpenButtonInformationWindow(UseTypeEnum userType, bool isNoUse)
        {
            FreeHarassWindow harassWindow = new FreeHarassWindow();
            FreeHarassViewModel model = null;
            // Shows FreeHarassWindow modally and returns the view model's IsExecute once it
            // closes. isNoUse true offers the Buynow button and loads content with true; false
            // offers TryThisFeature and loads content with false. Only CheckSoftwareIsSqliteFree
            // uses the return value to decide whether to continue.
            if (isNoUse)
            {
                model = new FreeHarassViewModel(harassWindow, userType, HarassButtonType.Buynow, false);
                model.LoadHarassContent(true);
            }
            else
            {
                model = new FreeHarassViewModel(harassWindow, userType, HarassButtonType.TryThisFeature, false);
                model.LoadHarassContent(false);
            }

            harassWindow.DataContext = model;
            harassWindow.Owner = MainViewManager.getInstence().MainWindowObject as Window;
            harassWindow.ShowDialog();

            return model.IsExecute;
        }

        /// <summary>
        /// Last usage record read from a plist, keyed by UseTypeEnum name, each value a dictionary
        /// with IsUseNum and LastDate. It is shared by CheckSplitProIsUse and CommandRecordMethod,
        /// so a later read that yields no data leaves the previous contents in place.
        /// </summary>
        Dictionary<string, object> datadict;

        /// <summary>
        /// 拥有分割功能的专业版软件，是否使用过该功能
        /// </summary>
        /// <returns>真表示已经使用过该功能</returns>
        private bool CheckSplitProIsUse(UseTypeEnum userType, bool isiTunes)
        {
            bool isReturn = false;
            string path = "";
            // Returns true only when the usage plist exists, parses to a dictionary, has an entry
            // under userType's name, and that entry's IsUseNum is above zero. For example,
            // {toDevice: {IsUseNum: 2}} with userType toDevice gives true; a missing file, a read
            // error, a missing key or IsUseNum 0 give false. isiTunes selects the shared library
            // file over the per-device one.
            if (isiTunes)
            {
                path = this.GetRecordiTunesFilePath();
            }
            else
            {
                path = this.GetRecordFilePath();
            }

            if (File.Exists(path) == true)
            {
                object data = null;
                try
                {
                    // Read errors are swallowed and treated as no record.
                    data = ToolsHelper.Plist.PListReadWrite.readPlist(path);
                }
                catch (Exception)
                {
                }

                if (data != null)
                {
                    // Overwrites the shared field as a side effect.
                    datadict = data as Dictionary<string, object>;
                    string key = userType.ToString();

                    if (datadict != null && datadict.ContainsKey(key))
                    {
                        Dictionary<string, object> dictKey = datadict[key] as Dictionary<string, object>;
                        // The entry is expected to be a nested dictionary holding IsUseNum and
                        // LastDate, as CommandRecordMethod writes it.
                        if (dictKey.ContainsKey("IsUseNum"))
                        {
                            int num = Convert.ToInt32(dictKey["IsUseNum"]);
                            if (num > 0)
                            {
                                isReturn = true;
                            }
                            else
                            {
                                isReturn = false;
                            }
                        }
                        else
                        {
                            isReturn = false;
                        }
                    }
                    else
                    {
                        isReturn = false;
                    }
                }
                else
                {
                    isReturn = false;
                }
            }

            return isReturn;
        }

        /// <summary>
        /// 判断免费软件是否超过次数
        /// </summary>
        /// <returns>真表示继续执行</returns>
        private bool CheckSoftwareIsSqliteFree(UseTypeEnum useTypeEnum)
        {
            // Only IsProSplitFree editions that are not registered are gated; all others continue
            // at once. If the per-device record shows this feature used before, the Buynow window
            // is shown and the call reports stop. Otherwise the TryThisFeature window decides, and
            // its IsExecute becomes the answer.
            bool isExeGo = true; //继续执行

            SoftwareInfo info = SoftwareInfo.getInstence();
            //如果是免费的软件，并且只有免费功能，没有专业功能
            if (info.IsProSplitFree && !info.IsRegister)
            {
                bool isReturn = this.CheckSplitProIsUse(useTypeEnum, false);
                if (isReturn)
                {
                    this.OpenButtonInformationWindow(useTypeEnum, true);
                    isExeGo = false;
                }
                else
                {
                    isExeGo = this.OpenButtonInformationWindow(useTypeEnum, false);
                }
            }

            return isExeGo;
        }

        /// <summary>
        /// 获得记录文件路径
        /// </summary>
        /// <returns></returns>
        private string GetRecordFilePath()
        {
            // Builds the GetAPPDATAPath folder, then calriVioConfig, then the device serial
            // number, then UseConfig.plist, and creates the serial folder if it is missing.
            // Returns an empty string when the device is unknown or either base folder is missing.
            // File.Exists is false for an empty path, so CheckSplitProIsUse then reports no prior
            // use.
            string dataFilePath = "";
            IPod ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            if (ipod != null)
            {
                string appdata = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                if (Directory.Exists(appdata))
                {
                    string iMobileConfig = Path.Combine(appdata, "calriVioConfig");
                    if (Directory.Exists(iMobileConfig))
                    {
                        // The per-device folder is named by the device's serial number rather than
                        // by IdentifyKey.
                        string sn = ipod.DeviceInfo.SerialNumber;
                        string snConfigPath = Path.Combine(iMobileConfig, sn);
                        if (!Directory.Exists(snConfigPath))
                        {
                            Directory.CreateDirectory(snConfigPath);
                        }
                        dataFilePath = Path.Combine(snConfigPath, "UseConfig.plist");
                    }
                }
            }
            return dataFilePath;
        }

        /// <summary>
        /// 获得iTunes记录文件路径
        /// </summary>
        /// <returns></returns>
        private string GetRecordiTunesFilePath()
        {
            // Same base folder, but one shared UseiTunesConfig.plist for all devices. The result
            // is empty when the folders are missing, and no folder is created here.
            string dataFilePath = "";
            string appdata = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            if (Directory.Exists(appdata))
            {
                string iMobileConfig = Path.Combine(appdata, "calriVioConfig");
                if (Directory.Exists(iMobileConfig))
                {
                    dataFilePath = Path.Combine(iMobileConfig, "UseiTunesConfig.plist");
                }
            }
            return dataFilePath;
        }

        #region 记录使用次数

        private void RecordUseNumber(UseTypeEnum userType)
        {
            // Records one use in the per-device file.
            string dataFilePath = this.GetRecordFilePath();
            this.CommandRecordMethod(dataFilePath, userType);
        }

        private void RecordiTunesUseNumber(UseTypeEnum userType)
        {
            // Records one use in the shared library file.
            string dataFilePath = this.GetRecordiTunesFilePath();
            this.CommandRecordMethod(dataFilePath, userType);
        }

        /// <summary>
        /// Increments the use count for userType in the plist at filePath, stamps LastDate with the
        /// current time and rewrites the file as a binary plist. A missing or unreadable file
        /// starts a fresh record with IsUseNum 1. For example, an existing {toiTunes: {IsUseNum:
        /// 2}} becomes 3, and a new key toDevice is added with 1.
        /// </summary>
        private void CommandRecordMethod(string filePath, UseTypeEnum userType)
        {
            object data;
            try
            {
                if (File.Exists(filePath) == true)
                {
                    data = ToolsHelper.Plist.PListReadWrite.readPlist(filePath);
                    // If the reader returns null, datadict keeps whatever it last held.
                    if (data != null)
                    {
                        datadict = data as Dictionary<string, object>;
                    }
                }
                else
                {
                    // A missing file always starts a fresh dictionary, discarding what the field
                    // held.
                    datadict = null;
                }
            }
            catch (Exception)
            {
                datadict = null;
            }

            // Records are keyed by the enum member name, the same key CheckSplitProIsUse reads.
            string key = userType.ToString();
            if (datadict == null)
            {
                datadict = new Dictionary<string, object>();
                Dictionary<string, object> keydata = new Dictionary<string, object>();
                keydata.Add("IsUseNum", 1);
                keydata.Add("LastDate", DateTime.Now);
                datadict.Add(key, keydata);
            }
            else
            {
                // An existing but empty dictionary is written back with no entry added.
                if (datadict.Count > 0)
                {
                    if (datadict.ContainsKey(key))
                    {
                        Dictionary<string, object> dictKey = datadict[key] as Dictionary<string, object>;
                        // Only IsUseNum and LastDate fields that already exist are updated; an
                        // entry without them is left as it is.
                        if (dictKey.ContainsKey("IsUseNum"))
                        {
                            int num = Convert.ToInt32(dictKey["IsUseNum"]);
                            dictKey["IsUseNum"] = num + 1;
                        }
                        if (dictKey.ContainsKey("LastDate"))
                        {
                            dictKey["LastDate"] = DateTime.Now;
                        }
                    }
                    else
                    {
                        Dictionary<string, object> keydata = new Dictionary<string, object>();
                        keydata.Add("IsUseNum", 1);
                        keydata.Add("LastDate", DateTime.Now);
                        datadict.Add(key, keydata);
                    }
                }
            }

            // The old file is deleted before writing. A failure in either step is logged with its
            // stack trace and not rethrown, so callers never see it.
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                ToolsHelper.Plist.PListReadWrite.writeBinary(datadict, filePath);
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
            }
        }

        #endregion

        #region 数据查找处理

        /// <summary>
        /// Returns the first playlist marked IsSelected in the playlist view model's
        /// PlaylistTracks, or null when none is. It does not test IsSmartPlaylist itself; the
        /// callers do.
        /// </summary>
        private PlayListDetailViewModel CheckIsSmartPlaylist()
        {
            PlayListDetailViewModel tempReturn = null;
            PlayListViewModel plpDataContext = GetPlayListViewModel();
            IEnumerable<PlayListDetailViewModel> playlist = plpDataContext.PlaylistTracks
                    .Where(p => p.IsSelected == true);
            if (playlist != null && playlist.Count() > 0)
            {
                tempReturn = playlist.First();
            }
            return tempReturn;
        }

        /// <summary>
        /// Finds the application view model under this device and MenuTitle.
        /// </summary>
        private ApplicationViewModel GetAppViewModel()
        {
            ApplicationViewModel appviewmodel = null;
            IPod ipod = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection.ContainsKey(this.MenuTitle))
                {
                    appviewmodel = keyCollection[this.MenuTitle] as ApplicationViewModel;
                }
            }

            ipod = CIPodManager.getInstence().GetCIPodByKey(this.IdentifyKey);
            // When the device object exists, the current export, import-data, upgrade and
            // downgrade settings are copied from a freshly read AppConfigPlist onto the view
            // model, so every caller sees the latest configuration.
            if (ipod != null && appviewmodel != null)
            {
                AppConfigPlist appPlist = new AppConfigPlist(ipod);

                appviewmodel.ExportToiTunesType = appPlist.AppExportToiTunesType;
                appviewmodel.ExportToPCType = appPlist.AppExportToPCType;
                appviewmodel.ExportToDeviceType = appPlist.AppExportToDeviceType;
                appviewmodel.IsImportJustData = appPlist.IsAppImportJustData;
                appviewmodel.IsUpgrade = appPlist.IsAppUpgrade;
                appviewmodel.IsDowngrade = appPlist.IsAppDowngrade;
            }

            return appviewmodel;
        }

        /// <summary>
        /// Same two-level lookup; a missing key or a value of another type gives null.
        /// </summary>
        private PlayListViewModel GetPlayListViewModel()
        {
            PlayListViewModel plpDataContext = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection.ContainsKey(this.MenuTitle))
                {
                    plpDataContext = keyCollection[this.MenuTitle] as PlayListViewModel;
                }
            }
            return plpDataContext;
        }

        /// <summary>
        /// Same two-level lookup for voice memos; it gives null on any miss.
        /// </summary>
        private VoiceMemosViewModel GetVoiceMemosViewModel()
        {
            VoiceMemosViewModel vmviewmodel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection.ContainsKey(this.MenuTitle))
                {
                    vmviewmodel = keyCollection[this.MenuTitle] as VoiceMemosViewModel;
                }
            }
            return vmviewmodel;
        }

        /// <summary>
        /// Same two-level lookup for the summary page; it gives null on any miss.
        /// </summary>
        private DeviceInfoViewModel GetDeviceInfoViewModel()
        {
            DeviceInfoViewModel deviceinfoviewmodel = null;
            if (DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection.ContainsKey(this.MenuTitle))
                {
                    deviceinfoviewmodel = keyCollection[this.MenuTitle] as DeviceInfoViewModel;
                }
            }
            return deviceinfoviewmodel;
        }

        /// <summary>
        /// The library view model lives on the main window's iTuneslibViewControl, apart from any
        /// device, so it is null until that control exists.
        /// </summary>
        private iTunesLibViewModel GetiTunesLibViewModel()
        {
            iTunesLibViewModel itunesVm = null;
            MainWindowViewModel mvm = MainViewManager.getInstence().MainWindowVm;
            if (mvm != null)
            {
                iTunesLibView itunesControl = mvm.iTuneslibViewControl;
                if (itunesControl != null)
                {
                    itunesVm = itunesControl.DataContext as iTunesLibViewModel;
                }
            }
            return itunesVm;
        }

        /// <summary>
        /// Checks every level, including a null DevicesViewModel or dictionary, and returns null on
        /// any miss.
        /// </summary>
        private PhotosViewModel GetPhotosViewModel()
        {
            PhotosViewModel photoVm = null;
            if (DevicesViewModel != null && DevicesViewModel.DictionaryDeviceControl != null
                && DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection != null && keyCollection.ContainsKey(this.MenuTitle))
                {
                    photoVm = keyCollection[this.MenuTitle] as PhotosViewModel;
                }
            }
            return photoVm;
        }

        /// <summary>
        /// Media list of this device for this menu; the as cast yields null when MenuTitle holds
        /// another kind of view model.
        /// </summary>
        private MediaListViewModel GetMediaViewModel()
        {
            MediaListViewModel mediaDataContext = null;
            if (DevicesViewModel != null && DevicesViewModel.DictionaryDeviceControl != null
                && DevicesViewModel.DictionaryDeviceControl.ContainsKey(this.IdentifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[this.IdentifyKey];
                if (keyCollection != null && keyCollection.ContainsKey(this.MenuTitle))
                {
                    mediaDataContext = keyCollection[this.MenuTitle] as MediaListViewModel;
                }
            }
            return mediaDataContext;
        }

        /// <summary>
        /// Looks in another device's dictionary but with this menu's MenuTitle, so the transfers
        /// pass the destination's view model for the same category to the progress view model.
        /// </summary>
        private MediaListViewModel GetMediaViewModel(string identifyKey)
        {
            MediaListViewModel mediaDataContext = null;
            if (DevicesViewModel != null && DevicesViewModel.DictionaryDeviceControl != null
                && DevicesViewModel.DictionaryDeviceControl.ContainsKey(identifyKey))
            {
                Dictionary<string, ViewModelBase> keyCollection = DevicesViewModel.DictionaryDeviceControl[identifyKey];
                if (keyCollection != null && keyCollection.ContainsKey(this.MenuTitle))
                {
                    mediaDataContext = keyCollection[this.MenuTitle] as MediaListViewModel;
                }
            }
            return mediaDataContext;
        }

        #endregion

        #endregion
    }
}

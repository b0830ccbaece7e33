/*
 * Shows a device's playlists and the tracks of the selected playlist in a WPF view, keeping two
 * observable collections in step with a TrackRepository. The constructor finds the device by its
 * key and starts a background load. That thread queries the repository, fills PlaylistTracks on
 * the UI dispatcher, picks the current playlist, fills PlaylistMediaTracks and sends count,
 * duration and size totals to the main window. Selection changes, refresh, search and the add,
 * rename and delete dialogs all re-read the repository and rebuild these collections; playlistid
 * and playlistitem carry the current playlist between these calls. Export, media delete and
 * transfer actions are passed to the left menu's detail view model for the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using TransferUI.Utilities;
using TransferUI.Model.Entity;
using TransferUI.View.Windows;
using TransferUI.View;
using TransferUI.View.Dialog;
using GarviVo.Transfer.MediaOperate;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using GarviVo.Parsers.iTunesDB;
using GarviVo;
using GarviVo.CPod;
using ToolsHelper.SysLog;
using GarviVo.Exceptions;
using System.Windows.Threading;
using System.Threading;
using TransferUI.DataAccess;


namespace TransferUI.ViewModel
{
    public class PlayListViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of playlists and tracks. Each background load and each refresh replaces it with
        /// TrackRepository.CreateInstence(). It stays null until the first load thread assigns it;
        /// SearchPlaylistMediaList and ReLoadPlayListData check for that.
        /// </summary>
        private TrackRepository _trackRepository;
        /// <summary>
        /// Device found from _identifyKey in the constructor. It stays null when the key is empty
        /// or matches no device, and then no load is started.
        /// </summary>
        private IPod ipod = null;
        /// <summary>
        /// Id of the playlist the user last selected through OnSelectionChangedPlaylist (the
        /// purchased entry excluded), 0 until then. A refresh uses it to keep that playlist
        /// selected and current.
        /// </summary>
        private long playlistid;
        /// <summary>
        /// Set to 1 by a refresh, or to 0 when no tracks are shown then, and increased by one for
        /// each track that LoadPlaylistMediaContent adds.
        /// </summary>
        private int LoadingCount = 1;
        /// <summary>
        /// Set by the view. CreatePlayListMenu fills the submenu of the last item of its context
        /// menu.
        /// </summary>
        public ListView mediaListview;
        public ListView playListview;
        /// <summary>
        /// True from the start of RefreshPlayList until LoadPlaylistMediaContent finishes.
        /// </summary>
        private bool IsRefreshLoading = false;
        /// <summary>
        /// When true, LoadPlaylistMediaContent sends totals to the main window. ResetPlayListDate
        /// clears it before reloading, and LoadPlayListAndMediaDate sets it back at the end unless
        /// isToDevice is true.
        /// </summary>
        private bool IsUpdateTotal = true;
        /// <summary>
        /// Key of the device this view model serves. It is used to find the device, to query the
        /// repository and to find the matching left menu detail view model.
        /// </summary>
        public string _identifyKey = "";

        /// <summary>
        /// Playlist whose tracks are shown. LoadPlaylistContent or OnSelectionChangedPlaylist
        /// chooses it, and the load thread and the search read it. It is null when the repository
        /// has no playlist list or the refreshed id no longer exists.
        /// </summary>
        private PlayListEntity playlistitem;

        private bool _isSearch = false;

        /// <summary>
        /// Set to true by SearchPlaylistMediaList.
        /// </summary>
        public bool IsSearch
        {
            get { return _isSearch; }
            set { _isSearch = value; }
        }

        private int _selectIndex;
        /// <summary>
        /// The setter raises a change notification on every assignment, even for an unchanged
        /// value. The loaders set 1 and then 0 so the bound list sees the index move away and come
        /// back to the first entry.
        /// </summary>
        public int ItemSelectedIndex
        {
            get { return _selectIndex; }
            set
            {
                _selectIndex = value;
                OnPropertyChanged("ItemSelectedIndex");
            }
        }

        private Visibility _noCDBVisibility = Visibility.Collapsed;
        /// <summary>
        /// Made visible when MainViewManager reports IsCDBDamage; LoadPlaylistContent then returns
        /// without building the playlist list.
        /// </summary>
        public Visibility NoCDBVisibility
        {
            get { return _noCDBVisibility; }
            set
            {
                _noCDBVisibility = value;
                OnPropertyChanged("NoCDBVisibility");
            }
        }

        private ObservableCollection<TrackViewModel> _playlistMediaTracks = new ObservableCollection<TrackViewModel>();
        /// <summary>
        /// Tracks of the current playlist. It is changed on the UI thread, either directly in the
        /// UI handlers or through Dispatcher.Invoke from the load thread.
        /// </summary>
        public ObservableCollection<TrackViewModel> PlaylistMediaTracks
        {
            get
            {
                return _playlistMediaTracks;
            }
            set
            {
                // Assigning the same instance raises no notification.
                if (_playlistMediaTracks == value)
                    return;

                _playlistMediaTracks = value;
                OnPropertyChanged("PlaylistMediaTracks");
            }
        }

        private ObservableCollection<PlayListDetailViewModel> _playlistTracks = new ObservableCollection<PlayListDetailViewModel>();
        /// <summary>
        /// One entry per repository playlist. When the device has purchased tracks, an extra
        /// purchased entry is inserted at index 1.
        /// </summary>
        public ObservableCollection<PlayListDetailViewModel> PlaylistTracks
        {
            get
            {
                return _playlistTracks;
            }
            set
            {
                if (_playlistTracks == value)
                    return;

                _playlistTracks = value;
                OnPropertyChanged("PlaylistTracks");
            }
        }

        private ICommand _renameCommand;
        public ICommand RenameCommand
        {
            get
            {
                // Each read builds a new RelayCommand that calls RenamePlayList and ignores the
                // command parameter; the commands below work the same way.
                return new RelayCommand((param) => this.RenamePlayList());
            }
            set
            {
                _renameCommand = value;
            }
        }

        private ICommand _addCommand;
        public ICommand AddCommand
        {
            get
            {
                return new RelayCommand((param) => this.AddPlayList());
            }
            set
            {
                _addCommand = value;
            }
        }

        private ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand((param) => this.DeletePlayList());
            }
            set
            {
                _deleteCommand = value;
            }
        }

        private ICommand _deleteMediaCommand;
        public ICommand DeleteMediaCommand
        {
            get
            {
                return new RelayCommand((param) => this.DeletingMediaData());
            }
            set
            {
                _deleteMediaCommand = value;
            }
        }


        private ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand((param) => this.ExportData());
            }
            set
            {
                _exportCommand = value;
            }
        }

        private ICommand _toiTunesLibCommand;
        public ICommand ToiTunesLibCommand
        {
            get
            {
                return new RelayCommand((param) => this.ToiTunesLibData());
            }
            set
            {
                _toiTunesLibCommand = value;
            }
        }
        #region PlaylistViewModel

        /// <summary>
        /// Stores the key. Only when the key is non-empty and CIPodManager returns a device for it
        /// does it start the first load.
        /// </summary>
        public PlayListViewModel(string IdentifyKey)
        {
            _identifyKey = IdentifyKey;
            if (string.IsNullOrEmpty(_identifyKey))
            {

                return;
            }
            ipod = CIPodManager.getInstence().GetCIPodByKey(_identifyKey);
            if (ipod == null)
            {
                return;
            }

            // First load: IsRefresh is false, so the master playlist becomes current. No message
            // window is passed, and isToDevice is false, so totals are sent.
            this.LoadPlayListAndMediaDate(false, null,false);

        }

        #region public

        /// <summary>
        /// Refresh Play List
        /// </summary>
        public void RefreshPlayList()
        {
            // Opens a modal loading message. The reload itself runs from the message view model's
            // RefreshEvent, which passes that view model as sender, so the load thread can close
            // the window when it finishes; ShowDialog blocks until then.
            LoadingCount = 1;
            IsRefreshLoading = true;
            MessageView messView = new MessageView(true);
            messView.Owner = MainViewManager.getInstence().MainWindowObject;

            // Starting count: an empty view that then receives 3 tracks ends at 3, while a view
            // that already showed tracks ends at 4.
            if (PlaylistMediaTracks == null || PlaylistMediaTracks.Count() == 0)
            {
                LoadingCount =0;
            }

            string messText = LanguageResManager.GetResourceValue("MSG_Loading");
            MessageViewModel messVm = new MessageViewModel(messText);
            messVm.LoadImgVisibility = Visibility.Visible;
            messVm.IsRefreshDate = true;
            messVm.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            messView.DataContext = messVm;
            messView.ShowDialog();
        }

        void messageviewmodel_RefreshEvent(object sender)
        {
            // Rebuilds the repository with ReloadTrackWithAirSync for the playlist category, then
            // starts the same background load with IsRefresh true so the previously chosen
            // playlist stays current.
            _trackRepository = TrackRepository.CreateInstence();
            _trackRepository.ReloadTrackWithAirSync(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            this.LoadPlayListAndMediaDate(true,sender,false);
            // Moves the bound selection away and back so the first entry is reapplied.
            ItemSelectedIndex = 1;
            ItemSelectedIndex = 0;
        }

        /// <summary>
        /// Clears the shown tracks on the UI thread and reloads without sending totals during the
        /// fill; LoadPlayListAndMediaDate sends them once at the end unless isToDevice is true.
        /// </summary>
        public void ResetPlayListDate(bool isToDevice)
        {
            IsUpdateTotal =false;
            if (PlaylistMediaTracks.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        PlaylistMediaTracks.Clear();
                    }));
            }
            this.LoadPlayListAndMediaDate(true, null, isToDevice);
        }

        /// <summary>
        /// Runs the whole load on a new thread in a fixed order: query the repository, build the
        /// playlist list and choose playlistitem, fetch and show its tracks, close the message
        /// window, send totals. BaseCalrivioTransLibException from the query is logged, and loading
        /// goes on with whatever the repository then holds; other exceptions are not caught on this
        /// thread.
        /// </summary>
        private void LoadPlayListAndMediaDate(bool IsRefresh,object sender,bool isToDevice)
        {
            Thread thread1 = new Thread(new ThreadStart(() =>
            {
                try
                {
                    // A fresh repository for each load; the query reads both playlists and media
                    // for the device key.
                    _trackRepository = TrackRepository.CreateInstence();
                    _trackRepository.QueryMediaOrPlayList(_identifyKey, LeftTreeNodesEnum.Category_Playlist, false);
                    Thread.Sleep(1000);
                }
                catch (BaseCalrivioTransLibException translibExce)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", translibExce.StackTrace, translibExce.Message), LogMessager.LogMessageType.Error);
                }

                // Must run before the track fetch below, because it sets playlistitem.
                LoadPlaylistContent(IsRefresh);

                ItemSelectedIndex = 1;
                ItemSelectedIndex = 0;

                // With no playlist to show, the refresh window is still closed so the dialog does
                // not stay open; totals are not sent on this path.
                if (playlistitem == null)
                {
                    CloseWindow(sender);
                    return;
                }

                // A null second argument asks for the unfiltered track list;
                // SearchPlaylistMediaList passes its text here.
                List<TrackEntity> trackList = _trackRepository.GetPlayListMediaData(playlistitem.Id, null);
                LoadPlaylistMediaContent(IsRefresh, trackList);
                CloseWindow(sender);

                 // After ResetPlayListDate, IsUpdateTotal was false during the fill, so totals are
                 // sent here once. With isToDevice true it stays false, and later fills skip
                 // totals until something sets it again.
                 if (!isToDevice)
                {
                    IsUpdateTotal = true;
                    TotalMediaInfo(PlaylistMediaTracks);
                }
            }));
            thread1.Start();
        }


        /// <summary>
        /// Runs on the load thread; changes to PlaylistTracks go through Dispatcher.Invoke. On a
        /// damaged database it only shows the notice and returns, and playlistitem keeps its
        /// previous value.
        /// </summary>
        private void LoadPlaylistContent(bool IsRefresh)
        {
            if (MainViewManager.getInstence().IsCDBDamage)
            {
                NoCDBVisibility = Visibility.Visible;
                return;
            }
            NoCDBVisibility = Visibility.Collapsed;

            if (PlaylistTracks.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    PlaylistTracks.Clear();
                }));

            }

            // A separate list filled from the repository, so the dispatcher loop iterates over its
            // own list object.
            List<PlayListEntity> Playlists = new List<PlayListEntity>();

            if (_trackRepository.PlayEntityList != null)
            {
                Playlists.AddRange(_trackRepository.PlayEntityList);
            }
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                foreach (PlayListEntity pitem in Playlists)
                {
                    PlayListDetailViewModel newPlayListVm = new PlayListDetailViewModel(pitem);
                    // Marks the playlist chosen before a refresh as selected again; with
                    // playlistid 0, nothing is preselected.
                    if (pitem.Id == playlistid)
                    {
                        newPlayListVm.IsSelected = true;
                    }
                    CreatePlayListIcon(newPlayListVm);
                    PlaylistTracks.Add(newPlayListVm);
                }

                // The purchased entry is not in the repository. It wraps a new Playlist flagged
                // IsPurchases, is named from the resources and goes at index 1, after the first
                // entry.
                if (ipod.Purchase != null && ipod.Purchase.PurchasesTracks.Count > 0)
                {
                    Playlist PurchasesPlaylist = new Playlist(ipod);
                    PurchasesPlaylist.Name = LanguageResManager.GetResourceValue("PlayList_Purchased");
                    PurchasesPlaylist.IsPurchases = true;
                    PlayListEntity PurchasesPlaylistEntity = new PlayListEntity(PurchasesPlaylist);
                    PlayListDetailViewModel PurchasesPlaylistVm = new PlayListDetailViewModel(PurchasesPlaylistEntity);
                    CreatePlayListIcon(PurchasesPlaylistVm);

                    Application.Current.Dispatcher.Invoke(new System.Action(() =>
                    {
                        PlaylistTracks.Insert(1, PurchasesPlaylistVm);
                    }));
                }

            }));
            // Picks the current playlist. During a refresh with an earlier choice it takes the
            // same id (null if that playlist is gone); otherwise it takes the master playlist. The
            // first load has playlistid 0 and therefore gets the master.
            if (_trackRepository.PlayEntityList == null)
            {
                this.playlistitem = null;
            }
            else if (IsRefresh && playlistid != 0)
            {
                this.playlistitem = _trackRepository.PlayEntityList.Find(p => p.Id == playlistid);
            }
            else
            {
                this.playlistitem = _trackRepository.PlayEntityList.Find(p => p.IsMaster == true);
            }

            Playlists.Clear();
            Playlists = null;
            GC.Collect();
        }

        /// <summary>
        /// Replaces PlaylistMediaTracks with a view model for each given entity, on the UI thread.
        /// For a null or empty list the shown tracks are left as they are, and only zero totals are
        /// sent. Totals are sent only while IsUpdateTotal is true, and IsRefreshLoading is cleared
        /// in both cases.
        /// </summary>
        private void LoadPlaylistMediaContent(bool IsRefresh, List<TrackEntity> playlistMediaList)
        {
            if (playlistMediaList != null && playlistMediaList.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (PlaylistMediaTracks != null && PlaylistMediaTracks.Count > 0)
                    {
                        PlaylistMediaTracks.Clear();
                    }

                    foreach (TrackEntity tken in playlistMediaList)
                    {
                        TrackViewModel trackviewModel = new TrackViewModel(tken);
                        PlaylistMediaTracks.Add(trackviewModel);
                        LoadingCount++;
                    }

                    if (IsUpdateTotal)
                    {
                        TotalMediaInfo(PlaylistMediaTracks);
                    }
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    if (IsUpdateTotal)
                    {
                        TotalMediaInfo(null);
                    }
                }));
            }
            IsRefreshLoading = false;
        }


        /// <summary>
        /// The sender is the MessageViewModel given by a refresh. Other loads pass null, and a
        /// sender of any other type is ignored.
        /// </summary>
        private void CloseWindow(object sender)
        {
            if (sender == null)
            {
                return;
            }

            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                MessageViewModel messObj = sender as MessageViewModel;
                if (messObj != null)
                {
                    messObj.MessageViewObject.Close();
                }
            }));


        }


        /// <summary>
        /// Picks icons in priority order. The master playlist gets a phone, pad or pod image by
        /// device type. The purchased entry and smart or podcast lists get the system icons, and
        /// every other list gets the SmartplaylistIcon pair.
        /// </summary>
        private void CreatePlayListIcon(PlayListDetailViewModel playlistVm)
        {
            if (playlistVm != null)
            {
                if (playlistVm.IsMaster)
                {
                    if ((ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPhone)
                        || (ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPhone))
                    {
                        playlistVm.PlaylistIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_iphone.png"));
                        playlistVm.PlaylistIconHover = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_iphone2.png"));
                    }
                    else if ((ipod.DeviceInfo.DeviceType == GarviVo.IPodDevice.FileSystems.DeviceTypeEnum.iPad))
                    {
                        playlistVm.PlaylistIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_ipad.png"));
                        playlistVm.PlaylistIconHover = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_ipad2.png"));
                    }
                    else
                    {
                        playlistVm.PlaylistIcon = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_ipod.png"));
                        playlistVm.PlaylistIconHover = new BitmapImage(new Uri("pack://application:,,,/Resources/Image/Common/playlist_ipod2.png"));
                    }
                    return;
                }

                if (playlistVm.IsPurchases)
                {
                    playlistVm.PlaylistIcon = ImageManage.getInstence().SystemplaylistIcon;
                    playlistVm.PlaylistIconHover = ImageManage.getInstence().SystemplaylistIcon2;
                    return;
                }

                if (playlistVm.IsSmartPlaylist || playlistVm.IsPodcastPlaylist)
                {
                    playlistVm.PlaylistIcon = ImageManage.getInstence().SystemplaylistIcon;
                    playlistVm.PlaylistIconHover = ImageManage.getInstence().SystemplaylistIcon2;
                }
                else
                {
                    playlistVm.PlaylistIcon = ImageManage.getInstence().SmartplaylistIcon;
                    playlistVm.PlaylistIconHover = ImageManage.getInstence().SmartplaylistIcon2;

                }
            }
        }


        /// <summary>
        /// Rebuilds the submenu under the last item of the media list's context menu. It gets one
        /// entry per ordinary playlist (not podcast, audiobook, iTunesU, smart or master) other
        /// than the selected one. It returns without changes when the menu, its items, a MenuItem
        /// in the last place or the repository playlists are missing.
        /// </summary>
        private void CreatePlayListMenu(PlayListDetailViewModel playlistvmitem)
        {
            if (playlistvmitem == null)
                return;

            if (mediaListview == null || mediaListview.ContextMenu == null)
                return;

            if (_trackRepository.PlayEntityList == null || _trackRepository.PlayEntityList.Count == 0)
                return;

            int i = mediaListview.ContextMenu.Items.Count;
            if (i == 0)
                return;

            MenuItem playlistmenuitem = null;
            try
            {
                // The as cast gives null when the last item is not a MenuItem.
                playlistmenuitem = mediaListview.ContextMenu.Items[i - 1] as MenuItem;
            }
            catch (Exception)
            {
                playlistmenuitem = null;
            }

            if (playlistmenuitem == null)
                return;

            if (playlistmenuitem.Items != null)
            {
                playlistmenuitem.Items.Clear();
                List<PlayListEntity> newplaylists = _trackRepository.PlayEntityList.FindAll(p => p.IsPodcastPlaylist == false && p.IsAudiobookPlaylist == false && p.IsiTunesUPlaylist == false
                           && p.IsSmartPlaylist == false && p.IsMaster == false);

                if (newplaylists != null && newplaylists.Count > 0)
                {
                    foreach (PlayListEntity pitem in newplaylists)
                    {
                        if (playlistvmitem.Id != pitem.Id)
                        {
                            MenuItem playlistitemmenu = new MenuItem();
                            playlistitemmenu.Header = pitem.Name;
                            playlistitemmenu.Tag = pitem.Id;

                            Image menuimg = new Image();
                            menuimg.Width = 12;
                            menuimg.Height = 12;
                            menuimg.Source = ImageManage.getInstence().SmartplaylistIcon;
                            playlistitemmenu.Icon = menuimg;

                            // The entry is declared inside the loop, so each command captures its
                            // own entry and passes that entry's Tag id to ToPlayList.
                            playlistitemmenu.Command = new RelayCommand((param) => ToPlayList(playlistitemmenu.Tag.ToString()));
                            playlistmenuitem.Items.Add(playlistitemmenu);
                        }
                    }
                }
            }
        }

        #endregion

        #region UI Element

        /// <summary>
        /// Called on the UI thread when a playlist entry changes selection; deselection events are
        /// ignored. It clears the shown tracks and makes the entry current. For a normal playlist
        /// it remembers the id, re-queries the repository, loads the tracks, sends totals and
        /// rebuilds the add-to-playlist submenu.
        /// </summary>
        public void OnSelectionChangedPlaylist(PlayListDetailViewModel playlistDetailVm)
        {
            if (playlistDetailVm == null || playlistDetailVm.IsSelected == false)
                return;

            this.PlaylistMediaTracks.Clear();
            if (playlistDetailVm != null)
            {
                playlistitem = playlistDetailVm._playListEntity;
                if (!playlistDetailVm.IsPurchases)
                {
                    playlistid = playlistDetailVm.Id;
                    _trackRepository.QueryMediaOrPlayList(_identifyKey, LeftTreeNodesEnum.Category_Playlist, false);
                    List<TrackEntity> tracklist = this._trackRepository.GetPlayListMediaData(this.playlistid, null);
                    if (tracklist != null && tracklist.Count > 0)
                    {
                        foreach (TrackEntity tken in tracklist)
                        {
                            TrackViewModel trackviewModel = new TrackViewModel(tken);
                            PlaylistMediaTracks.Add(trackviewModel);
                        }
                        TotalMediaInfo(PlaylistMediaTracks);
                    }
                    else
                    {
                        TotalMediaInfo(null);
                    }

                    CreatePlayListMenu(playlistDetailVm);

                }
                else
                {
                    // The purchased entry reads tracks straight from the device's purchase list
                    // and leaves playlistid unchanged, so a later refresh returns to the last
                    // normal playlist.
                    if (ipod != null)
                    {
                        if (ipod.Purchase.PurchasesTracks.Count > 0)
                        {
                            foreach (Track tackitem in ipod.Purchase.PurchasesTracks)
                            {
                                TrackEntity tken = new TrackEntity(tackitem);
                                TrackViewModel trackviewModel = new TrackViewModel(tken);
                                PlaylistMediaTracks.Add(trackviewModel);
                            }
                            TotalMediaInfo(PlaylistMediaTracks);
                        }
                        else
                        {
                            TotalMediaInfo(null);
                        }
                    }
                    else
                    {
                        TotalMediaInfo(null);
                    }
                }
            }

        }

        /// <summary>
        /// Reloads the tracks only when the first selected entry is the master playlist; in every
        /// other case nothing changes.
        /// </summary>
        public void RefreshMasterplayListvm()
        {
             var playlistDetailVmlist=PlaylistTracks.Where(p=>p.IsSelected==true);
             if (playlistDetailVmlist != null && playlistDetailVmlist.Count() > 0)
             {
                 PlayListDetailViewModel playlistDetailVm = playlistDetailVmlist.First();
                 if (playlistDetailVm.IsMaster)
                 {
                     _trackRepository.QueryMediaOrPlayList(_identifyKey, LeftTreeNodesEnum.Category_Playlist, false);
                     List<TrackEntity> tracklist = this._trackRepository.GetPlayListMediaData(playlistDetailVm.Id, null);
                     PlaylistMediaTracks.Clear();
                     if (tracklist != null && tracklist.Count > 0)
                     {
                         foreach (TrackEntity tken in tracklist)
                         {
                             TrackViewModel trackviewModel = new TrackViewModel(tken);
                             PlaylistMediaTracks.Add(trackviewModel);
                         }
                         TotalMediaInfo(PlaylistMediaTracks);
                     }
                     else
                     {
                         TotalMediaInfo(null);
                     }
                 }
            }
        }

        /// <summary>
        /// Queued with BeginInvoke, so it can be called from any thread and returns before the
        /// totals appear. For example, two tracks of 180 s and 240 s with 3,000,000 and 4,000,000
        /// bytes send count 2, 420 seconds and 7,000,000 bytes. A null or empty list sends zeros
        /// through the three-argument overload.
        /// </summary>
        public void TotalMediaInfo(ObservableCollection<TrackViewModel> MediaList)
        {
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                MainWindow mainwindow = Application.Current.MainWindow as MainWindow;
                MainWindowViewModel mainwindowVM = mainwindow.DataContext as MainWindowViewModel;

                if (MediaList != null&&MediaList.Count>0)
                {
                    if (mainwindowVM != null)
                    {
                        int counttemp = MediaList.Count;
                        long secondsTemp = MediaList.Sum(m => m.TimeSeconds);
                        long bycteTemp = MediaList.Sum(m => m.FileSize.ByteCount);
                        mainwindowVM.TotalMediaInfo(counttemp, secondsTemp, bycteTemp,1);
                    }
                }
                else
                {
                    mainwindowVM.TotalMediaInfo(0, 0, 0);
                }
            }));


        }

        #endregion

        #region private method

        /// <summary>
        /// Used after add, rename and delete. It re-reads the device into the repository with
        /// GetTrackListByMediaType. With true it starts the full background load; with false it
        /// rebuilds the playlist list on the calling thread without the purchased entry and marks
        /// the first entry selected. It does nothing when the device or the repository is null.
        /// </summary>
        private void ReLoadPlayListData(bool IsLoadPlayListMedia)
        {
            if (ipod != null && _trackRepository != null)
            {
                _trackRepository.GetTrackListByMediaType(ipod, LeftTreeNodesEnum.Category_Playlist);
                if (IsLoadPlayListMedia)
                {
                    this.LoadPlayListAndMediaDate(false, null, false);
                }
                else
                {
                    PlaylistTracks.Clear();

                    foreach (PlayListEntity playitem in _trackRepository.PlayEntityList)
                    {
                        PlayListDetailViewModel newPlayListVm = new PlayListDetailViewModel(playitem);
                        CreatePlayListIcon(newPlayListVm);
                        PlaylistTracks.Add(newPlayListVm);
                    }

                    if (PlaylistTracks != null && PlaylistTracks.Count > 0)
                    {
                        PlaylistTracks[0].IsSelected = true;
                    }
                }
            }
        }
        /// <summary>
        /// Renames the first selected entry. A smart playlist needs confirmation in a TipWindow
        /// first, and declining stops the rename. The edit window opens with the current name and
        /// checks for duplicates through the handler below. Only a trimmed name that differs runs
        /// the RenamePlaylist procedure in a modal progress window and then rebuilds the list.
        /// </summary>
        private void RenamePlayList()
        {
            if (ipod == null) return;

            if (PlaylistTracks != null)
            {
                PlayListDetailViewModel selectedPlaylistViewModel = null;

                var playlistDetailVmlist = PlaylistTracks.Where(p => p.IsSelected == true);
                if (playlistDetailVmlist != null && playlistDetailVmlist.Count() > 0)
                {
                    bool isOperated = true;
                    selectedPlaylistViewModel = playlistDetailVmlist.First();
                    if (selectedPlaylistViewModel.IsSmartPlaylist)
                    {
                        // Joins the smart playlist notice and the confirmation question with one
                        // space.
                        string tipMsg = string.Format(LanguageResManager.GetResourceValue("MSG_Playlist_Is_Smart_Playlist"), selectedPlaylistViewModel.Name)
                               + ' ' + string.Format(LanguageResManager.GetResourceValue("MSG_Playlist_Confirm_Rename_Playlist"), selectedPlaylistViewModel.Name);

                        TipWindow messageBox = new TipWindow(TipType.error, tipMsg);
                        messageBox.Owner = MainViewManager.getInstence().MainWindowObject;
                        messageBox.ShowDialog();
                        if (!messageBox.IsConfirmed)
                            isOperated = false;
                    }

                    if (isOperated && selectedPlaylistViewModel != null)
                    {
                        AddOrEditWindow addorEditwidow = new AddOrEditWindow();
                        string titleStr = LanguageResManager.GetResourceValue("PlayList_DataGrid_Header_Name");
                        AddOrEditWindowViewModel addorEditVm = new AddOrEditWindowViewModel(titleStr, selectedPlaylistViewModel.Name, addorEditwidow);
                        addorEditVm.CheckAddOrEditIsExistEvent += new AddOrEditWindowViewModel.CheckAddOrEditIsExistHanlder(addorEditVm_CheckAddOrEditIsExistEvent);
                        addorEditwidow.DataContext = addorEditVm;
                        addorEditwidow.Owner = MainViewManager.getInstence().MainWindowObject;
                        addorEditwidow.ShowDialog();

                        if (addorEditVm.OperationResult)
                        {
                            string playlistName = addorEditVm.TxtContent.Trim();
                            if (playlistName != selectedPlaylistViewModel.Name)
                            {
                                AbstractProcedure renamePlaylistTran = new RenamePlaylist(_identifyKey, playlistName, selectedPlaylistViewModel.Id);
                                ProcedureView procedureWin = new ProcedureView();
                                ProcedureViewModel procedureVm = new ProcedureViewModel(renamePlaylistTran, procedureWin);
                                procedureWin.DataContext = procedureVm;
                                procedureWin.Owner = MainViewManager.getInstence().MainWindowObject;
                                procedureWin.ShowDialog();

                                ReLoadPlayListData(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a device key. Otherwise it asks for a name, trims it, runs the
        /// AddPlaylist procedure in a modal progress window and rebuilds the list from the device.
        /// </summary>
        private void AddPlayList()
        {
            if (string.IsNullOrEmpty(_identifyKey))
            {
                return;
            }
            else
            {
                AddOrEditWindowViewModel addorEditVm = OpenAddOrEditWindow();

                if (addorEditVm.OperationResult)
                {
                
                    string playListName = addorEditVm.TxtContent.Trim();
                    AbstractProcedure addPlaylistTran = new AddPlaylist(_identifyKey, playListName);
                    ProcedureView procedureWin = new ProcedureView();
                    ProcedureViewModel procedureVm = new ProcedureViewModel(addPlaylistTran, procedureWin);
                    procedureWin.DataContext = procedureVm;
                    procedureWin.Owner = MainViewManager.getInstence().MainWindowObject;
                    procedureWin.ShowDialog();
                    ReLoadPlayListData(false);

                }
            }
        }

        /// <summary>
        /// Blocks until the window closes; the caller then reads OperationResult and TxtContent
        /// from the returned view model.
        /// </summary>
        private AddOrEditWindowViewModel OpenAddOrEditWindow()
        {
            AddOrEditWindow addorEditwidow = new AddOrEditWindow();
            AddOrEditWindowViewModel addorEditVm = new AddOrEditWindowViewModel(addorEditwidow);
            addorEditVm.CheckAddOrEditIsExistEvent += new AddOrEditWindowViewModel.CheckAddOrEditIsExistHanlder(addorEditVm_CheckAddOrEditIsExistEvent);
            addorEditwidow.DataContext = addorEditVm;
            addorEditwidow.Owner = MainViewManager.getInstence().MainWindowObject;
            addorEditwidow.ShowDialog();
            return addorEditVm;
        }

        /// <summary>
        /// Returns true when any shown entry already has the trimmed name. Only the typed text is
        /// trimmed, and the match is case-sensitive, so typing "  Mix " matches an entry named
        /// "Mix" but not one named "mix". The purchased entry's name counts too.
        /// </summary>
        bool addorEditVm_CheckAddOrEditIsExistEvent(string txtContent)
        {
            if (PlaylistTracks != null && PlaylistTracks.Count() > 0)
            {
                var stylevm = PlaylistTracks.Where(p => p.Name == txtContent.Trim());
                if (stylevm != null && stylevm.Count() > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The dialog gets its own collection, holding the same entry objects. The ids of the
        /// entries the user picks go to one DeletePlaylist procedure in a modal progress window.
        /// The list is rebuilt afterwards even when nothing was picked.
        /// </summary>
        private void DeletePlayList()
        {
            ObservableCollection<PlayListDetailViewModel> cloneList = new ObservableCollection<PlayListDetailViewModel>();
            foreach (PlayListDetailViewModel p in _playlistTracks)
            {
                cloneList.Add(p);
            }

            var vm = (new EmptyPlaylistViewModel(cloneList));
            new EmptyPlayListView()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = vm
            }.ShowDialog();

            if (( vm != null ) && ( vm.SelectedEmpytPlayLists.Count > 0 ))
            {
                List<long> pl = new List<long>();
                foreach (PlayListDetailViewModel playlist in vm.SelectedEmpytPlayLists)
                    pl.Add(playlist.Id);

                AbstractProcedure procedure = new DeletePlaylist(_identifyKey, pl);
                ProcedureView procedureWin = new ProcedureView();
                ProcedureViewModel procedureVm = new ProcedureViewModel(procedure, procedureWin);
                procedureWin.DataContext = procedureVm;
                procedureWin.Owner = MainViewManager.getInstence().MainWindowObject;
                procedureWin.ShowDialog();
            }

            ReLoadPlayListData(false);

        }

        /// <summary>
        /// Opens the empty playlist dialog without blocking and hands it the live PlaylistTracks
        /// collection instead of a copy.
        /// </summary>
        private void ClearEmptyPlayList()
        {
            var vm = (new EmptyPlaylistViewModel(_playlistTracks));
            new EmptyPlayListView()
            {
                Owner = System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = vm
            }.Show();
        }

        /// <summary>
        /// Passes the action to the left menu detail view model for this device and the playlist
        /// category; when none is found, nothing happens. The methods below follow the same
        /// pattern.
        /// </summary>
        private void DeletingMediaData()
        {
            LeftMenuDetailViewModel leftmenudetailvm = CommonTool.GetLeftMenuDetail(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            if (leftmenudetailvm != null)
            {
                leftmenudetailvm.Delete();
            }
        }
        private void ExportData()
        {
            LeftMenuDetailViewModel leftmenudetailvm = CommonTool.GetLeftMenuDetail(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            if (leftmenudetailvm != null)
            {
                leftmenudetailvm.Export();
            }
        }

        private void ToiTunesLibData()
        {
            LeftMenuDetailViewModel leftmenudetailvm = CommonTool.GetLeftMenuDetail(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            if (leftmenudetailvm != null)
            {
                leftmenudetailvm.ImportToiTunes();
            }
        }
        public void ToDeviceDate()
        {
            LeftMenuDetailViewModel leftmenudetailvm = CommonTool.GetLeftMenuDetail(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            if (leftmenudetailvm != null)
            {
                leftmenudetailvm.ToDevice();
            }
        }
        /// <summary>
        /// The id arrives as text, as taken from the Tag of a submenu entry built in
        /// CreatePlayListMenu.
        /// </summary>
        public void ToPlayList(string PlayListId)
        {
            LeftMenuDetailViewModel leftmenudetailvm = CommonTool.GetLeftMenuDetail(_identifyKey, LeftTreeNodesEnum.Category_Playlist);
            if (leftmenudetailvm != null)
            {
                leftmenudetailvm.ToPlayList(PlayListId);
            }
        }

        /// <summary>
        /// Clears the selection flag on each selected track of the current list.
        /// </summary>
        public void ClearSelectPlayList()
        {
            if (PlaylistMediaTracks != null && PlaylistMediaTracks.Count > 0)
            {
                var seletedItems = PlaylistMediaTracks.Where(p=>p.IsSelected==true);
                if (seletedItems != null && seletedItems.Count() > 0)
                {
                    foreach (TrackViewModel track in seletedItems)
                    {
                        track.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Needs a repository and a current playlist. Empty or blank text restores the unfiltered
        /// list. Other text asks the repository for matching tracks of the current playlist.
        /// Matches replace the shown list; no match shows the not-found notice and empties the
        /// list.
        /// </summary>
        public void SearchPlaylistMediaList(String searchText)
        {
            if (this._trackRepository == null)
                return;

            if (playlistitem == null)
                return;

            IsSearch = true;

            searchText = searchText.Trim();
            if (string.IsNullOrEmpty(searchText))
            {
                List<TrackEntity> trackEntityList = this._trackRepository.GetPlayListMediaData(playlistitem.Id, null);

                if (trackEntityList == null)
                {
                    this.PlaylistMediaTracks.Clear();
                    return;
                }

                // Reloads only when the counts differ. For example, 12 filtered tracks shown
                // against 40 in the playlist triggers a reload, while 40 shown against 40 keeps
                // the list as it is.
                if (this.PlaylistMediaTracks.Count != trackEntityList.Count)
                {
                    this.PlaylistMediaTracks.Clear();
                    // LoadPlaylistMediaContent also sends totals while IsUpdateTotal is true, so
                    // the totals follow the shown list.
                    LoadPlaylistMediaContent(false, trackEntityList);
                }

            }
            else
            {
                List<TrackEntity> trackEntityList = this._trackRepository.GetPlayListMediaData(playlistitem.Id, searchText);
                if (trackEntityList != null && trackEntityList.Count() > 0)
                {
                    this.PlaylistMediaTracks.Clear();
                    LoadPlaylistMediaContent(false, trackEntityList);
                }
                else
                {
                    ToolsHelperView.OpenSearchFoundData();
                    this.PlaylistMediaTracks.Clear();
                }
            }
        }

        #endregion

        #endregion
    }
}

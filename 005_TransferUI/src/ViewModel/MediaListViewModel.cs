/*
 * Backs a media list page. Track entities are queried from a TrackRepository on a worker thread
 * and wrapped as TrackViewModel items in AllSelectTracks on the UI dispatcher. The count, play
 * time and byte totals go to the main window's MainWindowViewModel, and the count goes to the
 * matching left menu entry. The command properties forward import, export, delete and transfer
 * actions to the LeftMenuDetailViewModel found for this instance's key and node type. A filter
 * feature fills FilterMediaTracks from AllSelectTracks and derives genre, artist and album pick
 * lists; picking an entry narrows the tracks in a genre, then artist, then album cascade through
 * shared intermediate lists. Search, refresh and reset each replace _trackRepository with a new
 * instance and reload from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Windows;
using System.Threading;
using TransferUI.Utilities;
using GarviVo.Exceptions;
using TransferUI.Model.Entity;
using TransferUI.DataAccess;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.View;
using System.Windows.Input;
using TransferUI.ViewModel.WindowViewModel;
using System.Collections.Specialized;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel
{
    /// <summary>
    /// MediaList列表主页
    /// </summary>
    public class MediaListViewModel : ViewModelBase
    {
        #region Property
        /// <summary>
        /// Only SearchMediaList in this class sets this, and it sets it to true; while it is true,
        /// UpdateTotalDataInfo leaves the left menu count alone, so that count keeps showing the
        /// unsearched total.
        /// </summary>
        public bool IsSearch { get { return _isSearch; } set { _isSearch = value; } }

        /// <summary>
        /// Set to Visible by LoadMediaData when the main view manager reports IsCDBDamage, in which
        /// case no load is started and the current tracks stay as they are.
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
        /// <summary>
        /// Unlike the other command properties, this one stores its value and raises a change
        /// notification when set.
        /// </summary>
        public ICommand DropCommand
        {
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
            get
            {
                return _dropCommand;
            }
        }
        /// <summary>
        /// 导入命令的包装
        /// </summary>
        public ICommand ImportCommand
        {
            // Every read builds a new RelayCommand that calls ImportDate; the getter does not read
            // _importCommand. The Delete, Export, ToiTunesLib and ToDevices commands below are
            // built the same way around their own helper methods.
            get
            {
                return new RelayCommand(param => this.ImportDate());
            }
            set
            {
                _importCommand = value;
            }
        }
        /// <summary>
        /// 删除命令的包装
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param => this.DeletingDate());
            }
            set
            {
                _deleteCommand = value;
            }
        }
        /// <summary>
        /// 导出命令的包装
        /// </summary>
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand(param => this.ExportDate());
            }
            set
            {
                _exportCommand = value;
            }
        }
        /// <summary>
        /// 导出命令的包装
        /// </summary>
        public ICommand ToiTunesLibCommand
        {
            get
            {
                return new RelayCommand(param => this.ToiTunesLibDate());
            }
            set
            {
                _toiTunesLibCommand = value;
            }
        }
        /// <summary>
        /// 导出命令的包装
        /// </summary>
        public ICommand ToDevicesCommand
        {
            get
            {
                return new RelayCommand(param => this.ToDeviceDate());
            }
            set
            {
                _toDevicesCommand = value;
            }
        }

        /// <summary>
        /// The list shown on the page: the full query result, or the search matches after
        /// SearchMediaList. Loads usually clear and refill this same instance on the dispatcher,
        /// but the refresh path assigns a new collection, and that assignment is what raises the
        /// change notification. The setter does nothing when given the instance it already holds.
        /// </summary>
        public ObservableCollection<TrackViewModel> AllSelectTracks
        {
            get { return _allSelectTracks; }
            set
            {
                if (_allSelectTracks == value) return;
                _allSelectTracks = value;
                OnPropertyChanged("AllSelectTracks");
            }
        }

        /// <summary>
        /// 操作设备的ViewModel对象
        /// </summary>
        public DeviceViewModel DevicesViewModel { get { return _devicesViewModel; } set { _devicesViewModel = value; } }

        /// <summary>
        /// Read by TipsInstalliBooks; while it is false, that method may show the install prompt.
        /// </summary>
        public bool IsExistBooks { get { return _isExistBooks; } set { _isExistBooks = value; } }

        /// <summary>
        /// This and the two totals below are only assigned in the refresh handler. Each setter
        /// skips the notification when the value is unchanged. Size is summed from
        /// FileSize.ByteCount and time from Length.MilliSeconds, which are different sources from
        /// those the main window totals use.
        /// </summary>
        public double TotalSelectedCount
        {
            get { return _totalSelectedCount; }
            set
            {
                if (_totalSelectedCount == value) return;
                this._totalSelectedCount = value;
                this.OnPropertyChanged("TotalSelectedCount");
            }
        }
        public double TotalSelectedSize
        {
            get { return _totalSelectedSize; }
            set
            {
                if (_totalSelectedSize == value) return;
                this._totalSelectedSize = value;
                this.OnPropertyChanged("TotalSelectedSize");
            }
        }
        public double TotalSelectedTime
        {
            get { return _totalSelectedTime; }
            set
            {
                if (_totalSelectedTime == value) return;
                this._totalSelectedTime = value;
                this.OnPropertyChanged("TotalSelectedTime");
            }
        }
        #endregion

        #region Field

        /// <summary>
        /// Set to true while LoadMediaDate adds items on the dispatcher, then back to false;
        /// ResetMediaDate also sets it to false.
        /// </summary>
        private bool IsLoad;

        /// <summary>
        /// Refresh resets this to 1, or to 0 when nothing is loaded yet, and the refresh worker
        /// adds one for each track it wraps.
        /// </summary>
        private int LoadingCount = 1;
        /// <summary>
        /// Once true, DialogRingToneConfigWindow returns without showing its window.
        /// </summary>
        public bool isRingToneRemind = false;
        /// <summary>
        /// Once true, TipsInstalliBooks no longer shows its prompt.
        /// </summary>
        public bool IsBooksRemind = false;
        /// <summary>
        /// Key into DevicesViewModel.DictionaryLeftMenu; also passed to every repository query and
        /// CommonTool.GetLeftMenuDetail call made by this instance.
        /// </summary>
        public string _identifyKey = "";
        /// <summary>
        /// When false, UpdateTotalDataInfo stops after the left menu step and does not push totals.
        /// ResetMediaDate clears it and only sets it back on its non-device path.
        /// </summary>
        private bool IsUpdateTotal = true;
        public LeftTreeNodesEnum _selectType = LeftTreeNodesEnum.Default;
        private ObservableCollection<TrackViewModel> _allSelectTracks = new ObservableCollection<TrackViewModel>();
        /// <summary>
        /// Taken from the DeviceViewModel singleton accessor when the instance is built.
        /// </summary>
        private DeviceViewModel _devicesViewModel = DeviceViewModel.getInstence();
        /// <summary>
        /// Null until the first load creates one, and replaced by a new CreateInstence result on
        /// every load, reset, refresh or search; SearchMediaList does nothing while it is still
        /// null.
        /// </summary>
        private TrackRepository _trackRepository = null;
        private bool _isSearch = false;
        private Visibility _noCDBVisibility = Visibility.Collapsed;
        private ICommand _dropCommand;
        private ICommand _importCommand;
        private ICommand _deleteCommand;
        private ICommand _exportCommand;
        private ICommand _toiTunesLibCommand;
        private ICommand _toDevicesCommand;
        private bool _isExistBooks = false;
        private double _totalSelectedCount = 0;
        private double _totalSelectedSize = 0;
        private double _totalSelectedTime = 0;
        #endregion

        #region MyRegion

        /// <summary>
        /// The load starts at once, but it runs on a worker thread, so the constructor returns
        /// before any tracks are present.
        /// </summary>
        public MediaListViewModel(string IdentifyKey, LeftTreeNodesEnum SelectType)
        {
            this._identifyKey = IdentifyKey;
            this._selectType = SelectType;
            LoadMediaData();
        }


        /// <summary>
        /// 执行加载歌曲时的全部操作，包括数据的处理等
        /// </summary>
        public void LoadMediaData()
        {
            // With a damaged database the notice is shown and nothing is queried.
            if (MainViewManager.getInstence().IsCDBDamage)
            {
                NoCDBVisibility = Visibility.Visible;
            }
            else
            {
                NoCDBVisibility = Visibility.Collapsed;
                try
                {
                    // The list is cleared on the calling thread before the worker starts, so the
                    // items the worker appends through LoadMediaDate start from an empty list.
                    if (AllSelectTracks.Count > 0)
                    {
                        AllSelectTracks.Clear();
                    }
                    // The worker queries the repository synchronously and then hands the entities
                    // to LoadMediaDate, which moves the UI work onto the dispatcher. Only
                    // BaseCalrivioTransLibException is caught here; it is shown in a modal
                    // TipWindow through the dispatcher, because windows must be created on the UI
                    // thread.
                    Thread thread = new Thread(() =>
                    {
                        try
                        {
                            this._trackRepository = TrackRepository.CreateInstence();
                            this._trackRepository.QueryMediaOrPlayList(this._identifyKey, this._selectType, false);
                            LoadMediaDate(this._trackRepository.TrackEnittyList);
                        }
                        catch (BaseCalrivioTransLibException ex)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                // The message resource is looked up by the exception's MessageId
                                // and filled with its MsgParas as format arguments.
                                string msg = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);
                                new TipWindow(TipType.Tip, msg) { Owner = MainViewManager.getInstence().MainWindowObject }.ShowDialog();
                            }));
                        }
                    });
                    thread.Start();
                }
                catch (BaseCalrivioTransLibException ex)
                {
                    // This outer handler only sees exceptions raised while clearing the list or
                    // starting the thread; anything thrown inside the worker body belongs to the
                    // handler inside the thread.
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        string msg = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);
                        new TipWindow(TipType.Tip, msg) { Owner = MainViewManager.getInstence().MainWindowObject }.ShowDialog();
                    }));
                }
            }
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        private void DeletingDate()
        {
            // This and the five helpers below share one shape: act only when DevicesViewModel is
            // set, look up the LeftMenuDetailViewModel for this key and node type, and forward to
            // it. When no menu entry is found, nothing happens.
            if (this.DevicesViewModel != null)
            {
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.Delete();
            }
        }
        /// <summary>
        /// 导出数据
        /// </summary>
        private void ExportDate()
        {
            if (this.DevicesViewModel != null)
            {
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.Export();
            }
        }
        /// <summary>
        /// 导入数据
        /// </summary>
        private void ImportDate()
        {
            if (this.DevicesViewModel != null)
            {
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.Import();
            }
        }
        /// <summary>
        /// 导出到ItunesLib数据
        /// </summary>
        private void ToiTunesLibDate()
        {
            if (this.DevicesViewModel != null)
            {
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.ImportToiTunes();
            }
        }
        /// <summary>
        /// 导出到设备数据
        /// </summary>
        public void ToDeviceDate()
        {
            if (this.DevicesViewModel != null)
            {
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.ToDevice();
            }
        }
        /// <summary>
        /// 将文件添加到播放列表
        /// </summary>
        public void ToPlayList(string PlayListId)
        {
            if (this.DevicesViewModel != null)
            {
                // PlayListId is passed through unchanged to the menu entry.
                LeftMenuDetailViewModel leftMenuDetailVM = CommonTool.GetLeftMenuDetail(this._identifyKey, this._selectType);
                if (leftMenuDetailVM != null)
                    leftMenuDetailVM.ToPlayList(PlayListId);
            }
        }


        /// <summary>
        /// Runs the query and a one-second sleep on the caller's thread, then waits on the
        /// dispatcher with Invoke; called from the UI thread, it holds the UI for that whole time.
        /// It queries by identfy and selectType, but _identifyKey and _selectType stay as they
        /// were, so the left menu update still uses the stored key.
        /// </summary>
        public void ResetMediaDate(string identfy, LeftTreeNodesEnum selectType, bool isToDevice)
        {
            // Cleared first so that any UpdateTotalDataInfo call made during the reload skips the
            // totals push.
            IsUpdateTotal = false;
            _trackRepository = TrackRepository.CreateInstence();
            _trackRepository.QueryMediaOrPlayList(identfy, selectType, false);

            Thread.Sleep(1000);
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                IsLoad = false;
                // On a null list the method returns here, leaving AllSelectTracks untouched and
                // IsUpdateTotal still false.
                if (this._trackRepository.TrackEnittyList == null)
                {
                    LogMessager.WriteInfo("Read TrackRepository Is Null.");
                    return;
                }
                if (AllSelectTracks != null)
                    AllSelectTracks.Clear();

                if (_trackRepository.TrackEnittyList != null)
                {
                    foreach (TrackEntity trackEntity in _trackRepository.TrackEnittyList)
                    {
                        TrackViewModel trackvm = new TrackViewModel(trackEntity);
                        AllSelectTracks.Add(trackvm);
                    }
                    // On the normal path, totals are turned back on and pushed along with the left
                    // menu count. On the device path only the menu count is updated, and
                    // IsUpdateTotal stays false, so later UpdateTotalDataInfo calls skip totals
                    // until a reset runs with isToDevice false.
                    if (!isToDevice)
                    {
                        IsUpdateTotal = true;
                        UpdateTotalDataInfo();
                    }
                    else
                    {
                        UpdateLeftMenuViewModel();
                    }
                }

            }));
        }

        /// <summary>
        /// The Where query is deferred, so Count() and the loop each scan AllSelectTracks. Changing
        /// IsSelected does not change the collection, so enumerating while deselecting is fine.
        /// </summary>
        public void CleanSelectItems()
        {
            var selectedTracks = AllSelectTracks.Where(a => a.IsSelected);
            if (selectedTracks != null && selectedTracks.Count() > 0)
            {
                foreach (var item in selectedTracks)
                {
                    item.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// Appends, never clears, when the list has items, so callers clear AllSelectTracks first;
        /// a null or empty list clears it instead. Returns without doing anything when there is no
        /// main window. Invoke blocks the calling worker until the items are added and
        /// UpdateTotalDataInfo has run.
        /// </summary>
        private void LoadMediaDate(List<TrackEntity> TrackList)
        {
            MainWindow mainwindow = MainViewManager.getInstence().MainWindowObject;
            if (mainwindow == null)
                return;
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                IsLoad = true;
                MainWindowViewModel mainWindowViewModel = mainwindow.DataContext as MainWindowViewModel;
                if (TrackList != null && TrackList.Count > 0)
                {
                    foreach (TrackEntity trackEntity in TrackList)
                    {
                        TrackViewModel trackvm = new TrackViewModel(trackEntity);
                        AllSelectTracks.Add(trackvm);
                    }
                }
                else
                {
                    AllSelectTracks.Clear();
                }

                this.UpdateTotalDataInfo();
                IsLoad = false;
            }));
        }

        /// <summary>
        /// Updates the left menu count unless a search is active, then, if totals are enabled,
        /// queues the totals with BeginInvoke, so the sums reflect the list as it stands when the
        /// queued delegate runs. For example, three tracks of 180, 200 and 220 seconds give
        /// TotalMediaInfo(3, 600, sum of their ByteCount); an empty or null list gives
        /// TotalMediaInfo(0, 0, 0).
        /// </summary>
        public void UpdateTotalDataInfo()
        {
            if (IsSearch == false)
                UpdateLeftMenuViewModel();
            if (!IsUpdateTotal)
                return;
            MainWindow mainwindow = MainViewManager.getInstence().MainWindowObject;
            if (mainwindow == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(new Action(delegate
            {
                MainWindowViewModel mainwindowviewmodel = mainwindow.DataContext as MainWindowViewModel;
                if (AllSelectTracks != null && AllSelectTracks.Count > 0)
                {
                    int totalCount = AllSelectTracks.Count();
                    long timeSec = AllSelectTracks.Sum(t => t.TimeSeconds);
                    long byteCount = AllSelectTracks.Sum(t => t.ByteCount);
                    mainwindowviewmodel.TotalMediaInfo(totalCount, timeSec, byteCount);
                }
                else
                {
                    mainwindowviewmodel.TotalMediaInfo(0, 0, 0);
                }
            }));
        }

        /// <summary>
        /// Looks up the left menu entries for this key and takes the first whose MenuResKey equals
        /// _selectType. Its ContentCount becomes the list size as text, for example "12". A count
        /// of 0 hides the badge with Hidden, which keeps its layout space. Entries for Default,
        /// Category_Applications and Category_VoiceMemos are never written.
        /// </summary>
        private void UpdateLeftMenuViewModel()
        {
            if (DevicesViewModel != null)
            {
                if (this.DevicesViewModel.DictionaryLeftMenu.ContainsKey(this._identifyKey))
                {
                    ObservableCollection<LeftMenuDetailViewModel> leftMenus = this.DevicesViewModel.DictionaryLeftMenu[this._identifyKey];
                    var lefts = leftMenus.Where(m => m.MenuResKey == this._selectType);
                    //实现说明：将音频的数量赋值到左边菜单上的数量区域
                    //只做对应菜单的统计数量，不考虑全局一下直接遍历更新做法。当然对于有些菜单是有父节点带到子节点的如vidoes。则需要过滤掉
                    //对父节点做统计
                    if (lefts != null)
                    {
                        var left = lefts.First();
                        if (left.MenuResKey != LeftTreeNodesEnum.Default && left.MenuResKey != LeftTreeNodesEnum.Category_Applications && left.MenuResKey != LeftTreeNodesEnum.Category_VoiceMemos)
                        {
                            left.ContentCount = AllSelectTracks.Count().ToString();
                            if (AllSelectTracks.Count() == 0)
                            {
                                left.VisibilityContentCount = Visibility.Hidden;
                            }
                            else
                            {
                                left.VisibilityContentCount = Visibility.Visible;
                            }
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows a modal loading MessageView whose view model has IsRefreshDate set and the refresh
        /// handler attached before ShowDialog. The handler closes the dialog through
        /// MessageViewObject once the reload is done, which is what lets ShowDialog return here.
        /// </summary>
        public void Refresh()
        {
            LoadingCount = 1;
            MessageView meassageView = new MessageView(true);
            meassageView.Owner = MainViewManager.getInstence().MainWindowObject;
            // LoadingCount starts at 0 when nothing was loaded before, and at 1 otherwise.
            if (AllSelectTracks == null || AllSelectTracks.Count() == 0)
            {
                LoadingCount = 0;
            }
            string loadText = LanguageResManager.GetResourceValue("MSG_Loading");
            var messageviewmodel = new MessageViewModel(loadText);
            messageviewmodel.IsRefreshDate = true;
            messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);

            meassageView.DataContext = messageviewmodel;
            meassageView.ShowDialog();
        }

        /// <summary>
        /// The worker reloads through ReloadTrackWithAirSync. If that throws the library exception,
        /// a modal OK message is shown via Invoke, which holds the worker until it is dismissed;
        /// the worker then carries on with whatever TrackEnittyList the repository holds.
        /// </summary>
        private void messageviewmodel_RefreshEvent(object sender)
        {
            try
            {
                MessageViewModel messageviewmodel = sender as MessageViewModel;

                Thread thread = new Thread(new ThreadStart(delegate
                {

                    try
                    {
                        this._trackRepository = TrackRepository.CreateInstence();
                        this._trackRepository.ReloadTrackWithAirSync(this._identifyKey, this._selectType);
                    }
                    catch (BaseCalrivioTransLibException ex)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            MessageView messageview = new MessageView();
                            string msg = string.Format(LanguageResManager.GetResourceValue(ex.MessageId), ex.MsgParas);
                            MessageViewModel messageviewmode = new MessageViewModel(msg, ButtonType.Ok);
                            messageview.DataContext = messageviewmode;
                            messageview.Owner = MainViewManager.getInstence().MainWindowObject;
                            messageview.ShowDialog();
                        }));
                    }

                    // Tracks are gathered in a plain list and published as one new collection at
                    // the end. Each Add is still marshalled to the dispatcher, so the list is only
                    // touched on the UI thread.
                    List<TrackViewModel> trackvmlist = new List<TrackViewModel>();//避免频繁通知ui
                    if (_trackRepository.TrackEnittyList != null && _trackRepository.TrackEnittyList.Count > 0)
                    {
                        foreach (TrackEntity trackEntity in _trackRepository.TrackEnittyList)
                        {
                            TrackViewModel trackvm = new TrackViewModel(trackEntity);
                            Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                trackvmlist.Add(trackvm);

                            }));
                            LoadingCount++;
                        }
                    }
                    else
                    {
                        // With no tracks, the worker pauses for half a second before the final
                        // dispatcher step closes the dialog.
                        Thread.Sleep(500);
                    }
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        // A new collection replaces the old one, and the setter raises the
                        // notification. Anything still holding the previous instance keeps the old
                        // items.
                        AllSelectTracks = new ObservableCollection<TrackViewModel>(trackvmlist);
                        TotalSelectedCount = AllSelectTracks.Count();
                        TotalSelectedSize = AllSelectTracks.Sum(t => t.FileSize.ByteCount);
                        TotalSelectedTime = AllSelectTracks.Sum(t => t.Length.MilliSeconds);
                        UpdateLeftMenuViewModel();

                        MainWindow mainwindow = MainViewManager.getInstence().MainWindowObject;
                        if (mainwindow != null)
                        {
                            MainWindowViewModel mainwindowviewmodel = mainwindow.DataContext as MainWindowViewModel;
                            // When the filter pane is on, the filter lists are rebuilt from the
                            // new tracks before the main window totals are pushed.
                            if (mainwindowviewmodel.FilterEnabled)//如果Filter菜单是开启的
                            {
                                LoadFilterMeadiaTrachs();
                            }
                            int totalCount = AllSelectTracks.Count();
                            long timeSec = AllSelectTracks.Sum(t => t.TimeSeconds);
                            long byteCount = AllSelectTracks.Sum(t => t.ByteCount);
                            mainwindowviewmodel.TotalMediaInfo(totalCount, timeSec, byteCount);
                        }
                        // Closing the dialog here ends the ShowDialog call in Refresh.
                        messageviewmodel.MessageViewObject.Close();
                    }));

                }));
                // Only thread creation and start fall under the surrounding try; whatever it
                // catches is discarded.
                thread.Start();
            }
            catch (Exception exstr)
            {
            }
        }

        /// <summary>
        /// 检测Apps 设备是否已安装iBook
        /// </summary>
        /// <param name="AppViewModel">Apps 设备ViewModel</param>
        /// <returns>Bool</returns>
        private static bool CheckIsExistiBooks(ApplicationViewModel AppViewModel)
        {
            // Matches "ibooks" anywhere in an app name, ignoring case, so "iBooks" counts. A null
            // or empty application list gives false.
            if (AppViewModel.ApplicationCollection != null && AppViewModel.ApplicationCollection.Count > 0)
            {
                var iBookApps = AppViewModel.ApplicationCollection.Where(m => m.AppName.ToLower().Contains("ibooks"));

                if (iBookApps != null && iBookApps.Count() > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// 提示安装iBook，导出Pdf格式到iPad的时候需要安装
        /// </summary>
        public void TipsInstalliBooks()
        {
            // The prompt appears only while iBooks is not marked present and the user has not
            // opted out. After ShowDialog returns, ticking the check box on a confirmed dialog
            // sets IsBooksRemind, so this instance never prompts again.
            if (!this.IsExistBooks && !IsBooksRemind)
            {
                //如果没有安装ibook，则弹出提示框
                string msg = LanguageResManager.GetResourceValue("MSG_iBook_Need_Install");
                MessageViewModel messageViewModel = new MessageViewModel(msg, ButtonType.Ok, true);
                messageViewModel.MinBtnVisibility = System.Windows.Visibility.Hidden;
                MessageView messageView = new MessageView();
                messageView.Owner = MainViewManager.getInstence().MainWindowObject;
                messageView.DataContext = messageViewModel;
                messageView.ShowDialog();
                if (messageViewModel.DiaResult.Value)
                {
                    if (messageViewModel.IsCheckBox)
                    {
                        IsBooksRemind = true;
                    }
                    messageView.Close();
                }

            }
        }


        /// <summary>
        /// 显示Ring Tone转换时长度限定的提示窗口
        /// </summary>
        /// <param name="Identify">iTunes 或者 设备的Guid</param>
        public void DialogRingToneConfigWindow(string Identify)
        {
            // 铃声转换时长的提示
            if (!isRingToneRemind)
            {
                // Modal ring tone settings window for the given identify value. If its view model
                // reports IsDialogConfig, the window is suppressed for the rest of this instance's
                // life.
                RingToneConfigWindow ringToneView = new RingToneConfigWindow();
                RingToneConfigViewModel ringToneVm = new RingToneConfigViewModel(ringToneView, Identify);
                ringToneView.DataContext = ringToneVm;
                ringToneView.Owner = MainViewManager.getInstence().MainWindowObject;
                ringToneView.ShowDialog();
                if (ringToneVm.IsDialogConfig)
                {
                    isRingToneRemind = true;
                }
            }
        }





        #region ListBox Filter Property

        /// <summary>
        /// OnShiftDown sets this to true, which makes the three filter selection handlers ignore
        /// IsSelected changes. Nothing in this class sets it back to false.
        /// </summary>
        public bool isShiftDown = false;

        /// <summary>
        /// The filtered track list shown on the page. LoadFilterMeadiaTrachs builds it as a copy of
        /// AllSelectTracks, and the filter handlers clear and refill it; each change pushes totals
        /// through FilterMediaTracks_CollectionChanged.
        /// </summary>
        public ObservableCollection<TrackViewModel> FilterMediaTracks
        {
            get { return this._filterMediaTracks; }
            set
            {
                this._filterMediaTracks = value;
                this.OnPropertyChanged("FilterMediaTracks");
            }
        }

        /// <summary>
        /// In this list and the two below, item 0 is an "all" entry with IsAllSelect set, whose
        /// text carries the count of the other entries. After it comes one entry per distinct
        /// DisplayValue.
        /// </summary>
        public ObservableCollection<FilterListDataViewModel> GenreTracks
        {
            get { return _genreTracks; }
            set
            {
                _genreTracks = value;
                this.OnPropertyChanged("GenreTracks");
            }
        }

        public ObservableCollection<FilterListDataViewModel> AristTracks
        {
            get { return _aristTracks; }
            set
            {
                _aristTracks = value;
                this.OnPropertyChanged("AristTracks");
            }
        }

        public ObservableCollection<FilterListDataViewModel> AlbumTracks
        {
            get { return _albumTracks; }
            set
            {
                _albumTracks = value;
                this.OnPropertyChanged("AlbumTracks");
            }
        }


        private ObservableCollection<TrackViewModel> _filterMediaTracks;
        private ObservableCollection<FilterListDataViewModel> _genreTracks;
        private ObservableCollection<FilterListDataViewModel> _aristTracks;
        private ObservableCollection<FilterListDataViewModel> _albumTracks;

        /// <summary>
        /// The tracks kept by the last genre selection; the artist handler narrows from this list
        /// when it is non-empty. trackAristVM plays the same role between the artist and album
        /// handlers.
        /// </summary>
        List<TrackViewModel> trackGenreVM = null;
        List<TrackViewModel> trackAristVM = null;

        #endregion

        #region ListBox Filter Method

        /// <summary>
        /// 加载Filter列表数据
        /// </summary>
        public void LoadFilterMeadiaTrachs()
        {
            //每次加载Filter列表的时候，对总数据进行Clear，然后再勾选数据进行创建FilterList
            if (AllSelectTracks != null && AllSelectTracks.Count() > 0)
            {
                // Every track is deselected before the filter list is rebuilt.
                var selectedTracks = AllSelectTracks.Where(a => a.IsSelected);
                if (selectedTracks != null && selectedTracks.Count() > 0)
                {
                    foreach (var track in selectedTracks)
                    {
                        track.IsSelected = false;
                    }
                }
            }

            // The collection is a new copy each time, with the handler attached after
            // construction, so the initial copy raises no event; totals from the filtered list are
            // only pushed on later changes. The pick lists are then built in genre, artist, album
            // order from this copy.
            FilterMediaTracks = new ObservableCollection<TrackViewModel>(AllSelectTracks);
            FilterMediaTracks.CollectionChanged += FilterMediaTracks_CollectionChanged;
            CreateFilterListView();
            CreateArist();
            CreateAlbum();
        }


        /// <summary>
        /// 清除query filter
        /// </summary>
        public void ClearFilterListInfo()
        {
            // Clears selections, the three pick lists and the cached intermediate results.
            // FilterMediaTracks is cleared while its handler is still attached, so the main window
            // receives zero totals before the handler is detached.
            if (AllSelectTracks != null && AllSelectTracks.Count > 0)
            {
                var selectedTracks = AllSelectTracks.Where(a => a.IsSelected);
                foreach (var item in selectedTracks)
                {
                    item.IsSelected = false;
                }
            }

            AlbumTracks.Clear();
            AristTracks.Clear();
            GenreTracks.Clear();

            if (trackGenreVM != null)
            {
                trackGenreVM.Clear();
            }
            if (trackAristVM != null)
            {
                trackAristVM.Clear();
            }

            if (FilterMediaTracks != null)
            {
                FilterMediaTracks.Clear();

            }
            try
            {

                FilterMediaTracks.CollectionChanged -= FilterMediaTracks_CollectionChanged;
            }
            catch (Exception exstr)
            {
            }
        }


        /// <summary>
        /// 右侧listview中的MediaList的数据发生Change事件 刷新这个的时候，则需要刷新主页中的条目数量和大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FilterMediaTracks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
            if (mainWindow != null)
            {
                MainWindowViewModel mainWindowViewModel = mainWindow.DataContext as MainWindowViewModel;

                if (FilterMediaTracks != null && FilterMediaTracks.Count > 0)
                {
                    //更新Filter过数据中的主页易导出、统计数据
                    int totalCount = FilterMediaTracks.Count();
                    long byteCount = FilterMediaTracks.Sum(t => t.ByteCount);
                    long timeSec = FilterMediaTracks.Sum(t => t.TimeSeconds);

                    mainWindowViewModel.TotalMediaInfo(totalCount, timeSec, byteCount);
                }
                else
                {
                    mainWindowViewModel.TotalMediaInfo(0, 0, 0);
                }
            }

        }


        /// <summary>
        /// Builds the genre pick list with Dispatcher.Invoke, so it works from worker threads and
        /// waits until the list is built. Any exception that reaches this method is discarded.
        /// </summary>
        private void CreateFilterListView()
        {
            try
            {
                if (GenreTracks == null)
                {
                    GenreTracks = new ObservableCollection<FilterListDataViewModel>();
                }

                if (FilterMediaTracks != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        GenreTracks.Clear();
                        // The "all" entry starts with a count of 0. Its own selection handler is
                        // attached too, so choosing "all" runs the genre handler with IsAllSelect
                        // set.
                        string defaultValue = string.Format(LanguageResManager.GetResourceValue("Filter_AllGenres_Title"), 0);
                        FilterListDataViewModel firstModel = new FilterListDataViewModel()
                        {
                            IsSelected = false,
                            IsAllSelect = true,
                            DisplayText = defaultValue,
                            DisplayValue = defaultValue
                        };
                        firstModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnGenreTrackViewModelPropertyChanged);
                        GenreTracks.Add(firstModel);
                        if (FilterMediaTracks.Count > 0)
                        {

                            foreach (TrackViewModel trackVM in FilterMediaTracks)
                            {
                                // An empty genre is keyed by the unknown-genre resource text
                                // wrapped in angle brackets. For example, genres Rock, empty, Rock
                                // and Jazz yield entries Rock, the placeholder and Jazz, and the
                                // title shows 3.
                                string genreValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_genre") + ">";
                                var checkValue = (string.IsNullOrEmpty(trackVM.Genre)) ? genreValue : trackVM.Genre;

                                var curItem = (GenreTracks != null && GenreTracks.Count > 0) ? GenreTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                                if (curItem == null)
                                {
                                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                                    filtervM.IsSelected = false;
                                    // DisplayText keeps the raw genre, which is empty for unknown
                                    // ones, while DisplayValue holds the placeholder; matching and
                                    // filtering use DisplayValue.
                                    filtervM.DisplayText = trackVM.Genre;
                                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Genre)) ? genreValue : trackVM.Genre;
                                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnGenreTrackViewModelPropertyChanged);
                                    GenreTracks.Add(filtervM);
                                    //Calculate Rows and title
                                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllGenres_Title"), GenreTracks.Count() != 0 ? GenreTracks.Count() - 1 : 0);
                                    GenreTracks.First().DisplayValue = result;
                                    GenreTracks.First().DisplayText = result;
                                }
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        GenreTracks.Clear();
                    }));
                }
            }
            catch (Exception exstr)
            {
            }
        }
        /// <summary>
        /// Adds one track's genre to the existing list without rebuilding it, using the same
        /// placeholder and de-duplication as the full build. It runs on the caller's thread without
        /// the dispatcher, and does nothing when GenreTracks is null.
        /// </summary>
        public void CreateSingleGenre(TrackViewModel trackVM)
        {
            string genreValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_genre") + ">";
            var checkValue = (string.IsNullOrEmpty(trackVM.Genre)) ? genreValue : trackVM.Genre;

            if (GenreTracks != null)
            {
                var curItem = (GenreTracks.Count > 0) ? GenreTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                if (curItem == null)
                {
                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                    filtervM.IsSelected = false;
                    filtervM.DisplayText = trackVM.Genre;
                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Genre)) ? genreValue : trackVM.Genre;
                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnGenreTrackViewModelPropertyChanged);
                    GenreTracks.Add(filtervM);
                    //Calculate Rows and title
                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllGenres_Title"), GenreTracks.Count() != 0 ? GenreTracks.Count() - 1 : 0);
                    GenreTracks.First().DisplayValue = result;
                    GenreTracks.First().DisplayText = result;
                }
            }
        }


        /// <summary>
        /// Same build as the genre list, but for Artist, using the Filter_AllArists_Title format,
        /// the unknown-artist placeholder and the artist selection handler.
        /// </summary>
        private void CreateArist()
        {
            try
            {
                if (AristTracks == null)
                {
                    AristTracks = new ObservableCollection<FilterListDataViewModel>();
                }

                if (FilterMediaTracks != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        AristTracks.Clear();
                        string defaultValue = string.Format(LanguageResManager.GetResourceValue("Filter_AllArists_Title"), 0);
                        FilterListDataViewModel AristModel = new FilterListDataViewModel()
                        {
                            IsSelected = false,
                            IsAllSelect = true,
                            DisplayText = defaultValue,
                            DisplayValue = defaultValue
                        };
                        AristModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAristTrackViewModelPropertyChanged);
                        AristTracks.Add(AristModel);
                        if (FilterMediaTracks.Count > 0)
                        {

                            foreach (TrackViewModel trackVM in FilterMediaTracks)
                            {
                                string aristValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_artist") + ">";
                                var checkValue = (string.IsNullOrEmpty(trackVM.Artist)) ? aristValue : trackVM.Artist;

                                var curItem = (AristTracks != null && AristTracks.Count > 0) ? AristTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                                if (curItem == null)
                                {
                                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                                    filtervM.IsSelected = false;
                                    filtervM.DisplayText = trackVM.Artist;
                                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Artist)) ? aristValue : trackVM.Artist;
                                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAristTrackViewModelPropertyChanged);
                                    AristTracks.Add(filtervM);
                                    //Calculate Rows and title
                                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllArists_Title"), AristTracks.Count() != 0 ? AristTracks.Count() - 1 : 0);
                                    AristTracks.First().DisplayValue = result;
                                    AristTracks.First().DisplayText = result;
                                };
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        AristTracks.Clear();
                    }));
                }
            }
            catch (Exception exstr)
            {
            }
        }


        /// <summary>
        /// 插入一个单独的artist
        /// </summary>
        /// <param name="trackVM"></param>
        public void CreateSingleArist(TrackViewModel trackVM)
        {
            string aristValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_artist") + ">";
            var checkValue = (string.IsNullOrEmpty(trackVM.Artist)) ? aristValue : trackVM.Artist;

            if (AristTracks != null)
            {
                var curItem = (AristTracks.Count > 0) ? AristTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                if (curItem == null)
                {
                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                    filtervM.IsSelected = false;
                    filtervM.DisplayText = trackVM.Artist;
                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Artist)) ? aristValue : trackVM.Artist;
                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAristTrackViewModelPropertyChanged);
                    AristTracks.Add(filtervM);
                    //Calculate Rows and title
                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllArists_Title"), AristTracks.Count() != 0 ? AristTracks.Count() - 1 : 0);
                    AristTracks.First().DisplayValue = result;
                    AristTracks.First().DisplayText = result;
                };

            }
        }

        /// <summary>
        /// Same build as the genre list, but for Album, using the Filter_AllAlbums_Title format,
        /// the unknown-album placeholder and the album selection handler.
        /// </summary>
        private void CreateAlbum()
        {
            try
            {
                if (AlbumTracks == null)
                {
                    AlbumTracks = new ObservableCollection<FilterListDataViewModel>();
                }

                if (FilterMediaTracks != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        AlbumTracks.Clear();
                        string defaultValue = string.Format(LanguageResManager.GetResourceValue("Filter_AllAlbums_Title"), 0);
                        FilterListDataViewModel AlbumModel = new FilterListDataViewModel()
                        {
                            IsSelected = false,
                            IsAllSelect = true,
                            DisplayText = defaultValue,
                            DisplayValue = defaultValue
                        };
                        AlbumModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAlbumTrackViewModelPropertyChanged);
                        AlbumTracks.Add(AlbumModel);
                        if (FilterMediaTracks.Count > 0)
                        {

                            foreach (TrackViewModel trackVM in FilterMediaTracks)
                            {
                                string albumValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_album") + ">";
                                var checkValue = (string.IsNullOrEmpty(trackVM.Album)) ? albumValue : trackVM.Album;

                                var curItem = (AlbumTracks != null && AlbumTracks.Count > 0) ? AlbumTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                                if (curItem == null)
                                {
                                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                                    filtervM.IsSelected = false;
                                    filtervM.DisplayText = trackVM.Album;
                                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Album)) ? albumValue : trackVM.Album;
                                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAlbumTrackViewModelPropertyChanged);
                                    AlbumTracks.Add(filtervM);
                                    //Calculate Rows and title
                                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllAlbums_Title"), AlbumTracks.Count() != 0 ? AlbumTracks.Count() - 1 : 0);
                                    AlbumTracks.First().DisplayValue = result;
                                    AlbumTracks.First().DisplayText = result;
                                };
                            }
                        }
                    }));
                }
                else
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        AlbumTracks.Clear();
                    }));
                }
            }
            catch (Exception exstr)
            {
            }
        }

        /// <summary>
        /// 单独插入某个track对象
        /// </summary>
        /// <param name="trackVM"></param>
        public void CreateSingleAlbum(TrackViewModel trackVM)
        {
            // Single-track counterpart of CreateAlbum, run on the caller's thread; it does nothing
            // when AlbumTracks is null.
            string albumValue = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_album") + ">";
            var checkValue = (string.IsNullOrEmpty(trackVM.Album)) ? albumValue : trackVM.Album;

            if (AlbumTracks != null)
            {
                var curItem = (AlbumTracks.Count > 0) ? AlbumTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
                if (curItem == null)
                {
                    FilterListDataViewModel filtervM = new FilterListDataViewModel();
                    filtervM.IsSelected = false;
                    filtervM.DisplayText = trackVM.Album;
                    filtervM.DisplayValue = (string.IsNullOrEmpty(trackVM.Album)) ? albumValue : trackVM.Album;
                    filtervM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnAlbumTrackViewModelPropertyChanged);
                    AlbumTracks.Add(filtervM);
                    //Calculate Rows and title
                    string result = string.Format(LanguageResManager.GetResourceValue("Filter_AllAlbums_Title"), AlbumTracks.Count() != 0 ? AlbumTracks.Count() - 1 : 0);
                    AlbumTracks.First().DisplayValue = result;
                    AlbumTracks.First().DisplayText = result;
                }
            }
        }

        /// <summary>
        /// 移除过滤数据
        /// </summary>
        /// <param name="t"></param>
        public void RemoveFiltersDate(TrackViewModel t)
        {
            // The track is removed first, which pushes new totals, so each Remove* step checks
            // only the tracks that remain. Nothing happens when FilterMediaTracks is null or
            // empty.
            if (FilterMediaTracks != null && FilterMediaTracks.Count() > 0)
            {
                FilterMediaTracks.Remove(t);
                RemoveGenre(t);
                RemoveArist(t);
                RemoveAlbum(t);
            }
        }

        /// <summary>
        /// The genre entry is dropped only when no remaining filtered track maps to the same value.
        /// For example, with entries Rock and Jazz, removing the last Jazz track leaves Rock, and
        /// the title becomes "All - 1 genres".
        /// </summary>
        private void RemoveGenre(TrackViewModel t)
        {
            string noAlbum = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_genre") + ">";
            var checkValue = (string.IsNullOrEmpty(t.Genre)) ? noAlbum : t.Genre;

            var filtervM = (GenreTracks.Count > 0) ? GenreTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
            bool stillUsed = FilterMediaTracks.Any(m => ((string.IsNullOrEmpty(m.Genre)) ? noAlbum : m.Genre) == checkValue);
            if (filtervM != null && !stillUsed && GenreTracks != null && GenreTracks.Count > 0)
            {
                GenreTracks.Remove(filtervM);
                CalculateCollectionCount(GenreTracks, "genres");
            }
        }

        /// <summary>
        /// Same rule as RemoveGenre, applied to Artist and AristTracks, with "arists" as the title
        /// word.
        /// </summary>
        private void RemoveArist(TrackViewModel t)
        {
            string noAlbum = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_artist") + ">";
            var checkValue = (string.IsNullOrEmpty(t.Artist)) ? noAlbum : t.Artist;

            var filtervM = (AristTracks.Count > 0) ? AristTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
            bool stillUsed = FilterMediaTracks.Any(m => ((string.IsNullOrEmpty(m.Artist)) ? noAlbum : m.Artist) == checkValue);
            if (filtervM != null && !stillUsed && AristTracks != null && AristTracks.Count > 0)
            {
                AristTracks.Remove(filtervM);
                CalculateCollectionCount(AristTracks, "arists");
            }
        }

        /// <summary>
        /// Same rule as RemoveGenre, applied to Album and AlbumTracks, with "albums" as the title
        /// word.
        /// </summary>
        private void RemoveAlbum(TrackViewModel t)
        {
            string noAlbum = "<" + LanguageResManager.GetResourceValue("Filter_unKnow_album") + ">";
            var checkValue = (string.IsNullOrEmpty(t.Album)) ? noAlbum : t.Album;

            var filtervM = (AlbumTracks.Count > 0) ? AlbumTracks.FirstOrDefault(g => g.DisplayValue == checkValue) : null;
            bool stillUsed = FilterMediaTracks.Any(m => ((string.IsNullOrEmpty(m.Album)) ? noAlbum : m.Album) == checkValue);
            if (filtervM != null && !stillUsed && AlbumTracks != null && AlbumTracks.Count > 0)
            {
                AlbumTracks.Remove(filtervM);

                CalculateCollectionCount(AlbumTracks, "albums");
            }
        }

        /// <summary>
        /// 计算FilterList的数量
        /// </summary>
        /// <param name="FilterList"></param>
        private void CalculateCollectionCount(ObservableCollection<FilterListDataViewModel> FilterList, string FilterText)
        {
            // The title is rebuilt as the literal English pattern "All - N text" instead of the
            // resource format used when the list was built, with N counting every entry except the
            // "all" one (0 for an empty list).
            var isAllModel = FilterList.Where(p => p.IsAllSelect);
            if (isAllModel != null && isAllModel.Count() > 0)
            {
                var allModel = isAllModel.First();
                if (allModel != null)
                {
                    allModel.DisplayValue = "All - " + (FilterList.Count() != 0 ? FilterList.Count() - 1 : 0) + " " + FilterText;
                    allModel.DisplayText = "All - " + (FilterList.Count() != 0 ? FilterList.Count() - 1 : 0) + " " + FilterText;
                }
            }
        }




        /// <summary>
        /// 加载Filter列表或者加载时候调用
        /// </summary>
        public void LoadFilter()
        {
            LoadFilterMeadiaTrachs();
        }

        /// <summary>
        /// Maps a DisplayValue back to the value a track field holds: any text containing one of
        /// the three unknown-value resource strings becomes "", so placeholder entries match tracks
        /// with an empty field. The test is Contains, so a real name that includes one of those
        /// resource texts also maps to "". Null gives "".
        /// </summary>
        private string IsNoName(object ValidateText)
        {
            if (ValidateText != null)
            {
                string noGenre = LanguageResManager.GetResourceValue("Filter_unKnow_genre");
                string noArist = LanguageResManager.GetResourceValue("Filter_unKnow_artist");
                string noAlbum = LanguageResManager.GetResourceValue("Filter_unKnow_album");
                string check = ValidateText.ToString();

                if (check.Contains(noArist) || check.Contains(noGenre) || check.Contains(noAlbum))
                {
                    return "";
                }
                else
                {
                    return check;
                }
            }
            return "";
        }


        /// <summary>
        /// 选中、取消事件方法，用于触发。依赖Viewmodel 的属性通知
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnGenreTrackViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                FilterListDataViewModel filtervM = sender as FilterListDataViewModel;
                // Acts only when an entry becomes selected and shift mode is off; deselection does
                // nothing here.
                if (e.PropertyName == "IsSelected" && filtervM.IsSelected && !isShiftDown)
                {
                    if (AllSelectTracks != null && AllSelectTracks.Count > 0)
                    {
                        // Both lists are snapshotted on the UI thread before the worker starts, so
                        // the worker never enumerates the live collections.
                        List<TrackViewModel> allTracks = AllSelectTracks.ToList();
                        List<FilterListDataViewModel> genreFilters = GenreTracks.ToList();
                        Thread thread = new Thread(new ThreadStart(new Action(delegate
                        {
                            if (filtervM.IsAllSelect)
                            {
                                // This is a cross join of tracks and genre entries. When "all" was
                                // picked, a track is kept if its Genre matches any entry;
                                // otherwise it must match an entry that is currently selected, so
                                // selecting Rock while Jazz is selected keeps both. The result is
                                // stored in the shared trackGenreVM, which the artist handler
                                // reads.
                                this.trackGenreVM = allTracks.SelectMany(t => genreFilters, (t, d) => new { t, d }).Where(a => a.t.Genre == IsNoName(a.d.DisplayValue)).Select(a => a.t).ToList();
                            }
                            else
                            {
                                this.trackGenreVM = allTracks.SelectMany(t => genreFilters, (t, d) => new { t, d }).Where(a => a.d.IsSelected && a.t.Genre == IsNoName(a.d.DisplayValue)).Select(a => a.t).ToList();
                            }

                            //执行作用域到View中
                            Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                FilterMediaTracks.Clear();
                                foreach (var item in trackGenreVM)
                                {
                                    FilterMediaTracks.Add(item);
                                }

                            }));

                            //过滤其他列表数据
                            Application.Current.Dispatcher.Invoke(new Action(delegate
                            {
                                // The artist and album lists are rebuilt from the new filtered
                                // tracks, so their earlier selections are lost. Their nested
                                // Dispatcher.Invoke runs inline because this code is already on
                                // the UI thread.
                                AristTracks.Clear();
                                CreateArist();

                                AlbumTracks.Clear();
                                CreateAlbum();
                            }));
                        })));
                        thread.Start();
                    }
                }
            }
            catch (Exception exstr)
            {
            }
        }

        private void OnAristTrackViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                FilterListDataViewModel filtervM = sender as FilterListDataViewModel;
                if (e.PropertyName == "IsSelected" && filtervM.IsSelected && !isShiftDown)
                {
                    Thread thread = new Thread(new ThreadStart(new Action(delegate
                    {

                        // Narrows from the last genre result when there is one, otherwise from all
                        // tracks. Unlike the genre handler, this worker reads AllSelectTracks and
                        // AristTracks directly rather than from snapshots.
                        if (trackGenreVM == null || trackGenreVM.Count() == 0)
                        {
                            if (filtervM.IsAllSelect)
                            {
                                this.trackAristVM = AllSelectTracks.SelectMany(t => AristTracks, (t, a) => new { t, a }).Where(a => a.t.Artist == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                            else
                            {
                                this.trackAristVM = AllSelectTracks.SelectMany(t => AristTracks, (t, a) => new { t, a }).Where(a => a.a.IsSelected && a.t.Artist == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                        }
                        else
                        {
                            if (filtervM.IsAllSelect)
                            {
                                this.trackAristVM = trackGenreVM.SelectMany(t => AristTracks, (t, a) => new { t, a }).Where(a => a.t.Artist == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                            else
                            {
                                this.trackAristVM = trackGenreVM.SelectMany(t => AristTracks, (t, a) => new { t, a }).Where(a => a.a.IsSelected && a.t.Artist == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                        }



                        //执行作用域到View中
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            FilterMediaTracks.Clear();
                            foreach (var item in trackAristVM)
                            {
                                FilterMediaTracks.Add(item);
                            }
                            //过滤其他列表数据
                            AlbumTracks.Clear();
                            // Only the album list is rebuilt; the genre list keeps its state.
                            CreateAlbum();
                        }));
                    })));
                    thread.Start();
                }
            }
            catch (Exception exstr)
            {
            }


        }

        private void OnAlbumTrackViewModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                FilterListDataViewModel filtervM = sender as FilterListDataViewModel;
                if (e.PropertyName == "IsSelected" && filtervM.IsSelected && !isShiftDown)
                {
                    Thread thread = new Thread(new ThreadStart(new Action(delegate
                    {
                        List<TrackViewModel> trackVM = null;
                        // Narrows from the last artist result, or from all tracks when there is
                        // none, never from trackGenreVM directly. The result stays local, so no
                        // later step depends on it.
                        if (trackAristVM == null || trackAristVM.Count() == 0)
                        {
                            if (filtervM.IsAllSelect)
                            {
                                trackVM = AllSelectTracks.SelectMany(t => AlbumTracks, (t, a) => new { t, a }).Where(a => a.t.Album == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                            else
                            {
                                trackVM = AllSelectTracks.SelectMany(t => AlbumTracks, (t, a) => new { t, a }).Where(a => a.a.IsSelected && a.t.Album == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }

                        }
                        else
                        {
                            if (filtervM.IsAllSelect)
                            {
                                trackVM = trackAristVM.SelectMany(t => AlbumTracks, (t, a) => new { t, a }).Where(a => a.t.Album == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                            else
                            {
                                trackVM = trackAristVM.SelectMany(t => AlbumTracks, (t, a) => new { t, a }).Where(a => a.a.IsSelected && a.t.Album == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                            }
                        }

                        //执行作用域到View中
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            this.FilterMediaTracks.Clear();
                            foreach (var item in trackVM)
                            {
                                FilterMediaTracks.Add(item);
                            }
                        }));
                    })));
                    thread.Start();
                }
            }
            catch (Exception exstr)
            {
            }
        }




        /// <summary>
        /// Runs synchronously on the caller's thread. It filters AllSelectTracks against every
        /// entry in filterCollection, whatever their IsSelected, and turns on shift mode so the
        /// per-entry handlers ignore selection changes from then on. A null or empty collection
        /// changes nothing except that flag.
        /// </summary>
        public void OnShiftDown(ObservableCollection<FilterListDataViewModel> filterCollection, string QueryType)
        {
            try
            {
                isShiftDown = true;
                if (filterCollection != null && filterCollection.Count() > 0)
                {
                    List<TrackViewModel> trackVM = null;
                    // QueryType is compared with FilterType names; anything other than genre or
                    // artist is treated as album.
                    if (QueryType == FilterType.genre.ToString())
                    {
                        trackVM = AllSelectTracks.SelectMany(t => filterCollection, (t, a) => new { t, a }).Where(a => a.t.Genre == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                    }
                    else if (QueryType == FilterType.artist.ToString())
                    {
                        trackVM = AllSelectTracks.SelectMany(t => filterCollection, (t, a) => new { t, a }).Where(a => a.t.Artist == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                    }
                    else
                    {
                        trackVM = AllSelectTracks.SelectMany(t => filterCollection, (t, a) => new { t, a }).Where(a => a.t.Album == IsNoName(a.a.DisplayValue)).Select(a => a.t).ToList();
                    }

                    FilterMediaTracks.Clear();
                    foreach (var item in trackVM)
                    {
                        FilterMediaTracks.Add(item);
                    }

                    //过滤其他列表数据
                    if (QueryType == FilterType.genre.ToString())
                    {
                        AristTracks.Clear();
                        CreateArist();
                        AlbumTracks.Clear();
                        CreateAlbum();
                    }
                    else if (QueryType == FilterType.artist.ToString())
                    {
                        AlbumTracks.Clear();
                        CreateAlbum();
                    }
                }
            }
            catch (Exception exstr)
            {
            }

        }

        #endregion


        public void SearchMediaList(string searchText, bool isLoaded)
        {
            // Search mode is set before any checks, so it holds even when the method returns early
            // because no load has created a repository yet.
            IsSearch = true;
            if (this._trackRepository == null)
            {
                return;
            }

            // The repository is queried again when it holds nothing or the caller passes isLoaded;
            // otherwise the cached entities are searched.
            if (this._trackRepository.TrackEnittyList == null || this._trackRepository.TrackEnittyList.Count == 0 || isLoaded)
            {
                _trackRepository = TrackRepository.CreateInstence();
                _trackRepository.QueryMediaOrPlayList(this._identifyKey, this._selectType, false);
            }
            // The text is trimmed and lowercased, and titles are lowercased as well, so the match
            // ignores case: "  Love " becomes "love" and matches "Lovely Day".
            searchText = searchText.Trim().ToLower();
            if (string.IsNullOrEmpty(searchText))
            {
                // An empty search restores the full list only when the displayed count differs
                // from the repository's; LoadMediaDate clears the list when the repository list is
                // null.
                if (this._trackRepository.TrackEnittyList == null || AllSelectTracks.Count != this._trackRepository.TrackEnittyList.Count)
                {
                    AllSelectTracks.Clear();
                    LoadMediaDate(this._trackRepository.TrackEnittyList);
                }
            }
            else
            {
                List<TrackEntity> trackentitys =
                    this._trackRepository.TrackEnittyList.FindAll(t => t.Title.ToLower().Contains(searchText));
                if (trackentitys != null && trackentitys.Count() > 0)
                {
                    AllSelectTracks.Clear();
                    this.LoadMediaDate(trackentitys);
                }
                else
                {
                    // When nothing matches, the not-found view is opened and the list is emptied.
                    ToolsHelperView.OpenSearchFoundData();//Media页面没有搜索到数据
                    AllSelectTracks.Clear();
                }
            }
        }


    }

}

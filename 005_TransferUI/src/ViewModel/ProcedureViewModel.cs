/*
 * Drives the progress dialog for one running device job. A constructor stores the list view model
 * it acts on and the dialog, reads the main window's layout, subscribes to the job's events and
 * then starts the job. Message events become the bound Message text, and error events show a modal
 * tip over the dialog. Removal events find the removed track by Id or database Id and drop it from
 * the visible lists, the shared TrackRepository and, for playlists, the selected playlist entity.
 * On completion the totals are refreshed, the progress handlers are detached, and a timer closes
 * the dialog after RefreshTimer seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using GarviVo;
using GarviVo.Transfer.MediaOperate;
using GarviVo.Parsers.iTunesDB;
using TransferUI.Utilities;
using TransferUI.ViewModel.ShareViewModel;
using TransferUI.View.Windows;
using ToolsHelper.RegisterInfo;
using System.Web.Services.Protocols;
using TransferUI.Model.Entity;
using TransferUI.DataAccess;

namespace TransferUI.ViewModel
{
    public class ProcedureViewModel : ViewModelBase
    {
        /// <summary>
        /// The job whose events drive this view model. Every constructor subscribes to it and
        /// starts it, so it must be non-null.
        /// </summary>
        private AbstractProcedure Procedure;

        /// <summary>
        /// Each constructor sets at most one of these two fields. The removal handlers check the
        /// media list first and fall back to the playlist view.
        /// </summary>
        private MediaListViewModel _mediaListVM = null;
        private PlayListViewModel _playListVM = null;

        /// <summary>
        /// Progress dialog that owns error tips and is closed by OnTick. If it is null, tips go to
        /// the main window and nothing is closed.
        /// </summary>
        View.Dialog.ProcedureView ProcedureViewObject;

        /// <summary>
        /// One-shot timer started on completion. OnTick stops it before closing the dialog, so it
        /// acts once per completion.
        /// </summary>
        DispatcherTimer _timer = new DispatcherTimer();

        private string _message = ""; // 外部消息

        public string Message
        {
            get { return _message; }
            set
            {
                // Equal values return early, so bindings are notified only when the text really
                // changes.
                if (_message == value) return;

                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Delay in whole seconds between completion and closing the dialog; the default of 1
        /// becomes TimeSpan.FromSeconds(1).
        /// </summary>
        private uint _refreshTimer = 1;

        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set { _refreshTimer = value; }
        }

        /// <summary>
        /// Main window layout captured once at construction. Filter makes removals also search the
        /// filtered list and makes completion reload the filter. The procedure-only constructor
        /// leaves it at its default.
        /// </summary>
        ViewLayout viewlayout;

        /// <summary>
        /// Media for the list-based constructors and PlayList for the procedure-only one.
        /// Completion refreshes totals only for Media or Filter.
        /// </summary>
        private Operation _operation = Operation.Media;

        /// <summary>
        /// When set, a track removed from the playlist is also removed from the media lists of the
        /// same device through GetMediaViewModel.
        /// </summary>
        private bool _isPlaylistMaster = false;

        /// <summary>
        /// Used for jobs started from a media list. Removals then update that list and the
        /// repository's track list.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, MediaListViewModel mediaListVM,
            View.Dialog.ProcedureView procedureViewObject)
        {

            this.Procedure = procedure;
            this._mediaListVM = mediaListVM;
            this._playListVM = null;
            this.ProcedureViewObject = procedureViewObject;

            this._operation = Operation.Media;

            // The layout comes from the main window's view model. If either is missing, viewlayout
            // keeps its default and the filter steps are skipped.
            View.MainWindow mainWindowView = MainViewManager.getInstence().MainWindowObject;
            if (mainWindowView != null)
            {
                MainWindowViewModel mdl = mainWindowView.DataContext as MainWindowViewModel;
                if (mdl != null)
                {
                    viewlayout = mdl.CurrViewlayout;
                }
            }


            // 注册事件
            if (Procedure != null)
            {
                RegistMethod();
            }

            // Handlers are attached before starting, so events raised as soon as the job starts
            // are not missed.
            Procedure.StartProcedure();
        }

        /// <summary>
        /// Used for jobs started from a playlist view. Removals then update the playlist's tracks
        /// and the selected playlist entity.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, PlayListViewModel playListVM,
            View.Dialog.ProcedureView procedureViewObject)
        {

            this._mediaListVM = null;
            this.Procedure = procedure;
            this._playListVM = playListVM;
            this.ProcedureViewObject = procedureViewObject;

            this._operation = Operation.Media;

            View.MainWindow mainWindowView = MainViewManager.getInstence().MainWindowObject;
            if (mainWindowView != null)
            {
                MainWindowViewModel mdl = mainWindowView.DataContext as MainWindowViewModel;
                if (mdl != null)
                {
                    viewlayout = mdl.CurrViewlayout;
                }
            }

            // 注册事件
            if (Procedure != null)
            {
                RegistMethod();
            }

            Procedure.StartProcedure();
        }



        /// <summary>
        /// Same as the playlist constructor, but it also takes the flag that extends each removal
        /// to the device's media lists.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, PlayListViewModel playListVM,
            bool IsIsMaster, View.Dialog.ProcedureView procedureViewObject)
        {

            this._mediaListVM = null;
            this.Procedure = procedure;
            this._playListVM = playListVM;
            this._isPlaylistMaster = IsIsMaster;
            this.ProcedureViewObject = procedureViewObject;
            this._operation = Operation.Media;
            View.MainWindow mainWindowView = MainViewManager.getInstence().MainWindowObject;
            if (mainWindowView != null)
            {
                MainWindowViewModel mdl = mainWindowView.DataContext as MainWindowViewModel;
                if (mdl != null)
                {
                    viewlayout = mdl.CurrViewlayout;
                }
            }


            // 注册事件
            if (Procedure != null)
            {
                RegistMethod();
            }

            Procedure.StartProcedure();
        }

        /// <summary>
        /// Used when no list needs updating. Operation is PlayList, so completion skips the total
        /// refreshes, and removal events find no list to change.
        /// </summary>
        public ProcedureViewModel(AbstractProcedure procedure, View.Dialog.ProcedureView procedureViewObject)
        {
            this.Procedure = procedure;
            this.ProcedureViewObject = procedureViewObject;
            this._operation = Operation.PlayList;
            // 注册事件
            if (Procedure != null)
            {
                RegistMethod();
            }

            Procedure.StartProcedure();
        }

        /// <summary>
        /// Each removal event is wired to the OnRemoveCollection overload that matches its
        /// argument: an int track Id or a long database Id.
        /// </summary>
        private void RegistMethod()
        {
            Procedure.ProcedureMessageEvent += OnProcedureMessageEvent;
            Procedure.ProcedureErrorEvent += OnProcedureErrorEvent;
            Procedure.ProductLimitShowEvent += OnProductLimitShowEvent;
            Procedure.ProcedureCompeleteEvent += OnProcedureCompeleteEvent;

            Procedure.RemoveCollectionEvent += OnRemoveCollection;
            Procedure.RemoveCollectionByDBIDEvent += OnRemoveCollection;
        }

        private void OnProcedureMessageEvent(string messID, params object[] parms)
        {

            // Sets Message directly, without the dispatcher. With null parms the resource text is
            // used as is; otherwise it is formatted, so a text "Copied {0} of {1}" with parms {3,
            // 10} gives "Copied 3 of 10".
            this.Message = null == parms ? Utilities.LanguageResManager.GetResourceValue(messID) :
                string.Format(Utilities.LanguageResManager.GetResourceValue(messID), parms);
        }

        private void OnProcedureErrorEvent(string messID, params object[] parms)
        {
            // Invoke is synchronous, so the code raising the error waits until the user closes the
            // tip.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string message =  null == parms ? Utilities.LanguageResManager.GetResourceValue(messID) :
                    string.Format(Utilities.LanguageResManager.GetResourceValue(messID), parms);

                // 错误提示
                View.Windows.TipWindow tipWin = new View.Windows.TipWindow(View.Windows.TipType.error,
                   message);
                // The tip is owned by the progress dialog when there is one, so it appears over
                // it; otherwise the main window owns it.
                tipWin.Owner = MainViewManager.getInstence().MainWindowObject;
                if (ProcedureViewObject != null)
                {
                    tipWin.Owner = ProcedureViewObject;
                }
                tipWin.ShowDialog();
            }));
        }

        /// <summary>
        /// The pod and dialog name are not used; only the information window check runs.
        /// </summary>
        private void OnProductLimitShowEvent(IPod pod, string shareDialogName)
        {
            this.DialogInformationWindow();
        }

        /// <summary>
        /// Removes the track whose view-model Id equals TrackId from the list this instance was
        /// built for, together with its data entries.
        /// </summary>
        private void OnRemoveCollection(int TrackId)
        {
            try
            {   // 列称删除【从界面显示删除】

                if (_mediaListVM != null)
                {
                    // All lookups and removals on the media list run inside one Invoke on the
                    // application dispatcher.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {

                        // 筛选显示下
                        if (viewlayout == ViewLayout.Filter && _mediaListVM.FilterMediaTracks != null)
                        {
                            IEnumerable<TrackViewModel> eqqlist = from t in _mediaListVM.FilterMediaTracks
                                                                  where t.Id == TrackId
                                                                  select t;

                            if (eqqlist != null && eqqlist.Any())
                            {
                                // Only a matching filtered row is removed here; the all-tracks
                                // step below runs whether or not one matched.
                                TrackViewModel trackmodel = eqqlist.First();

                                OnRemoveMediaData(trackmodel);
                                // The track is removed from the repository first, then from the
                                // filtered view through RemoveFiltersDate.
                                _mediaListVM.RemoveFiltersDate(trackmodel);
                            }
                        }

                        // 全部按钮下
                        if (_mediaListVM.AllSelectTracks != null)
                        {
                            IEnumerable<TrackViewModel> lst = from p in _mediaListVM.AllSelectTracks
                                                              where p.Id == TrackId
                                                              select p;
                            if (lst != null)
                            {
                                // AllSelectTracks is searched separately, so a track shown in both
                                // lists is removed from each.
                                TrackViewModel trackmodel = lst.First();

                                OnRemoveMediaData(trackmodel);
                                _mediaListVM.AllSelectTracks.Remove(trackmodel);
                            }
                        }
                    }));
                }
                else if (_playListVM != null && _playListVM.PlaylistMediaTracks != null)
                {
                    // In the playlist branch, the query is only built here; First runs it on the
                    // calling thread, and only the removals are sent to the dispatcher.
                    IEnumerable<TrackViewModel> eqqlist = from t in _playListVM.PlaylistMediaTracks
                                                          where t.Id == TrackId
                                                          select t;
                    if (eqqlist != null)
                    {
                        TrackViewModel trackmodel = eqqlist.First();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The playlist entity is updated before the visible row is removed;
                            // both steps use the same trackmodel.
                            OnRemovePlaylistData(trackmodel);
                            _playListVM.PlaylistMediaTracks.Remove(trackmodel);

                            if (_isPlaylistMaster)
                            {
                                GetMediaViewModel(_playListVM._identifyKey, trackmodel);
                            }
                        }));
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Drops the track's entity from the shared repository list. A null or empty list is left
        /// untouched.
        /// </summary>
        private void OnRemoveMediaData(TrackViewModel trackmodel)
        {
            TrackRepository dataCenter = TrackRepository.CreateInstence();
            if (dataCenter.TrackEnittyList != null && dataCenter.TrackEnittyList.Count > 0)
            {
                dataCenter.TrackEnittyList.Remove(trackmodel.TrackEntity);
            }
        }

        private void OnRemovePlaylistData(TrackViewModel trackmodel)
        { // 从列表中移除删除
            if (_playListVM == null)
            {
                return;
            }

            if (_playListVM.PlaylistTracks == null)
            {
                return;
            }

            // 查找选中播放列表归属
            IEnumerable<PlayListDetailViewModel> lstPlay = from p in _playListVM.PlaylistTracks
                                                           where p.IsSelected == true
                                                           select p;

            // Id of the playlist selected in the playlist view. If none is selected, First throws,
            // and the catch in the calling removal handler stops the removal.
            long playlistId = 0;
            if (lstPlay != null)
            {
                // 查找到选中的播放列表
                playlistId = lstPlay.First().Id;
            }

            // 获取播放列表对应关系集合

            TrackRepository dataCenter = TrackRepository.CreateInstence();
            if (dataCenter.PlayEntityList == null) return;

            // Finds the repository entity with that Id. If there is no match, playListEntity stays
            // null and nothing is removed.
            PlayListEntity playListEntity = dataCenter.PlayEntityList.Find(
                delegate (PlayListEntity p)
                {
                    return p.Id == playlistId;
                }
            );

            if (playListEntity != null)
            {
                try
                {
                    // Removes the underlying track object, not the view model, from the playlist's
                    // media list; any exception here is ignored.
                    playListEntity.PlayListMediaList.Remove(trackmodel.TrackEntity.Track);
                }
                catch (Exception)
                {
                    
                }
            }
        }

        /// <summary>
        /// Same flow as the int overload, but a row matches when TrackEntity.Track.DBId equals
        /// TrackDBId instead of comparing view-model Ids.
        /// </summary>
        private void OnRemoveCollection(long TrackDBId)
        {
            try
            {   // 列称删除【从界面显示删除】

                if (_mediaListVM != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // 筛选显示下
                        if (viewlayout == ViewLayout.Filter && _mediaListVM.FilterMediaTracks != null)
                        {
                            IEnumerable<TrackViewModel> eqqlist = from t in _mediaListVM.FilterMediaTracks
                                                                  where t.TrackEntity.Track.DBId == TrackDBId
                                                                  select t;
                            if (eqqlist != null && eqqlist.Any())
                            {
                                TrackViewModel trackmodel = eqqlist.First();

                                OnRemoveMediaData(trackmodel);
                                _mediaListVM.RemoveFiltersDate(trackmodel);
                            }
                        }

                        // 全部按钮下
                        if (_mediaListVM.AllSelectTracks != null)
                        {
                            IEnumerable<TrackViewModel> lst = from p in _mediaListVM.AllSelectTracks
                                                              where p.TrackEntity.Track.DBId == TrackDBId
                                                              select p;
                            if (lst != null)
                            {
                                TrackViewModel trackmodel = lst.First();
                                OnRemoveMediaData(trackmodel);
                                _mediaListVM.AllSelectTracks.Remove(trackmodel);
                            }
                        }
                    }));
                }
                else if (_playListVM != null && _playListVM.PlaylistMediaTracks != null)
                {
                    IEnumerable<TrackViewModel> eqqlist = from t in _playListVM.PlaylistMediaTracks
                                                          where t.TrackEntity.Track.DBId == TrackDBId
                                                          select t;
                    if (eqqlist != null)
                    {
                        TrackViewModel trackmodel = eqqlist.First();
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            OnRemovePlaylistData(trackmodel);
                            _playListVM.PlaylistMediaTracks.Remove(trackmodel);

                            if (_isPlaylistMaster)
                            {
                                GetMediaViewModel(_playListVM._identifyKey, trackmodel);
                            }
                        }));
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// 获取和播放列表关联的歌曲集合
        /// </summary>
        private void GetMediaViewModel(string identifyKey, TrackViewModel trackmodel)
        {
            // Stays null when the device view model, its dictionary or the key is missing, and
            // then nothing is removed.
            Dictionary<string, ViewModelBase> diviceCommandExcuter = null;

            DeviceViewModel deviceviewModel = DeviceViewModel.getInstence();
            if (deviceviewModel != null && deviceviewModel.DictionaryDeviceControl != null
                && deviceviewModel.DictionaryDeviceControl.ContainsKey(identifyKey))
            {
                // Holds the view models opened for this device; only the MediaListViewModel
                // entries are changed.
                diviceCommandExcuter = deviceviewModel.DictionaryDeviceControl[identifyKey];
            }

            if (diviceCommandExcuter != null)
            {
                // 获取界面当前显示的集合
                foreach (KeyValuePair<string, ViewModelBase> keyvalue in diviceCommandExcuter)
                {
                    if (keyvalue.Value is MediaListViewModel)
                    {
                        MediaListViewModel mdlista = keyvalue.Value as MediaListViewModel;
                        if (mdlista.AllSelectTracks != null && mdlista.AllSelectTracks.Count > 0)
                        {
                            IEnumerable<TrackViewModel> lst = from p in mdlista.AllSelectTracks
                                                                  where p.Id == trackmodel.Id
                                                                  select p;
                            // Only the first row with a matching Id is removed from each media
                            // list.
                            if (lst != null && lst.Count() > 0)
                            {
                                mdlista.AllSelectTracks.Remove(lst.First());
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Runs when the job finishes. It refreshes the filter and totals of the list this instance
        /// owns, detaches the progress handlers and starts the close timer.
        /// </summary>
        private void OnProcedureCompeleteEvent(string messID, params object[] parms)
        {
            if (_operation == Operation.Media || _operation == Operation.Filter)
            {
                if (viewlayout == ViewLayout.Filter && _mediaListVM != null)
                {
                    // In the filter layout the filter is reloaded first, then the totals are
                    // recomputed.
                    _mediaListVM.LoadFilter();
                }

                if (_mediaListVM != null)
                {
                    _mediaListVM.UpdateTotalDataInfo();
                }
                if (_playListVM != null)
                {
                    // Playlist totals are recomputed from the playlist's remaining tracks.
                    _playListVM.TotalMediaInfo(_playListVM.PlaylistMediaTracks);
                }
            }

            // 清除注册事件
            Procedure.ProcedureMessageEvent -= OnProcedureMessageEvent;
            Procedure.ProcedureErrorEvent -= OnProcedureErrorEvent;
            Procedure.ProductLimitShowEvent -= OnProductLimitShowEvent;
            Procedure.ProcedureCompeleteEvent -= OnProcedureCompeleteEvent;

            // The timer closes the dialog instead of this handler, so the dialog stays open for
            // RefreshTimer seconds after completion.
            _timer.Tick += OnTick;
            _timer.Interval = TimeSpan.FromSeconds(RefreshTimer);
            _timer.Start();

            GC.Collect();
        }



        private void OnTick(object sender, EventArgs e)
        {
            // The stop and close are queued on the application dispatcher. The timer is stopped
            // first, so it cannot tick again.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                _timer.Stop();

                if (ProcedureViewObject != null)
                {
                    try
                    {
                        // Any exception thrown by Close is ignored.
                        ProcedureViewObject.Close();
                    }
                    catch
                    {
                        //ignore
                    }
                }
            }));
        }

        // 弹出升级或咨询提示框
        private void DialogInformationWindow()
        {
            // Shown synchronously on the dispatcher, so the caller waits while the window is open;
            // installs whose AppType is Full see nothing.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                ToolsHelper.RegisterInfo.SoftwareInfo softwareInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();

                if (softwareInfo.ProgramBaseInfo.AppType != ProgramType.Full)
                {
                    InformationWindow informationWindow = new InformationWindow();
                    // The information window gets its own view model with the harass type and is
                    // owned by the main window, not by the progress dialog.
                    InformationViewModel informationViewModel =
                            new InformationViewModel(informationWindow, InformationType.harass);

                    informationWindow.DataContext = informationViewModel;

                    informationWindow.Owner = MainViewManager.getInstence().MainWindowObject;
                    informationWindow.ShowDialog();
                }
                
            }));
        }
    }
}

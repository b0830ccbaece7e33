/*
 * Backs the voice memo page of one connected device. It finds the device by identity, reads its
 * recordings when the voice memo database exists, and mirrors them as VoiceMemosDetailViewModel
 * items in an observable collection. Loading, refresh and delete start worker threads, but they
 * touch the collection only through the UI dispatcher. Each collection change recomputes the
 * totals in the main window and, outside a search, the count badge of the left menu node.
 * RecordingList keeps the full device list so searches can filter it and later restore it, and the
 * import, export and delete commands are handed to that left menu node.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GarviVo;
using GarviVo.Parsers.Recordings;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using Microsoft.Win32;
using GarviVo.CPod;

namespace TransferUI.ViewModel
{
    public class VoiceMemosViewModel : ViewModelBase
    {
        #region 参 数       
        /// <summary>
        /// Resolved from the identity in the constructor; when no device matches it stays null and
        /// no data is loaded.
        /// </summary>
        private IPod ipod = null;
        /// <summary>
        /// 当前线程操作是否返回数据
        /// </summary>
        public bool IsResult = false; 
        /// <summary>
        /// VoiceMemo所有数据,备份数据使用
        /// </summary>
        public List<RecordingEntry> RecordingList = null;
        /// <summary>
        /// VoiceMemo数量
        /// </summary>
        public int VoiceMemosCount = 0;

        /// <summary>
        /// In this class it is only ever set to true, by SearchVoiceMemosList; once it is set,
        /// collection changes no longer update the left menu count.
        /// </summary>
        public bool _isSearch = false;
        public bool IsSearch 
        {
            get
            {
                return _isSearch;
            }
            set
            {
                _isSearch = value;
            }
        }
        #endregion

        #region ViewModels
        /// <summary>
        /// Shared device view model; its DictionaryLeftMenu supplies the left menu nodes for each
        /// device identity.
        /// </summary>
        private DeviceViewModel _devicesViewModel = DeviceViewModel.getInstence();
        /// <summary>
        /// 设备部件视图Model
        /// </summary>
        public DeviceViewModel DevicesViewModel
        {
            get
            {
                return _devicesViewModel;
            }
            set
            {
                _devicesViewModel = value;
            }
        }
        #endregion

        #region ICommand
        private ICommand _dropCommand;

        public ICommand DropCommand
        {
            get { return _dropCommand; }
            set
            {
                _dropCommand = value;
                OnPropertyChanged("DropCommand");
            }
        }

        ICommand _importCommand;

        /// <summary>
        /// Each read builds a new RelayCommand around ImportDate instead of returning
        /// _importCommand; the Delete and Export commands below work the same way.
        /// </summary>
        public ICommand ImportCommand
        {
            get
            {
                return new RelayCommand(param => ImportDate());
            }
            set
            {
                _importCommand = value;
            }
        }

        ICommand _deleteCommand;

        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param => DeletingDate());
            }
            set
            {
                _deleteCommand = value;
            }
        }

        ICommand _exportCommand;

        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand(s => ExportDate());
            }
            set
            {
                _exportCommand = value;
            }
        }
        #endregion

        #region _voiceMemosDetailCollection

        /// <summary>
        /// 管理 VoiceMemosDetailViewModel 集合的字段
        /// </summary>
        private ObservableCollection<VoiceMemosDetailViewModel> _voiceMemosDetailCollection = new ObservableCollection<VoiceMemosDetailViewModel>();
        /// <summary>
        /// 获取和设置 VoiceMemosDetailViewModel 集合的属性
        /// </summary>
        public ObservableCollection<VoiceMemosDetailViewModel> VoiceMemosDetailCollection
        {
            get
            {
                return _voiceMemosDetailCollection;
            }
            set
            {
                _voiceMemosDetailCollection = value;
                OnPropertyChanged("VoiceMemosDetailCollection");
            }
        }
        private int LoadingCount = 1;
        #endregion

        /// <summary>
        /// 当前设备的Identity
        /// </summary>
        private string _identity = "";

        #region VoiceMemosViewModel 构造函数

        /// <summary>
        /// Reads the recordings synchronously so VoiceMemosCount is set by the time construction
        /// ends, then starts the asynchronous fill of the collection.
        /// </summary>
        public VoiceMemosViewModel(string Identity)
        {
            this.ipod = CIPodManager.getInstence().GetCIPodByKey(Identity);
            if (this.ipod != null)
                _identity = Identity;
            if (this.ipod != null && CheckVoiceMemosDB())
            {
                RecordingList = ipod.RecordingList();
                VoiceMemosCount = RecordingList != null ? RecordingList.Count : 0;
            }
            else
                VoiceMemosCount = 0;
            LoadVoiceMemosData();
        }
        #endregion

        #region LoadVoiceMemosData 载入VoiceMomo数据

        /// <summary>
        /// 载入VoiceMomo数据
        /// </summary>
        public void LoadVoiceMemosData()
        {
            // The handler keeps totals and the left menu badge in step with every add, remove and
            // clear.
            VoiceMemosDetailCollection.CollectionChanged += VoiceMemosDetailCollection_CollectionChanged;
            if (this.ipod != null && CheckVoiceMemosDB())
            {
                // The device is read off the UI thread; RecordingList is fetched again only when
                // the constructor got nothing or an empty list.
                Thread thread2 = new Thread(
                   new ThreadStart(() =>
                   {
                       if (RecordingList == null || RecordingList.Count == 0)
                           RecordingList = ipod.RecordingList();
                        GetVoiceMemos(RecordingList);
                   })
               );
                thread2.Start();
            }
        }  
      
        #endregion
     
        #region CleanSelectItems 取消选择项
        public void CleanSelectItems()
        {
            // models is a lazy query; clearing IsSelected while iterating is allowed because it
            // changes no membership of the collection itself.
            IEnumerable<VoiceMemosDetailViewModel> models = VoiceMemosDetailCollection.Where(v => v.IsSelected);
            if (models != null && models.Count() > 0)
            {
                foreach (VoiceMemosDetailViewModel model in models)
                {
                    model.IsSelected = false;
                }
            }
        }
        #endregion

        #region TotalMediaInfo 统计媒体信息

        void VoiceMemosDetailCollection_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            TotalMediaInfo();
        }

        /// <summary>
        /// 统计媒体信息
        /// </summary>
        void TotalMediaInfo()
        {
            MainWindowViewModel mainwindowViewmodel = MainViewManager.getInstence().MainWindowVm;
            // Totals are not touched while the device info page is the loaded control.
            if (!(mainwindowViewmodel.LoadControl is DeviceInfoView))
            {
                // While searching, the left menu keeps the count it last showed rather than the
                // filtered count.
                if(!IsSearch)
                    UpdateLeftMenuViewModel();
                if (VoiceMemosDetailCollection != null && VoiceMemosDetailCollection.Count > 0)
                {
                    if (mainwindowViewmodel != null)
                    {
                        int totalCount = VoiceMemosDetailCollection.Count;
                        long totalSize = VoiceMemosDetailCollection.Sum(m => m.Time);
                        long totalTime = VoiceMemosDetailCollection.Sum(m => m.Size);
                        mainwindowViewmodel.TotalMediaInfo(totalCount, totalSize, totalTime, 1);
                    }
                }
                else
                {
                    // An empty collection resets the main window totals to zero.
                    mainwindowViewmodel.TotalMediaInfo(0, 0, 0);
                }
            }
        }
        #endregion  

        #region UpdateLeftMenuViewModel 更新左侧列表项数据
        private LeftMenuDetailViewModel UpdateLeftMenuViewModel()
        {
            LeftMenuDetailViewModel leftMenuDetailViewModel = null;
            if (DevicesViewModel != null && DevicesViewModel.DictionaryLeftMenu.ContainsKey(_identity))
            {
                // 相关设备左侧菜单详细节点视图模型                           
                ObservableCollection<LeftMenuDetailViewModel> detailLeftMenuCollection = DevicesViewModel.DictionaryLeftMenu[_identity];
                IEnumerable<LeftMenuDetailViewModel> models = detailLeftMenuCollection.Where(m => m.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos);
                if (models != null)
                {
                    // Held as a double only to format it; a count of 0 hides the badge, so a
                    // device with no memos shows no number.
                    double vmCount = VoiceMemosDetailCollection.Count();
                    leftMenuDetailViewModel = models.First();
                    if (leftMenuDetailViewModel.MenuResKey == LeftTreeNodesEnum.Category_VoiceMemos)
                    {
                        leftMenuDetailViewModel.ContentCount = vmCount.ToString();
                        if (vmCount == 0)
                            leftMenuDetailViewModel.VisibilityContentCount = Visibility.Hidden;
                        else
                            leftMenuDetailViewModel.VisibilityContentCount = Visibility.Visible;
                    }
                }
            }

            // Returns null when the device has no left menu entry; the caller here ignores the
            // result.
            return leftMenuDetailViewModel;
        }
        #endregion

        #region RefreshVoiceMemos 刷新按钮事件

        /// <summary>
        /// 刷新VoiceMemos信息
        /// </summary>
        public void RefreshVoiceMemos()
        {
            MessageView mv = new MessageView(true);
            mv.Owner = MainViewManager.getInstence().MainWindowObject;
            string msg = LanguageResManager.GetResourceValue("MSG_Loading");
            MessageViewModel msgvm = new MessageViewModel(msg);
            msgvm.IsRefreshDate = true;
            // The reload itself is done by this handler, not by RefreshVoiceMemos.
            msgvm.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            mv.DataContext = msgvm;
            mv.ShowDialog();
        }

        void messageviewmodel_RefreshEvent(object sender)
        {
            MessageViewModel messageviewmodel = sender as MessageViewModel;
            // The device is read on a worker thread. The dialog below is closed as soon as the
            // thread starts, and the list fills in afterwards through GetVoiceMemos.
            Thread thread2 = new Thread(
                new ThreadStart(() =>
                {
                    this.RecordingList = ipod.RecordingList();
                    GetVoiceMemos(RecordingList);
                })
            );
            thread2.Start();

            if (messageviewmodel != null)
            {
                if (messageviewmodel.MessageViewObject != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        messageviewmodel.MessageViewObject.Close();
                    }));
                }
            }
        }

        #endregion

        #region GetVoiceMemos 获取VoiceMomo信息
        /// <summary>
        /// The list is taken as a parameter so a search can show a filtered subset without
        /// replacing RecordingList.
        /// </summary>
        private void GetVoiceMemos(List<RecordingEntry> RecordingList)
        {
            // Clear and fill are separate synchronous dispatcher calls; when called from the UI
            // thread, as a search does, Invoke runs them inline.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                VoiceMemosDetailCollection.Clear();
            }));
            if (RecordingList != null && RecordingList.Count > 0)
            {
                // All items are added in one dispatcher call, but each Add raises
                // CollectionChanged, so the totals are recomputed once per recording.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    VoiceMemosDetailViewModel models;
                    foreach (RecordingEntry recording in RecordingList)
                    {
                        models = new VoiceMemosDetailViewModel(recording);
                        VoiceMemosDetailCollection.Add(models);
                    }
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    TotalMediaInfo();
                }));
            }
        }
       
        #endregion

        #region CheckVoiceMemosDB 检测VoiceMemos.db 是否存在
        private bool CheckVoiceMemosDB()
        {
            // Dereferences ipod, so callers check it for null first.
            return this.ipod.IsExistRecordDB();
        }
        #endregion  

        #region DeleteVoiceMemos 删除VoiceMomo

        public void DeleteVoiceMemos()
        {
            IEnumerable<VoiceMemosDetailViewModel> models = VoiceMemosDetailCollection.Where(v => v.IsSelected);
            if (models != null && models.Count() > 0)
            {
                // On devices whose version string starts with "7." only a tip is shown and nothing
                // is deleted.
                if (ipod.DeviceInfo.Version.StartsWith("7."))
                {
                    string msg = LanguageResManager.GetResourceValue("MSG_Playlist_cannot_deleted");
                    TipWindow  tw = new TipWindow(TipType.Tip, msg);
                    tw.Owner = MainViewManager.getInstence().MainWindowObject;
                    tw.ShowDialog();
                    return;
                }
                // The confirmation is given the number of selected items.
                if (CommonTool.ConfirmDelete(models.Count()))
                {
                    MessageView mv = new MessageView();
                    mv.Owner = MainViewManager.getInstence().MainWindowObject;
                    string msg = LanguageResManager.GetResourceValue("MSG_Deleting"); ;
                    MessageViewModel msgvm = new MessageViewModel(msg);
                    msgvm.IsRefreshDate = true;
                    msgvm.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_deletingEvent);
                    mv.DataContext = msgvm;
                    mv.Owner = MainViewManager.getInstence().MainWindowObject;
                    mv.ShowDialog();
                }
            }
            else
            {
                CommonTool.NoSelectMessage();
            }
        }
         

        void messageviewmodel_deletingEvent(object sender)
        {
            // The worker thread hands all of its work straight to the dispatcher, so the selection
            // scan, the tips and the device deletion all run on the UI thread.
            Thread th = new Thread(new ThreadStart(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MessageViewModel messageviewmodel = sender as MessageViewModel;
                    IEnumerable<VoiceMemosDetailViewModel> models = VoiceMemosDetailCollection.Where(v => v.IsSelected);
                    if (models != null && models.Count() > 0)
                    {
                        Dictionary<int, string> dictionary = new Dictionary<int, string>();
                        foreach (VoiceMemosDetailViewModel item in models)
                        {
                            // One selected item with Time -1 shows a tip, empties the batch and
                            // stops the loop, so nothing at all is deleted.
                            if (item.Time == -1)
                            {
                                string msg = LanguageResManager.GetResourceValue("MSG_VoiceM_Cannot_Delete");
                                TipWindow tw = new TipWindow(TipType.Tip, msg);
                                tw.Owner = MainViewManager.getInstence().MainWindowObject;
                                tw.ShowDialog();
                                dictionary.Clear();
                                break;
                            }
                            else
                                dictionary.Add(item.Z_PK, item.Path);
                        }
                        if (dictionary != null && dictionary.Count > 0 && ipod != null)
                        {
                            // Only a positive result from DeleteRecord changes the message and
                            // removes rows, and then it removes every row in the batch.
                            if (ipod.DeleteRecord(dictionary) > 0)
                            {
                                messageviewmodel.Message = LanguageResManager.GetResourceValue("VoiceMemosView_MSG_Restart_VoiceMemos");
                                foreach (var item in dictionary)
                                {
                                    // Rows are found again by Z_PK because models is a lazy query
                                    // over the collection being changed here.
                                    IEnumerable<VoiceMemosDetailViewModel> vmModels = VoiceMemosDetailCollection.Where(v => v.Z_PK == item.Key);
                                    if (vmModels != null && vmModels.Count() > 0)
                                    {
                                        VoiceMemosDetailViewModel vmModel = vmModels.First();
                                        VoiceMemosDetailCollection.Remove(vmModel);
                                    }
                                }
                            }
                        }
                    }
                    // Runs on every path, including an empty selection or a blocked batch.
                    messageviewmodel.MessageViewObject.Close();
                }));
            }));

            th.Start();
        }
        #endregion

        #region DeletingDate 删除
        /// <summary>
        /// 删除
        /// </summary>
        void DeletingDate()
        {
            if (DevicesViewModel != null)
            {
                // Does nothing when no voice memo node exists for this device; export and import
                // below follow the same pattern.
                LeftMenuDetailViewModel detailModel = CommonTool.GetLeftMenuDetail(_identity, LeftTreeNodesEnum.Category_VoiceMemos);
                if (detailModel != null)
                {
                    detailModel.Delete();
                }
            }
        }
        #endregion

        #region ExportDate 导出

        /// <summary>
        /// 导出
        /// </summary>
        void ExportDate()
        {
            if (DevicesViewModel != null)
            {
                LeftMenuDetailViewModel detailModel = CommonTool.GetLeftMenuDetail(_identity, LeftTreeNodesEnum.Category_VoiceMemos);
                if (detailModel != null)
                    detailModel.Export();
            }
        }

       
        #endregion

        #region ImportDate 导入

        /// <summary>
        /// 导入
        /// </summary>
        void ImportDate()
        {
            if (DevicesViewModel != null)
            {
                LeftMenuDetailViewModel detailModel = CommonTool.GetLeftMenuDetail(_identity, LeftTreeNodesEnum.Category_VoiceMemos);
                if (detailModel != null)
                    detailModel.Import();
            }
        }


        #endregion

        #region ClearSelectVoiceMemos 清除指定数据的选中项
        /// <summary>
        /// 清除指定数据的选中项
        /// </summary>
        public void ClearSelectVoiceMemos()
        {
            if (VoiceMemosDetailCollection != null && VoiceMemosDetailCollection.Count > 0)
            {
                IEnumerable<VoiceMemosDetailViewModel> models = VoiceMemosDetailCollection.Where(v => v.IsSelected);
                if (models != null && models.Count() > 0)
                {
                    foreach (VoiceMemosDetailViewModel item in models)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }
        #endregion

        #region SearchVoiceMemosList 搜索
        /// <summary>
        /// 过滤出指定的音频文件
        /// </summary>
        public void SearchVoiceMemosList(string searchText)
        {
            // Without a loaded list there is nothing to search, and IsSearch is left unchanged.
            if (RecordingList == null) return;
            IsSearch = true;
            searchText = searchText.Trim();
            // Whitespace-only text counts as empty and restores the full list, but only when the
            // counts differ. With 10 recordings and 3 rows shown it reloads; with 10 rows shown it
            // does nothing.
            if (string.IsNullOrEmpty(searchText))
            {
                if (VoiceMemosDetailCollection.Count != RecordingList.Count)
                {
                    GetVoiceMemos(RecordingList);
                }
            }
            else
            {
                string lowerSearchText = searchText.ToLower();
                // Case-insensitive substring match on Name: searching "Memo" matches "New memo 2".
                List<RecordingEntry> list = RecordingList.FindAll(t => t.Name.ToLower().Contains(lowerSearchText));
                if (list != null && list.Count() > 0)
                {
                    GetVoiceMemos(list);
                }
                else
                {
                    // When nothing matches, the rows on screen stay as they are and a not-found
                    // notice is opened instead.
                    ToolsHelperView.OpenSearchFoundData();
                }
            }
        }
        #endregion

    }
}

/*
 * Loads a device's photos through PhotoManage, wraps each PhotoInfo in a PhotosDetailViewModel and
 * keeps them in a bindable collection, with search, reload, deselect and total summaries. Every
 * addition to PhotoCollection goes through LoadPhotos, which runs on the UI dispatcher, so the
 * constructor and the background reload thread can both call it. After adding, LoadPhotos can
 * write the item count and size to the main window and, unless a search has run, updates the photo
 * count in the device's left menu. A reload is started by a modal loading message, whose refresh
 * event launches a worker thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using GarviVo;
using GarviVo.DCIMPhoto;
using TransferUI.Model.Entity;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;

namespace TransferUI.ViewModel
{
    public class PhotosViewModel : ViewModelBase
    {
        public PhotoManage _photoManage;
        private IPod _ipod;
        /// <summary>
        /// Device key; when it is empty no device is looked up and _ipod stays null, but
        /// PhotoManage is still created with it.
        /// </summary>
        private string _identitfy = "";
        /// <summary>
        /// When true, each LoadPhotos call also refreshes the main window's total text.
        /// </summary>
        private bool _isTotalCollection;
        private ObservableCollection<PhotosDetailViewModel> _photoCollection = new ObservableCollection<PhotosDetailViewModel>();
        /// <summary>
        /// Once SearchPhotosList sets this, nothing here resets it, so later loads skip the
        /// left-menu count update.
        /// </summary>
        private bool _isSearch;

        public bool IsSearch
        {
            get { return _isSearch; }
            set { _isSearch = value; }
        }

        public ObservableCollection<PhotosDetailViewModel> PhotoCollection
        {
            get { return _photoCollection; }
            set
            {
                _photoCollection = value;
                OnPropertyChanged("PhotoCollection");
            }
        }

        public PhotosViewModel(string identitfy, bool isTotalCollection)
        {
            _identitfy = identitfy;
            _isTotalCollection = isTotalCollection;
            if (!string.IsNullOrEmpty(_identitfy))
            {
                _ipod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(_identitfy);
            }
            _photoManage = new PhotoManage(_identitfy);
            _photoManage.ReadPhoto();
            // photoCount is taken once here; reloads and searches do not change it.
            photoCount = _photoManage.PhotoList != null ? _photoManage.PhotoList.Count : 0;
            LoadPhotos(_photoManage.PhotoList);
        }

        public void ReLoadPhoto()
        {
            string strMsg = LanguageResManager.GetResourceValue("MSG_Loading");
            // The dialog is modal, so this call waits until the dialog is closed, normally by the
            // refresh thread in messageviewmodel_RefreshEvent.
            MessageView msgView = new MessageView(true);
            msgView.Owner = MainViewManager.getInstence().MainWindowObject;
            MessageViewModel msgViewModel = new MessageViewModel(strMsg);
            msgViewModel.IsRefreshDate = true;
            msgViewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
            msgView.DataContext = msgViewModel;
            msgView.ShowDialog();
        }

        void messageviewmodel_RefreshEvent(object sender)
        {
            // Photos are read on a worker thread while the dialog stays open. Clearing the
            // collection and closing the dialog go to the UI thread through Invoke, which waits
            // for them, so the clear finishes before LoadPhotos adds the new items.
            System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.PhotoCollection.Clear();
                }));

                _photoManage.ReadPhoto();
                LoadPhotos(_photoManage.PhotoList);
                // Keeps the loading message up for one more second after the photos are loaded.
                System.Threading.Thread.Sleep(1000);

                // sender is taken to be the MessageViewModel that raised the event, and its
                // MessageViewObject is the dialog that gets closed.
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                Application.Current.Dispatcher.Invoke(new Action(() =>
              {
                  messageviewmodel.MessageViewObject.Close();
              }));
            }));
            thread.Start();
        }

        /// <summary>
        /// 更新左侧菜单个数
        /// </summary>
        private void UpdateLeftMenuViewModel()
        {
            DeviceViewModel vmDevice = DeviceViewModel.getInstence();
            if (vmDevice != null)
            {
                if (vmDevice.DictionaryLeftMenu.ContainsKey(_identitfy))
                {
                    ObservableCollection<LeftMenuDetailViewModel> lstLeftMenu = vmDevice.DictionaryLeftMenu[_identitfy];
                    // Picks the Photos entry in this device's menu list; Where never returns null,
                    // and First needs at least one matching entry.
                    IEnumerable<LeftMenuDetailViewModel> queryLeftMenu = lstLeftMenu.Where(m => m.MenuResKey == LeftTreeNodesEnum.Category_Photos);
                    if (queryLeftMenu != null)
                    {
                        LeftMenuDetailViewModel foundLeftMenu = queryLeftMenu.First();
                        // An empty collection hides the count instead of showing 0.
                        if (PhotoCollection.Count() == 0)
                        {
                            foundLeftMenu.VisibilityContentCount = Visibility.Hidden;
                        }
                        else
                        {
                            foundLeftMenu.ContentCount = PhotoCollection.Count().ToString();
                            foundLeftMenu.VisibilityContentCount = Visibility.Visible;
                        }
                    }
                }
            }
        }

        public int photoCount;
        /// <summary>
        /// 手机端 原始照片集加载
        /// </summary>
        private void LoadPhotos(List<PhotoInfo> PhotoList)
        {
            // Invoke runs the block synchronously on the UI thread, so every item has been added
            // when LoadPhotos returns. A null list adds nothing but still runs the total and menu
            // updates.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (var item in PhotoList ?? new List<PhotoInfo>())
                {
                    var photoViewModel = new PhotosDetailViewModel(item, _ipod);
                    PhotoCollection.Add(photoViewModel);
                }
                if (_isTotalCollection)
                {
                    TotalCollection();
                }

                if (!IsSearch)
                {
                    UpdateLeftMenuViewModel();
                }
            }));
        }
        /// <summary>
        /// 合计MsgView提示
        /// </summary>
        public void TotalCollection()
        {
            MainWindow mainView = MainViewManager.getInstence().MainWindowObject;
            if (mainView != null && PhotoCollection != null)
            {
                MainWindowViewModel vmMain = mainView.DataContext as MainWindowViewModel;
                if (vmMain != null)
                {
                    int totalCount = PhotoCollection.Count();
                    if (totalCount != 0)
                    {
                        // Two photos of 1,000 and 3,000 bytes give totalCount 2 and totalSize
                        // 4,000. The text is built from the count, the plural or singular item
                        // label, a comma, then the size formatted by CommonTool.GetFileSizeString
                        // with 2 decimals.
                        long totalSize = PhotoCollection.Sum(t => t.PhotoSize);
                        System.Text.StringBuilder sbTotalText = new StringBuilder();
                        if (totalCount > 1)
                        {
                            string itemStr = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Items");
                            sbTotalText.Append(totalCount + " " + itemStr + ", ");
                        }
                        else if (totalCount == 1)
                        {
                            string itemStr = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Item");
                            sbTotalText.Append(totalCount + " " + itemStr + ", ");
                        }
                        sbTotalText.Append(" " + CommonTool.GetFileSizeString(totalSize, 2, true));

                        vmMain.TotalTextInfo = sbTotalText.ToString();
                    }
                    else
                    {
                        // With no photos, the main window summary is reset through TotalMediaInfo
                        // with zero counts.
                        vmMain.TotalMediaInfo(0, 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// 清除选中样式
        /// </summary>
        public void ClearSelectItems()
        {
            if (PhotoCollection != null)
            {
                // Only the IsSelected flag of selected items changes; the collection itself is not
                // modified.
                var selectItems = PhotoCollection.Where(p => p.IsSelected == true);
                if (selectItems != null && selectItems.Count() > 0)
                {
                    foreach (var item in selectItems)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="searchText"></param>
        public void SearchPhotosList(string searchText)
        {
            if (_photoManage != null && _photoManage.PhotoList != null)
            {
                IsSearch = true;
                // Surrounding spaces are trimmed, and matching is a case-insensitive substring
                // test on PhotoName, so "img" matches "IMG_0012.JPG".
                searchText = searchText.Trim();
                if (string.IsNullOrEmpty(searchText))
                {
                    // With an empty search, the full list is reloaded only when the item count
                    // differs, as when 3 filtered items are shown out of 10 photos; an equal count
                    // is taken to mean everything is already shown.
                    if (PhotoCollection.Count != _photoManage.PhotoList.Count)
                    {
                        PhotoCollection.Clear();
                        LoadPhotos(_photoManage.PhotoList);
                    }
                }
                else
                {
                    List<PhotoInfo> lstPhotos = _photoManage.PhotoList.FindAll(t => (t.PhotoName.ToLower()).Contains(searchText.ToLower()));
                    if (lstPhotos != null && lstPhotos.Count() > 0)
                    {
                        PhotoCollection.Clear();
                        LoadPhotos(lstPhotos);
                    }
                    else
                    {
                        // When nothing matches, a not-found notice opens and the collection is
                        // emptied.
                        ToolsHelperView.OpenSearchFoundData();
                        PhotoCollection.Clear();
                    }
                }
            }
        }
    }
}

/*
 * Backs a dialog that lists user-made playlists for deletion. The constructor copies into
 * AllEmpytPlayList only those playlists from the given collection that are not master, purchases,
 * smart, podcast or iTunes U lists, and both delete commands route to the same confirmation step.
 * Each property setter raises PropertyChanged under its own name so bound controls refresh.
 * SelectedEmpytPlayLists starts empty and is emptied again when the user declines the
 * confirmation.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TransferUI.View.Windows;

namespace TransferUI.ViewModel
{
    public class EmptyPlaylistViewModel : ViewModelBase
    {
        ObservableCollection<PlayListDetailViewModel> _allEmptyPlayList;
        public ObservableCollection<PlayListDetailViewModel> AllEmpytPlayList
        {
            get {
                return _allEmptyPlayList;
            }
            set
            {
                _allEmptyPlayList = value;
                OnPropertyChanged("AllEmpytPlayList");
            }
        }

        private ObservableCollection<PlayListDetailViewModel> _selectedEmpytPlayLists = new ObservableCollection<PlayListDetailViewModel>();
        public ObservableCollection<PlayListDetailViewModel> SelectedEmpytPlayLists 
        {
            get { return _selectedEmpytPlayLists; }
            set
            {
                _selectedEmpytPlayLists = value;
                OnPropertyChanged("SelectedEmpytPlayLists");
            }
        }

       private int _selectedItemsCount;
       public int SelectedItemsCount
       {
           get { return _selectedItemsCount; }
           set
           {
               _selectedItemsCount = value;
               OnPropertyChanged("SelectedItemsCount");
           }
       }

       /// <summary>
       /// Button text shown before any selection is made; nothing in this class updates it or
       /// SelectedItemsCount.
       /// </summary>
       private string _deleteBtnContent = "Delete:0 items";
       public string DeleteBtnContent
       {
           get { return _deleteBtnContent; }
           set
           {
               _deleteBtnContent = value;
               OnPropertyChanged("DeleteBtnContent");
           }
       }

       public EmptyPlaylistViewModel(ObservableCollection<PlayListDetailViewModel> allPlayList)
        {
            // The filtered list is a new collection, so adding or removing playlists in
            // allPlayList afterwards does not change it; a null allPlayList makes Where throw.
            AllEmpytPlayList= new ObservableCollection<PlayListDetailViewModel>(allPlayList.Where(a=>a.IsMaster==false&& a.IsPurchases==false&& a.IsSmartPlaylist == false && a.IsPodcastPlaylist == false && a.IsiTunesUPlaylist == false).ToList());
        }


       private ICommand _deleteCustomerPlaylistCommand;
       public ICommand DeleteCustomerPlayListCommand
       {
           get
           {
               // A new RelayCommand is built on every read, and it ignores its parameter.
               return new RelayCommand((param) => DeleteCustomerPlaylist());
           }
           set
           {
               _deleteCustomerPlaylistCommand = value;
           }
       }

       private ICommand _deletePlayListCommand;
       public ICommand DeletePlayListCommand
       {
           get
           {
               // Same action as DeleteCustomerPlayListCommand, so both bindings open the one
               // confirmation dialog.
               return new RelayCommand((param) => DeleteCustomerPlaylist());
           }
           set
           {
               _deletePlayListCommand = value;
           }
       }

       private object DeleteCustomerPlaylist()
       {
           TipWindow tip = new TipWindow(TipType.Tip, "are you sure to delete the selected item?");
           tip.Topmost = true;
           tip.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
           // ShowDialog blocks until the modal tip window closes, so IsConfirmed is read only
           // after the user answers.
           tip.ShowDialog();
           if(!tip.IsConfirmed)
           {
               // Declining drops the whole selection; on confirmation the selection is left as it
               // is, and null is returned either way.
               SelectedEmpytPlayLists.Clear();
           }
           return null;
       }

    }
}

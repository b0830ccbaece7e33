/*
 * Holds one playlist row for the transfer wizard: the parsed playlist object, its name, id and
 * kind flags, an icon, a media-count label and a check state. Only IsCheck, IsSelected,
 * PlayIconVisibility, PlaylistIcon and PlayListMediaCount raise change notifications. The other
 * values must therefore be set before the row is bound if the view is to show them. Selecting a
 * row also checks it, so one setter keeps both states in step.
 */
using System.Windows.Media;
using GarviVo.Parsers.iTunesDB;
using System.Windows;

namespace TransferUI.ViewModel
{
    public class WizardPlayListViewModel : ViewModelBase
    {
        long _id;
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }        

        bool _isCheck;
        public bool IsCheck
        {
            get
            {
                return _isCheck;
            }
            set
            {
                _isCheck = value;
                this.OnPropertyChanged("IsCheck");
            }
        }

        Visibility _playIconVisibility;
        public Visibility PlayIconVisibility
        {
            get { return _playIconVisibility; }
            set
            {
                _playIconVisibility = value;
                this.OnPropertyChanged("PlayIconVisibility");
            }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Goes through the IsCheck setter so that both the IsCheck and IsSelected
                // notifications fire; setting IsCheck on its own leaves IsSelected unchanged.
                IsCheck = _isSelected ;
                this.OnPropertyChanged("IsSelected"); 
            }
        }

        ImageSource _playlistIcon;
        public ImageSource PlaylistIcon
        {
            get { return _playlistIcon; }
            set
            {
                _playlistIcon = value;
                this.OnPropertyChanged("PlaylistIcon");
            }
        }

        GarviVo.Parsers.iTunesDB.Playlist _playlists;
        public GarviVo.Parsers.iTunesDB.Playlist Playlists
        {
            get { return _playlists; }
            set
            {
                _playlists = value;
            }
        }

        string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
            }
        }

        bool _isMaster;
        public bool IsMaster
        {
            get { return _isMaster; }
            set
            {
                _isMaster = value;
            }
        }

        bool _isSmartPlayList;
        public bool IsSmartPlayList
        {
            get { return _isSmartPlayList; }
            set { _isSmartPlayList = value; }
        }

        int _distinguishedKind;
        public int DistinguishedKind
        {
            get { return _distinguishedKind; }
            set { _distinguishedKind = value; }
        }

        public string PlayListMediaCount
        {
            get { return _playListMediaCount; }
            set
            {
                _playListMediaCount = value;
                this.OnPropertyChanged("PlayListMediaCount");
            }
        }
        /// <summary>
        /// Starts as an empty string rather than null, so a bound label shows nothing until a count
        /// is assigned.
        /// </summary>
        string _playListMediaCount = "";
    }
}

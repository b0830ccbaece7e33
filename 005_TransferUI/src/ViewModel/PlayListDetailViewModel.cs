/*
 * Wraps a PlayListEntity so a playlist can be bound in a list. Most properties read straight
 * through to the entity, and only Name writes back to it. Selection, check state, icons and the
 * media count text live in this view model and raise change notifications when set.
 */
using System.Windows.Media;
using System.Windows;
using TransferUI.View;
using TransferUI.Model.Entity;
namespace TransferUI.ViewModel
{
    public class PlayListDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// Every pass-through property reads this field, so it must be non-null when they are used;
        /// the constructor stores it without a check.
        /// </summary>
        public PlayListEntity _playListEntity;

        private bool _isCheck;
        private Visibility _playIconVisibility;
        /// <summary>
        /// IsSelected's setter keeps this in step with selection, but its own public setter can
        /// also change it on its own.
        /// </summary>
        public bool IsCheck
        {
            get { return _isCheck; }
            set { _isCheck = value; OnPropertyChanged("IsCheck"); }
        }

        public Visibility PlayIconVisibility
        {
            get { return _playIconVisibility; }
            set { _playIconVisibility = value; OnPropertyChanged("PlayIconVisibility"); }
        }

        public PlayListDetailViewModel(PlayListEntity playListEntity)
        {
            _playListEntity = playListEntity;
        }
        public long Id
        {
            get { return _playListEntity.Id; }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting IsSelected also sets IsCheck to the same value, so IsCheck's
                // notification is raised before IsSelected's.
                _isSelected = value;
                IsCheck = _isSelected;
                OnPropertyChanged("IsSelected");
            }
        }


        public bool IsPurchases 
        { 
            get
            {
                return _playListEntity.IsPurchases;
            }
        }

        /// <summary>
        /// This class never sets the normal or hover icon itself; both come from whoever assigns
        /// them.
        /// </summary>
        private ImageSource _playlistIcon;
        public ImageSource PlaylistIcon
        {
            get { return _playlistIcon; }
            set
            {
                _playlistIcon = value;
                OnPropertyChanged("PlaylistIcon");
            }
        }

        private ImageSource _playlistIconHover;
        public ImageSource PlaylistIconHover
        {
            get { return _playlistIconHover; }
            set
            {
                _playlistIconHover = value;
                OnPropertyChanged("PlaylistIconHover");
            }
        }
        public string Name 
        {
            get
            {
                return _playListEntity.Name;
            }
            set
            {
                // The new name is written into the entity itself, not into a value held by this
                // view model.
                _playListEntity.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsMaster
        {
            get
            {
                return _playListEntity.IsMaster;
            }
        }
        public bool IsSmartPlaylist
        {
            get
            {
                return _playListEntity.IsSmartPlaylist;
            }
        }
        public bool IsPodcastPlaylist 
        {
            get
            {
                return _playListEntity.IsPodcastPlaylist;
            }
        }
        public bool IsAudiobookPlaylist
        {
            get
            {
                return _playListEntity.IsAudiobookPlaylist;
            }
        }
        public bool IsiTunesUPlaylist
        {
            get
            {
                return _playListEntity.IsiTunesUPlaylist;
            }
        }
        public int DistinguishedKind
        {
            get
            {
                return _playListEntity.DistinguishedKind;
            }
        }


        /// <summary>
        /// Starts as an empty string until a count text is assigned.
        /// </summary>
        private string _playListMediaCount = "";
        public string PlayListMediaCount
        {
            get { return _playListMediaCount; }
            set
            {
                _playListMediaCount = value;
                OnPropertyChanged("PlayListMediaCount");
            }
        }
    }
}

/*
 * Wraps an iTunes library Playlist entity so WPF can bind to it. Most properties read and write
 * straight through to the wrapped playlist and raise PropertyChanged on each set, even when the
 * value is unchanged. Selection, media count text, icons and play-icon visibility are view-only
 * state kept in this class's own fields and never written to the playlist.
 */
namespace TransferUI.ViewModel
{
    using System.Windows;
    using System.Windows.Media;
    using global::TransferUI.Utilities;
    using global::iTunesAnalyze.Entity;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using System.Windows.Resources;
    using TransferUI.View.Dialog;
    using TransferUI.ViewModel.ShareViewModel;

   /// <summary>
   /// The constructor does not check its argument, so a null playlist makes every pass-through
   /// property throw NullReferenceException on first access.
   /// </summary>
   public class iTunesLibPlayListViewModel : ViewModelBase
    {
        /// <summary>
        /// Public and writable, so code that changes the entity directly bypasses the change
        /// notifications raised by the property setters below.
        /// </summary>
        public Playlist _playList;

        public iTunesLibPlayListViewModel(Playlist playList)
        {
            this._playList = playList;
        }
        /// <summary>
        /// View-only selection flag; it is not stored on the playlist.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                this._isSelected = value;
                base.OnPropertyChanged("IsSelected");
            }
        }
        /// <summary>
        /// Display text for the number of media items, set from outside this class; it starts as
        /// null.
        /// </summary>
        public string PlayListMediaCount
        {
            get
            {
                return _playListMediaCount;
            }
            set
            {
                _playListMediaCount = value;
                base.OnPropertyChanged("PlayListMediaCount");
            }
        }
        /// <summary>
        /// Setting the name edits the wrapped playlist object itself, so every holder of that
        /// object sees the new name.
        /// </summary>
        public string Name
        {
            get
            {
                return this._playList.Name;
            }
            set
            {
                this._playList.Name = value;
                base.OnPropertyChanged("Name");
            }
        }
        public bool Master
        {
            get
            {
                return this._playList.Master;
            }
            set
            {
                this._playList.Master = value;
                base.OnPropertyChanged("Master");
            }
        }
        public int Playlistid
        {
            get
            {
                return this._playList.Playlistid;
            }
            set
            {
                this._playList.Playlistid = value;
                base.OnPropertyChanged("Playlistid");
            }
        }
        public string Playlistpersistentid
        {
            get
            {
                return this._playList.Playlistpersistentid;
            }
            set
            {
                this._playList.Playlistpersistentid = value;
                base.OnPropertyChanged("Playlistpersistentid");
            }
        }
        public int Distinguishedkind
        {
            get
            {
                return this._playList.Distinguishedkind;
            }
            set
            {
                this._playList.Distinguishedkind = value;
                base.OnPropertyChanged("Distinguishedkind");
            }
        }
        public string Music
        {
            get
            {
                return this._playList.Music;
            }
            set
            {
                this._playList.Music = value;
                base.OnPropertyChanged("Music");
            }
        }
        /// <summary>
        /// The normal and hover icons start as null and are assigned from outside this class.
        /// </summary>
        public ImageSource PlaylistIcon
        {

            get
            {
                return this._playlistIcon;
            }
            set
            {
                _playlistIcon = value;
                base.OnPropertyChanged("PlaylistIcon");

            }

        }

        public ImageSource PlaylistHoverIcon
        {

            get
            {
                return this._playlistHoverIcon;
            }
            set
            {
                _playlistHoverIcon = value;
                base.OnPropertyChanged("PlaylistHoverIcon");

            }

        }
        /// <summary>
        /// Starts as Visibility.Visible, the enum's default value, until a caller sets it.
        /// </summary>
        public Visibility PlayIconVisibility
        {
            get
            {
                return this._playIconVisibility;
            }
            set
            {

                _playIconVisibility = value;
                base.OnPropertyChanged("PlayIconVisibility");
            }
        }

        public bool Tvshows
        {
            get
            {
                return this._playList.Tvshows;
            }
            set
            {
                this._playList.Tvshows = value;
                base.OnPropertyChanged("Tvshows");
            }

        }
        public bool Visible
        {
            get
            {
                return this._playList.Visible;
            }
            set
            {
                this._playList.Visible = value;
                base.OnPropertyChanged("Visible");
            }
        }

        #region Private Variavle
        private bool _isSelected;
        private string _playListMediaCount;
        private ImageSource _playlistIcon = null;
        private ImageSource _playlistHoverIcon = null;
        private Visibility _playIconVisibility;
        #endregion

    }
}

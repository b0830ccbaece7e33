/*
 * Wraps a track entity as a bindable list item. ListItemViewModelBase supplies the IsSelected flag
 * that list selection code sets. TrackViewModel adds an IsChecked flag and exposes the entity's
 * fields, writing edits straight to the one entity it holds and raising change notification by
 * property name. Read-only fields pass values through without notification, and the title tooltip
 * is rebuilt on every read from the existence flag, title, size, path and video flag.
 */
using System.Collections.Generic;
using TransferUI.Model.Entity;
using GarviVo.DataTypes;
using GarviVo.Parsers.Artwork;
using GarviVo.Parsers.iTunesDB;
using System;
using TransferUI.Utilities;

namespace TransferUI.ViewModel
{
    public class ListItemViewModelBase : ViewModelBase
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies on every assignment, even when the value is unchanged, so selection
                // code that re-sets a flag still refreshes bindings.
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
    }


	public class TrackViewModel : ListItemViewModelBase
	{
		/// <summary>
		/// The single entity behind all pass-through properties. It is set once in the constructor,
		/// so every edit made here lands on that object.
		/// </summary>
		private readonly TrackEntity _trackEntity;

        public TrackEntity TrackEntity
		{
			get
			{
				return _trackEntity;
			}
		}

		public int Id
		{
			get
			{
				return _trackEntity.Id;
			}
		}

        public bool IsExist
        {
            get { return _trackEntity.FileIsExist;}
            // Unlike most setters here, this one has no equality check and always notifies. It
            // also decides which tooltip SetTitleToolTips builds.
            set { 
                _trackEntity.FileIsExist = value;
                OnPropertyChanged("IsExist");
            }
        }

        public bool IsVideo
        {
            get { return _trackEntity.IsVideo; }
        }

        public bool IsShowVideoIcon
        {
            get { return _trackEntity.IsShowVideoIcon; }
        }

        //Mark 条目列表是否选中 
        private bool _isChecked;
        /// <summary>
        /// A checked mark kept only in this view model, separate from IsSelected and not stored on
        /// the entity.
        /// </summary>
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }


		public string Title
		{
			get
			{
				return _trackEntity.Title;
			}
			set
			{
				// An equal value returns early, so listeners see a change only when the title
				// really differs. The same pattern holds for every editable field below.
				if (value == _trackEntity.Title) return;
				_trackEntity.Title = value;
				OnPropertyChanged("Title");
			}
		}

        private string _titleToolTips = "";

        
        public TrackViewModel(TrackEntity trackEntity)
		{
			_trackEntity = trackEntity;
		}

		public string TitleToolTips
		{
			get
			{
				// The getter ignores _titleToolTips and rebuilds the text on each read. The
				// setter's visible effect is the notification that makes bindings read the tooltip
				// again.
				return SetTitleToolTips();
			}
			set
			{
                _titleToolTips = value;
				OnPropertyChanged("TitleToolTips"); 
			}
		}

		public string SetTitleToolTips()
		{
			if (IsExist)
			{
				// For an existing file: the title, a new line, the localized size label, then the
				// byte count formatted by GetFileSizeString with 2 as its second argument.
				string titleToolTips = Title + "\n" + LanguageResManager.GetResourceValue("Media_ToolTips_Size") + " " + CommonTool.GetFileSizeString(ByteCount, 2, true);
                // The video line is added only for a video whose path is non-empty and does not
                // end in .m4b in any letter case. For example, Book.M4B lowers to book.m4b and
                // gets no video line.
                if (IsVideo && !string.IsNullOrEmpty(FilePath) && !FilePath.ToLower().EndsWith(".m4b"))
                    titleToolTips += "\nVideo";
                return titleToolTips; 
			}
			else
			{
				// A missing file shows only the localized text for this resource key, without
				// title or size.
				return LanguageResManager.GetResourceValue("MSG_File_Exist"); 
			}
		}

		public string Artist
		{
			get
			{
				return _trackEntity.Artist;
			}
			set
			{
				if (value == _trackEntity.Artist) return;
				_trackEntity.Artist = value;
				OnPropertyChanged("Artist");
			}
		}

		public string Album
		{
			get
			{
				return _trackEntity.Album;
			}
			set
			{
				if (value == _trackEntity.Album) return;
				_trackEntity.Album = value;
				OnPropertyChanged("Album");
			}
		}

		public string Comment
		{
			get
			{
				return _trackEntity.Comment;
			}
			set
			{
				if (value == _trackEntity.Comment) return;
				_trackEntity.Comment = value;
				OnPropertyChanged("Comment");
			}
		}

		public string Composer
		{
			get
			{
				return _trackEntity.Composer;
			}
			set
			{
				if (value == _trackEntity.Composer) return;
				_trackEntity.Composer = value;
				OnPropertyChanged("Composer");
			}
		}

		public string AlbumArtist
		{
			get
			{
				return _trackEntity.AlbumArtist;
			}
			set
			{
				if (value == _trackEntity.AlbumArtist) return;
				_trackEntity.AlbumArtist = value;
				OnPropertyChanged("AlbumArtist");
			}
		}

        public string DescriptionText
        {
            get
            {
                return _trackEntity.DescriptionText;
            }
            set
            {
                if (value == _trackEntity.DescriptionText) return;
                _trackEntity.DescriptionText = value;
                OnPropertyChanged("DescriptionText");
            }
        }

		public string FilePath
		{
			get
			{
				return _trackEntity.FilePath;
			}
			set
			{
				if (value == _trackEntity.FilePath) return;
				_trackEntity.FilePath = value;
				OnPropertyChanged("FilePath");
			}
		}

		public string FileType
		{
			get
			{
				return _trackEntity.FileType;
			}
			set
			{
				if (value == _trackEntity.FileType) return;
				_trackEntity.FileType = value;
				OnPropertyChanged("FileType");
			}
		}

		public string Genre
		{
			get
			{
				return _trackEntity.Genre;
			}
			set
			{
				if (value == _trackEntity.Genre) return;
				_trackEntity.Genre = value;
				OnPropertyChanged("Genre");
			}
		}

		public bool IsCompilation
		{
			get
			{
				return _trackEntity.IsCompilation;
			}
			set
			{
				if (value == _trackEntity.IsCompilation) return;
				_trackEntity.IsCompilation = value;
				OnPropertyChanged("IsCompilation");
			}
		}

		/// <summary>
		/// Rating and the date properties compare with ==, so whether an edit counts as unchanged
		/// depends on how those types define equality.
		/// </summary>
		public IPodRating Rating
		{
			get
			{
				return _trackEntity.Rating;
			}
			set
			{
				if (value == _trackEntity.Rating) return;
				_trackEntity.Rating = value;
				OnPropertyChanged("Rating");
			}
		}

		/// <summary>
		/// Read-only pass-through; this class raises no change notification for it.
		/// </summary>
		public int RatingNumber
		{
			get
			{
				return _trackEntity.RatingNumber;
			}
		}

		public IPodDateTime DateLastModified
		{
			get
			{
				return _trackEntity.DateLastModified;
			}
			set
			{
				if (value == _trackEntity.DateLastModified) return;
				_trackEntity.DateLastModified = value;
				OnPropertyChanged("DateLastModified");
			}
		}

		public IPodTrackSize FileSize
		{
			get
			{
				return _trackEntity.FileSize;
			}
		}

		/// <summary>
		/// Reads through FileSize, so the entity's FileSize must be non-null here and for the
		/// tooltip, which uses this value.
		/// </summary>
		public uint ByteCount
		{
			get
			{
				return _trackEntity.FileSize.ByteCount;
			}
		}

		public IPodTrackLength Length
		{
			get
			{
				return _trackEntity.Length;
			}
		}

		public uint TimeSeconds
		{
			get
			{
				return _trackEntity.TimeSeconds;
			}
		}

		/// <summary>
		/// TrackNumber, AlbumTrackCount, DiscNumber and TotalDiscCount are set independently;
		/// nothing here checks that a number stays within its total.
		/// </summary>
		public uint TrackNumber
		{
			get
			{
				return _trackEntity.TrackNumber;
			}
			set
			{
				if (value == _trackEntity.TrackNumber) return;
				_trackEntity.TrackNumber = value;
				OnPropertyChanged("TrackNumber");
			}
		}

		public uint AlbumTrackCount
		{
			get
			{
				return _trackEntity.AlbumTrackCount;
			}
			set
			{
				if (value == _trackEntity.AlbumTrackCount) return;
				_trackEntity.AlbumTrackCount = value;
				OnPropertyChanged("AlbumTrackCount");
			}
		}

		public uint Year
		{
			get
			{
				return _trackEntity.Year;
			}
			set
			{
				if (value == _trackEntity.Year) return;
				_trackEntity.Year = value;
				OnPropertyChanged("Year");
			}
		}

		public uint Bitrate
		{
			get
			{
				return _trackEntity.Bitrate;
			}
			set
			{
				if (value == _trackEntity.Bitrate) return;
				_trackEntity.Bitrate = value;
				OnPropertyChanged("Bitrate");
			}
		}

		public uint SampleRate
		{
			get
			{
				return _trackEntity.SampleRate;
			}
		}

		/// <summary>
		/// Signed, unlike the unsigned counts around it, so negative adjustments pass through as
		/// they are.
		/// </summary>
		public int VolumeAdjustment
		{
			get
			{
				return _trackEntity.VolumeAdjustment;
			}
			set
			{
				if (value == _trackEntity.VolumeAdjustment) return;
				_trackEntity.VolumeAdjustment = value;
				OnPropertyChanged("VolumeAdjustment");
			}
		}

		public int PlayCount
		{
			get
			{
				return _trackEntity.PlayCount;
			}
			set
			{
				if (value == _trackEntity.PlayCount) return;
				_trackEntity.PlayCount = value;
				OnPropertyChanged("PlayCount");
			}
		}

		public IPodDateTime DateLastPlayed
		{
			get
			{
				return _trackEntity.DateLastPlayed;
			}
			set
			{
				if (value == _trackEntity.DateLastPlayed) return;
				_trackEntity.DateLastPlayed = value;
				OnPropertyChanged("DateLastPlayed");
			}
		}

		public uint DiscNumber
		{
			get
			{
				return _trackEntity.DiscNumber;
			}
			set
			{
				if (value == _trackEntity.DiscNumber) return;
				_trackEntity.DiscNumber = value;
				OnPropertyChanged("DiscNumber");
			}
		}

		public uint TotalDiscCount
		{
			get
			{
				return _trackEntity.TotalDiscCount;
			}
			set
			{
				if (value == _trackEntity.TotalDiscCount) return;
				_trackEntity.TotalDiscCount = value;
				OnPropertyChanged("TotalDiscCount");
			}
		}

		public IPodDateTime DateAdded
		{
			get
			{
				return _trackEntity.DateAdded;
			}
			set
			{
				if (value == _trackEntity.DateAdded) return;
				_trackEntity.DateAdded = value;
				OnPropertyChanged("DateAdded");
			}
		}

		public MediaType MediaType
		{
			get
			{
				return _trackEntity.MediaType;
			}
			set
			{
				if (value == _trackEntity.MediaType) return;
				_trackEntity.MediaType = value;
				OnPropertyChanged("MediaType");
			}
		}

		/// <summary>
		/// Read-only, so setting MediaType raises notification for MediaType alone.
		/// </summary>
		public string MediaTypeName
		{
			get
			{
				return _trackEntity.MediaTypeName;
			}
		}

		public bool RememberPlaybackPosition
		{
			get
			{
				return _trackEntity.RememberPlaybackPosition;
			}
			set
			{
				if (value == _trackEntity.RememberPlaybackPosition) return;
				_trackEntity.RememberPlaybackPosition = value;
				OnPropertyChanged("RememberPlaybackPosition");
			}
		}

		public bool PodcastFlag
		{
			get
			{
				return _trackEntity.PodcastFlag;
			}
			set
			{
				if (value == _trackEntity.PodcastFlag) return;
				_trackEntity.PodcastFlag = value;
				OnPropertyChanged("PodcastFlag");
			}
		}

		public uint ArtworkIdLink
		{
			get
			{
				return _trackEntity.ArtworkIdLink;
			}
			set
			{
				if (value == _trackEntity.ArtworkIdLink) return;
				_trackEntity.ArtworkIdLink = value;
				OnPropertyChanged("ArtworkIdLink");
			}
		}

		/// <summary>
		/// Returns whatever list the entity holds, with no setter and no notification from this
		/// class.
		/// </summary>
		public List<IPodImageFormat> Artwork
		{
			get
			{
				return _trackEntity.Artwork;
			}
		}

		/// <summary>
		/// Read from the entity. Setting IsExist raises notification for IsExist only, not for this
		/// property.
		/// </summary>
		public string FileIsExistImg
		{
			get
			{
                return _trackEntity.FileIsExistImg;
			}
		}
	}
}

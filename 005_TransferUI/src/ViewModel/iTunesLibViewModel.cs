/*
 * Presents the iTunes library as a left menu of category entries, a playlist pane and a track
 * list, each held in a bindable collection. CreateiTunesLibLeftMenu locates and loads the library
 * file, and LoadiTunesLibraryData builds the menu entries and playlist rows from it. Selecting a
 * menu entry or playlist runs BindingTrack, which filters Library.Tracks and refills
 * ITunesLibMediaTracks; TotalMediaInfo then writes a count, duration and size summary to the main
 * window. Library reads mostly run on background threads, while track and playlist refills are
 * marshalled through Application.Current.Dispatcher. BindingTrack records the shown playlist and
 * audiobook flag so SearchiTunesMediaContent can later filter the same view, and the refresh
 * fields remember which playlist to reselect after a reload.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Threading;
using System.IO;

using TransferUI.Model.Entity;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.View.Dialog;

using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.Util;

using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace TransferUI.ViewModel
{
	/// <summary>
	/// iTunesLibrary ViewModel
	/// </summary>
	public class iTunesLibViewModel : ViewModelBase
	{
		#region Properties
		/// <summary>
		/// WindowObject
		/// </summary>
		MainWindow _mainwindow = null;

		/// <summary>
		/// iTunesLibView
		/// </summary>
		public View.iTunesLibView iTuneslibvm = null;

		/// <summary> 
		/// 加载数据提示
		/// </summary>
		public string LoadingTips
		{
			get { return _loadingTips; }
			set
			{
				_loadingTips = value;
				OnPropertyChanged("LoadingTips");
			}
		}
		/// <summary>
		/// Starts with the localized preparing-data text from the resource table; nothing in this
		/// class changes it afterwards.
		/// </summary>
		private string _loadingTips = LanguageResManager.GetResourceValue("NoConnect_ConnTips_Preparedate");

		/// <summary>
		/// 加载数据提示可见性
		/// </summary>
		public Visibility LoadingTipsVisibility
		{
			get { return _loadingTipsVisibility; }
			set
			{
				_loadingTipsVisibility = value;
				OnPropertyChanged("LoadingTipsVisibility");
			}
		}
		/// <summary>
		/// Hidden until SelectMenuQueryTrack shows the tip; BindingTrack hides it again once a
		/// binding finishes, including when the requested playlist was not found.
		/// </summary>
		private Visibility _loadingTipsVisibility = Visibility.Hidden;

		/// <summary>
		/// PlaylistControl Widht
		/// </summary>
		public double PlaylistWidht
		{
			get { return playlistWidht; }
			set
			{
				playlistWidht = value;
				OnPropertyChanged("PlaylistWidht");
			}
		}
		/// <summary>
		/// 174 and 100 are the widths of the open playlist pane. SelectMenuQueryTrack,
		/// CreateAllLibraryMenu and OnLeftiTunesMenuClick set both widths to 0 to collapse the pane
		/// for category views, and back to these values for the Playlist node.
		/// </summary>
		private double playlistWidht = 174;

		/// <summary>
		/// PlaylistControl Min Widht
		/// </summary>
		public double PlaylistMinWidht
		{
			get { return playlistMinWidht; }
			set
			{
				playlistMinWidht = value;
				OnPropertyChanged("PlaylistMinWidht");
			}
		}
		private double playlistMinWidht = 100;

		/// <summary>
		/// iTunesLibraryLeftMenu
		/// </summary>
		public ObservableCollection<LeftMenuDetailViewModel> LeftMenuCollection
		{
			get { return _leftMenuCollection; }
			set
			{
				_leftMenuCollection = value;
				OnPropertyChanged("LeftMenuCollection");
			}
		}
		/// <summary>
		/// Rebuilt by LoadiTunesLibraryData in a fixed order: the All library node, then the
		/// Playlist node, then one entry per category list.
		/// </summary>
		private ObservableCollection<LeftMenuDetailViewModel> _leftMenuCollection;

		/// <summary>
		/// iTunesLibrary MediaCollection
		/// </summary>
		public ObservableCollection<iTunesLibTrackViewModel> ITunesLibMediaTracks
		{
			get
			{
				return _iTunesLibMediaTracks;
			}
			set
			{
				// Raises the change notice only when a different collection instance is assigned;
				// refills that Clear and Add on the same instance notify through the collection
				// itself.
				if (_iTunesLibMediaTracks != value)
				{
					_iTunesLibMediaTracks = value;
					OnPropertyChanged("ITunesLibMediaTracks");
				}
			}
		}
		private ObservableCollection<iTunesLibTrackViewModel> _iTunesLibMediaTracks;

		/// <summary>
		/// iTunesLibrary Playlist List
		/// </summary>
		public ObservableCollection<iTunesLibPlayListViewModel> ITunesLibPlaylistTracks
		{
			get
			{
				return _iTunesLibPlaylistTracks;
			}
			set
			{
				if (_iTunesLibPlaylistTracks != value)
				{
					_iTunesLibPlaylistTracks = value;
					OnPropertyChanged("ITunesLibPlaylistTracks");
				}
			}
		}
		private ObservableCollection<iTunesLibPlayListViewModel> _iTunesLibPlaylistTracks;

		#endregion

		#region Properties
		private TabHeaderViewModel _iTunesLibTabVM;
		/// <summary>
		/// Playlist persistent id and audiobook flag to reselect after a reload, where an empty id
		/// means the whole library. CreateiTunesLeftMenu resets both when that playlist is gone or
		/// empty.
		/// </summary>
		private string _refreshPlaylistPersistentId = "";
		private bool _refreshAudiobook = false;
		/// <summary>
		/// Playlist id and audiobook flag of the view last bound by BindingTrack;
		/// SearchiTunesMediaContent filters within this view.
		/// </summary>
		private string _tempPersisten = "";
		private bool _isAudiobook = false;
		/// <summary>
		/// Guard pair for SelectMenuQueryTrack: each request takes a new version number, and a
		/// worker binds only if its number is still the latest once it holds the lock. Stale clicks
		/// queued behind a running binding are therefore dropped.
		/// </summary>
		private readonly object _bindingLock = new object();
		private int _bindingVersion = 0;
		/// <summary>
		/// The total list of _iTunesMediaTracks
		/// </summary>
		public List<iTunesLibTrackViewModel> MediaTrack = new List<iTunesLibTrackViewModel>();
		#endregion

		#region Constructors
		/// <summary>
		/// Constructors
		/// </summary>
		public iTunesLibViewModel(TabHeaderViewModel iTunesLibTabVM, MainWindow mainwindow)
		{
			// Exceptions are only logged, so a failed library load still yields an object with
			// empty collections. The collections must exist before CreateiTunesLibLeftMenu runs,
			// because it clears and fills them. With the refresh fields at their defaults, the
			// whole library is bound and the All library node selected.
			try
			{
				_mainwindow = mainwindow;
				_iTunesLibTabVM = iTunesLibTabVM;
				if (this.ITunesLibMediaTracks == null)
				{
					this.ITunesLibMediaTracks = new ObservableCollection<iTunesLibTrackViewModel>();
				}
				if (this.ITunesLibPlaylistTracks == null)
				{
					this.ITunesLibPlaylistTracks = new ObservableCollection<iTunesLibPlayListViewModel>();
				}
				if (this.LeftMenuCollection == null)
				{
					this.LeftMenuCollection = new ObservableCollection<LeftMenuDetailViewModel>();
				}

				CreateiTunesLibLeftMenu(_refreshPlaylistPersistentId, _refreshAudiobook); 
			}
			catch(Exception ex)
			{
				LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
			}
		}
		#endregion

		#region Public method
		/// <summary>
		/// RefreshiTunes
		/// </summary>
		/// <param name="PlaylistPersistentId"></param>
		/// <param name="isAudiobook"></param>
		/// <param name="IsToiTunesData"></param>
		public void RefreshiTunesLibInfo(string PlaylistPersistentId, bool isAudiobook, bool IsToiTunesData)
		{
			// Stored first because both reload paths read these fields rather than the parameters.
			_refreshPlaylistPersistentId = PlaylistPersistentId;
			_refreshAudiobook = isAudiobook;
			// Without the IsToiTunesData flag a modal loading dialog is shown, and ShowDialog
			// blocks here until it closes. Its RefreshEvent starts the reload; the reload thread
			// treats the event's sender as the MessageViewModel and closes its window.
			if (!IsToiTunesData)
			{
				MessageView msgview = new MessageView(true);
				msgview.Owner = MainViewManager.getInstence().MainWindowObject;
				string titleText = LanguageResManager.GetResourceValue("MSG_Loading");
				MessageViewModel MsgVM = new MessageViewModel(titleText)
				{
					IsRefreshDate = true,					
				};
				MsgVM.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
				msgview.DataContext = MsgVM;
				msgview.Owner = MainViewManager.getInstence().MainWindowObject;
				msgview.ShowDialog();
			}
			else
			{
				// The flag is reset so the next refresh shows the dialog again; this reload passes
				// no sender, so there is no dialog to close.
				MainViewManager.getInstence().MainWindowVm.IsToiTunesData = false;
				ReLoadiTunesLib(null);
			}
		}


		void messageviewmodel_RefreshEvent(object sender)
		{
			ReLoadiTunesLib(sender);
		}


		/// <summary>
		/// ReLoad iTunesLibrary
		/// </summary>
		private void ReLoadiTunesLib(object sender)
		{
			Library lib = CommoniTunes.getInstence(true).Library;
			// A null library returns before anything is rebuilt.
			if (lib == null)
			{
				return;
			}
			else
			{
				// Runs on the calling thread before the worker starts, because it may reset
				// _refreshPlaylistPersistentId and _refreshAudiobook, which the worker then reads
				// to decide what to bind.
				CreateiTunesLeftMenu(lib);
				Thread refresh_thread = new Thread(() =>
				{
					BindingPlayList(lib);
					// With no playlist to restore, the track list is re-queried according to the
					// selected left node. The All library node binds the whole library with the
					// pane collapsed, and the Playlist node binds the whole library but keeps the
					// pane open. Any other selected node triggers no re-query here.
					if (string.IsNullOrEmpty(_refreshPlaylistPersistentId))
					{
						var alMenus = from p in LeftMenuCollection
									  where p.IsSelected == true
									  select p;
						if (alMenus != null && alMenus.Count() > 0)
						{
							LeftMenuDetailViewModel menu = alMenus.First();
							if (menu.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib)
							{
								SelectMenuQueryTrack(_refreshPlaylistPersistentId, false, false);
							}
							else if (menu.MenuResKey == LeftTreeNodesEnum.Category_iTunesLibPlayList)
							{
								SelectMenuQueryTrack(_refreshPlaylistPersistentId, true, false);
							}
						}
					}
					else
					{
						// A playlist to restore is bound directly on this worker thread, bypassing
						// the version guard.
						BindingTrack(lib, _refreshPlaylistPersistentId, _refreshAudiobook);
					}

					// The one-second pause leaves the loading dialog visible briefly; closing it
					// must happen on the UI thread that owns the window.
					if (sender != null)
					{
						Thread.Sleep(1000);
						Application.Current.Dispatcher.Invoke(new Action(() =>
						{
							MessageViewModel msgVM = sender as MessageViewModel;
							msgVM.MessageViewObject.Close();
						}), new object[] { });
					}
				});
				refresh_thread.Start();
			}
		}

		/// <summary>
		/// Rebuilds the left menu after a reload. If the playlist to restore no longer exists or
		/// has no items, the refresh target falls back to the whole library (empty id, audiobook
		/// off) before rebuilding. Nothing is rebuilt when there is no main window or its
		/// DataContext is not a MainWindowViewModel.
		/// </summary>
		private void CreateiTunesLeftMenu(Library lib)
		{
			#region 避免在删除时左菜单还保留，重新创建左菜单
			MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
			if (mainWindow != null)
			{
				MainWindowViewModel mainWindowVM = mainWindow.DataContext as MainWindowViewModel;
				if (mainWindowVM != null)
				{
					var result = from p in lib.Playlists
								 where p.Playlistpersistentid == _refreshPlaylistPersistentId
								 select p;
					if (result != null && result.Count() > 0)
					{
						Playlist refreshPlayList = result.First();
						if (refreshPlayList != null && refreshPlayList.Items.Count > 0)
						{
							CreateiTunesLibLeftMenu(_refreshPlaylistPersistentId, _refreshAudiobook);
						}
						else
						{
							_refreshPlaylistPersistentId = "";
							_refreshAudiobook = false;
							CreateiTunesLibLeftMenu(_refreshPlaylistPersistentId, _refreshAudiobook);
						}
					}
					else
					{
						_refreshPlaylistPersistentId = "";
						_refreshAudiobook = false;
						CreateiTunesLibLeftMenu(_refreshPlaylistPersistentId, _refreshAudiobook);
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// left Menu Query the song
		/// </summary>
		/// <param name="PlaylistPersistentId"></param>
		/// <param name="IsPlayList"></param>
		public void SelectMenuQueryTrack(string PlaylistPersistentId, bool IsPlayList, bool IsAudiobook)
		{
			// The loading tip and pane widths change immediately on the calling thread; the
			// binding itself runs on a new thread.
			LoadingTipsVisibility = Visibility.Visible;

			if (!IsPlayList)
			{
				PlaylistWidht = 0;
				PlaylistMinWidht = 0;
			}
			else
			{
				PlaylistWidht = 174;
				PlaylistMinWidht = 100;
			}
			// Example: three quick clicks take versions 1, 2 and 3. If thread 1 holds the lock,
			// threads 2 and 3 wait; thread 2 then sees 2 != 3 and returns, and only thread 3
			// binds. A thread already past the check still finishes its binding.
			int version = Interlocked.Increment(ref _bindingVersion);
			Thread thread = new Thread(new ThreadStart(() =>
			{
				lock (_bindingLock)
				{
					if (version != _bindingVersion)
					{
						return;
					}
					Library lib = CommoniTunes.getInstence(false).Library;
					BindingTrack(lib, PlaylistPersistentId, IsAudiobook);
				}
			}));
			thread.Start();
		}

		/// <summary>
		/// Bind the tracks of the library or of a playlist
		/// </summary>
		/// <param name="Lib">Library</param>
		/// <param name="PlaylistPersistentId">playlist id, empty for the whole library</param>
		/// <param name="IsAudiobook">IsAudiobook</param>
		private void BindingTrack(Library Lib, string PlaylistPersistentId, bool IsAudiobook)
		{
			// Recorded before filtering so a later search works within this view, even when the
			// playlist lookup below finds nothing.
			_tempPersisten = PlaylistPersistentId;
			_isAudiobook = IsAudiobook;
			List<Track> TrackList = Lib.Tracks;

			// A null or empty id means the whole library. Otherwise the first playlist with a
			// matching persistent id is filtered, and an unknown id leaves the track list
			// unchanged.
			if (string.IsNullOrEmpty(PlaylistPersistentId))
			{
				iTunesLibMediaTrackList(TrackList);
			}
			else
			{
				var playlists = from p in Lib.Playlists
								where p.Playlistpersistentid == PlaylistPersistentId
								select p;
				if (playlists != null && playlists.Count() > 0)
				{
					Playlist playlist = playlists.First();
					FilteriTunesLib(playlist, TrackList, IsAudiobook);
				}
			}
			// Hidden on every path, including the unknown-id one.
			LoadingTipsVisibility = Visibility.Hidden;
		}

		/// <summary>
		/// iTunesLibrary Query Content
		/// </summary>
		/// <param name="searchText"></param>
		public void SearchiTunesMediaContent(string searchText)
		{
			// Reads the Library again on each call and filters within the view recorded by the
			// last BindingTrack.
			Library lib = CommoniTunes.getInstence(false).Library;
			if (lib == null)
			{
				return;
			}

			List<Track> TrackList = lib.Tracks;

			// An empty search restores the current view: either the whole library's media files,
			// or the recorded playlist through SearchPlayList, where an empty search text matches
			// every name.
			if (string.IsNullOrEmpty(searchText))
			{
				if (string.IsNullOrEmpty(_tempPersisten))
				{
					iTunesLibMediaTrackList(TrackList);
				}
				else
				{
					var playlists = from p in lib.Playlists
									where p.Playlistpersistentid == _tempPersisten
									select p;
					if (playlists != null && playlists.Count() > 0)
					{
						Playlist playlist = playlists.First();

						if (playlists == null)
						{
							List<Track> MediaTrackList = TrackList.FindAll(t => t.IsMediaFile);
							GetMediaList(MediaTrackList);
						}
						else
						{
							SearchPlayList(TrackList, playlist, _isAudiobook, searchText);
						}
					}
				}
			}
			else
			{
				// Lowercased once here while the filters lowercase each track name, so matching
				// ignores case. Example: "LOVE" becomes "love" and matches a track named
				// "Lovesong".
				searchText = searchText.ToLower();
				if (string.IsNullOrEmpty(_tempPersisten))
				{
					SearchAllMediaList(searchText, TrackList);
				}
				else
				{
					var playlists = from p in lib.Playlists
									where p.Playlistpersistentid == _tempPersisten
									select p;
					// If the recorded playlist is no longer in the library, the list is left as it
					// was.
					if (playlists != null && playlists.Count() > 0)
					{
						Playlist playlist = playlists.First();

						if (playlists == null)
						{
							SearchAllMediaList(searchText, TrackList);
						}
						else
						{
							SearchPlayList(TrackList, playlist, _isAudiobook, searchText);
						}
					}
				}
			}
		}

		/// <summary>
		/// Create right content
		/// </summary>
		/// <param name="TrackList"></param>
		private void iTunesLibMediaTrackList(List<Track> TrackList)
		{
			// Keeps only tracks flagged IsMediaFile and rebuilds the bound collection
			// synchronously on the UI thread, so callers see the new count on return. With a null
			// or empty track list only the summary text is cleared and the collection is not
			// touched.
			if (TrackList != null && TrackList.Count > 0)
			{
				List<Track> iTunesLibList = TrackList.FindAll(t => t.IsMediaFile);
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					ITunesLibMediaTracks.Clear();
					foreach (Track it in iTunesLibList)
					{
						iTunesLibTrackViewModel itmodel = new iTunesLibTrackViewModel(it);
						ITunesLibMediaTracks.Add(itmodel);
					}
					TotalMediaInfo(ITunesLibMediaTracks);
				}), new object[] { });
			}
			else
			{
				TotalMediaInfo(null);
			}
		}

		/// <summary>
		/// Total MediaTrack Info
		/// </summary>
		/// <param name="MediaList"></param>
		public void TotalMediaInfo(ObservableCollection<iTunesLibTrackViewModel> MediaList)
		{
			// The summary is written only while the selected tab is the iTunes library tab. On any
			// other tab the method calls itself with null, which clears the text.
			MainWindowViewModel mainwindowVM = MainViewManager.getInstence().MainWindowVm;
			if (MediaList != null && MediaList.Count > 0)
			{
				if (mainwindowVM != null)
				{
					var tabheaders = from t in mainwindowVM.TabButtonControlList where t.IsSelectTab == true select t;
					if (tabheaders != null && tabheaders.Count() > 0 && tabheaders.First() != null)
					{
						TabHeaderViewModel selectHeadersVM = tabheaders.First();
						if (!selectHeadersVM.IsiTunesLib)
						{
							TotalMediaInfo(null);
						}
						else
						{
							int count = MediaList.Count;
							// Each duration is divided by 1000 before summing, so sub-second parts
							// are dropped per track: tracks of 1500 and 2500 give 1 + 2 = 3 rather
							// than 4.
							long totaltime = MediaList.Sum(m => m.Totaltime / 1000);
							long totalsize = MediaList.Sum(m => m.Size);
							StringBuilder sbText = new StringBuilder();
							// A single item takes the singular resource word and several take the
							// plural; either way the text starts with the count, a space, the word
							// and a comma, followed by the time and size strings.
							if (count > 1)
							{
								string items = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Items");
								sbText.Append(count + " " + items + ", ");
							}
							else if(count == 1)
							{
								string item = LanguageResManager.GetResourceValue("iTunesLibrary_MSG_Item");
								sbText.Append(count + " " + item + ", ");
							}
							sbText.Append(GarviVo.Parsers.Helpers.GetTimeString(totaltime, false)
								+ " " + CommonTool.GetFileSizeString(totalsize, 1, true));

							string returnString = sbText.ToString();
							// Any English unit words seconds, minutes and hours in the assembled
							// text are replaced by their localized resources.
							returnString = returnString.Replace("seconds", LanguageResManager.GetResourceValue("Message_MainWindowCount_Seconds"));
							returnString = returnString.Replace("minutes", LanguageResManager.GetResourceValue("Message_MainWindowCount_Minutes"));
							returnString = returnString.Replace("hours", LanguageResManager.GetResourceValue("Message_MainWindowCount_Hours"));
							mainwindowVM.TotalTextInfo = returnString;
						}
					}
				}
			}
			else
			{
				// Clearing is marshalled to the UI thread, so this branch can be reached from
				// worker threads.
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					if (mainwindowVM != null)
					{
						mainwindowVM.TotalTextInfo = "";
					}
				}), new object[] { });
			}
		}

		/// <summary>
		/// FilteriTunesLib PlayList
		/// </summary>
		/// <param name="playlist">playlist item</param>
		/// <param name="TrackList">Track List</param>
		/// <param name="IsAudiobook">IsAudiobook</param>
		private void FilteriTunesLib(Playlist playlist, List<Track> TrackList, bool IsAudiobook)
		{
			// A null or empty track list returns without touching the collection or the summary.
			if (TrackList != null && TrackList.Count > 0)
			{
				List<int> Items = playlist.Items; //取出播放列表id
				List<Track> PlayListTrack = null;

				// Each query pairs every track with every playlist item and keeps tracks whose
				// Trackid appears in Items and whose Kind is set. Distinct removes repeats, and
				// the result follows library order, not playlist order. Example: Items [7, 3, 7]
				// over tracks with ids 3, 5 and 7 yields tracks 3 and 7. The audiobook flag keeps
				// only Audiobook media, and a Books list without the flag excludes it.
				if (IsAudiobook)
				{
					PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType == ItlMediaType.Audiobook).Select(a => a.t).Distinct().ToList();
				}
				else if (playlist.Distinguishedkind == (int)iTunesType.Books)//Ibooks
				{
					PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType != ItlMediaType.Audiobook).Select(a => a.t).Distinct().ToList();
				}
				else
				{
					PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind)).Select(a => a.t).Distinct().ToList();
				}

				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					ITunesLibMediaTracks.Clear();
					if (PlayListTrack != null && PlayListTrack.Count > 0)
					{
						foreach (Track it in PlayListTrack)
						{
							iTunesLibTrackViewModel itmodel = new iTunesLibTrackViewModel(it);
							ITunesLibMediaTracks.Add(itmodel);
						}
						TotalMediaInfo(ITunesLibMediaTracks);
					}
					else
					{
						TotalMediaInfo(null);
					}
				}), new object[] { });
			}
		}

		/// <summary>
		/// The playlists of the left menu's playlist node: none of the built-in category lists.
		/// </summary>
		private static bool IsUserPlaylist(Playlist p)
		{
			// VoiceMemos is excluded here but is also missing from the category kinds
			// LoadiTunesLibraryData shows, so such lists appear in neither the playlist pane nor
			// the category menu.
			return p.Distinguishedkind != (int)iTunesType.Music
				&& p.Distinguishedkind != (int)iTunesType.Movie
				&& p.Distinguishedkind != (int)iTunesType.TVShow
				&& p.Distinguishedkind != (int)iTunesType.Books
				&& p.Distinguishedkind != (int)iTunesType.Ring
				&& p.Distinguishedkind != (int)iTunesType.Podcast
				&& p.Distinguishedkind != (int)iTunesType.iTunesU
				&& p.Distinguishedkind != (int)iTunesType.Apps
				&& p.Distinguishedkind != (int)iTunesType.VoiceMemos;
		}

		/// <summary>
		/// Create iTunesLibPlayList binding
		/// </summary>
		/// <param name="Lib">Library</param>
		private void BindingPlayList(Library Lib)
		{
			// When no user playlist exists the existing rows are kept, since the collection is
			// only cleared inside the non-empty branch.
			List<Playlist> PlayInfoList = Lib.Playlists.FindAll(IsUserPlaylist);
			if (PlayInfoList != null && PlayInfoList.Count > 0)
			{
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					ITunesLibPlaylistTracks.Clear();
					foreach (Playlist playlist in PlayInfoList)
					{
						#region Playlist Receive
						iTunesLibPlayListViewModel PlayListVM = new iTunesLibPlayListViewModel(playlist);
						if (playlist.Distinguishedkind == 0 && (playlist.Smartinfo == null))
						{
							PlayListVM.PlaylistIcon = ImageManage.getInstence().SmartplaylistIcon;
							PlayListVM.PlaylistHoverIcon = ImageManage.getInstence().SmartplaylistIcon2;
						}
						else
						{
							PlayListVM.PlaylistIcon = ImageManage.getInstence().SystemplaylistIcon;
							PlayListVM.PlaylistHoverIcon = ImageManage.getInstence().SystemplaylistIcon2;
						}

						// Each new row is subscribed so that selecting it binds that playlist's
						// tracks through ituneslibplaylist_PropertyChanged.
						PlayListVM.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(ituneslibplaylist_PropertyChanged);
						ITunesLibPlaylistTracks.Add(PlayListVM);
						#endregion
					}
				}), new object[] { });
			}
		}

		/// <summary>
		/// iTunesLibPlayList PropertyChanged
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void ituneslibplaylist_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			iTunesLibPlayListViewModel PlayListVM = sender as iTunesLibPlayListViewModel;
			// Reacts only when a row becomes selected; deselection does nothing. BindingTrack runs
			// on whichever thread raised the change, with the audiobook flag off, and records this
			// playlist for later searches.
			if (e.PropertyName == "IsSelected")
			{
				if (PlayListVM.IsSelected)
				{
					Library lib = CommoniTunes.getInstence(false).Library;
					BindingTrack(lib, PlayListVM.Playlistpersistentid, false);
				}
			}
		}
		#endregion

		#region Private method
		/// <summary>
		/// 创建iTunesLibrary左菜单
		/// </summary>
		public void CreateiTunesLibLeftMenu(string PlaylistPersistentId, bool IsAudiobook)
		{
			Library lib = null;
			MainViewManager mainViewManager = MainViewManager.getInstence();
			// When the library file is missing, the repair prompt is offered only if the main
			// window has loaded, which is checked on the UI thread. IsItlDamage records whether a
			// library was loaded. With no prompt, or a false result from it, lib stays null and
			// LoadiTunesLibraryData does nothing.
			string ItunesItlPath = UtilTool.GetiTunesLibraryItlFilePath();
            LogMessager.WriteDebug(string.Format("itl file path is {0}.", ItunesItlPath));
			if (!File.Exists(ItunesItlPath))
			{
                LogMessager.WriteInfo("iTunes Library.itl file Path is not exist!");

				bool isLoaded = false;
				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					if (_mainwindow != null && _mainwindow.IsLoaded)
					{
						isLoaded = true;
					}
					else
					{
						isLoaded = false;
					}
				}), new object[] { });

				if (isLoaded)
				{
					if (RepairiTunesLibrary.OpeniTunesLibraryTipsWindow())
					{
						lib = CommoniTunes.getInstence(true).Library;
						mainViewManager.IsItlDamage = false;
					}
					else
					{
						mainViewManager.IsItlDamage = true;
					}
				}
				else
				{
					mainViewManager.IsItlDamage = true;
				}
			}
			else
			{
				LogMessager.WriteInfo("Load itl File!");
				lib = CommoniTunes.getInstence(true).Library;
				mainViewManager.IsItlDamage = false;
			}

			LoadiTunesLibraryData(lib, PlaylistPersistentId, IsAudiobook);
		}

		/// <summary>
		/// Load iTunesLibrary
		/// </summary>
		/// <param name="lib">lib</param>
		public void LoadiTunesLibraryData(Library lib, string PlaylistPersistentId, bool IsAudiobook)
		{
			// A null library leaves the menu and the playlist rows unchanged.
			if (lib != null)
			{
				#region MenuItem Receive
				List<Playlist> PlayInfoList = lib.Playlists;
				// Category lists are the eight built-in kinds listed here; VoiceMemos is not among
				// them.
				List<Playlist> libraryPlaylist = PlayInfoList.FindAll(p => p.Distinguishedkind == (int)iTunesType.Music
													   || p.Distinguishedkind == (int)iTunesType.Movie
													   || p.Distinguishedkind == (int)iTunesType.TVShow
													   || p.Distinguishedkind == (int)iTunesType.Books
													   || p.Distinguishedkind == (int)iTunesType.Ring
													   || p.Distinguishedkind == (int)iTunesType.Podcast
													   || p.Distinguishedkind == (int)iTunesType.iTunesU
													   || p.Distinguishedkind == (int)iTunesType.Apps);

				// Category kinds below 5 keep their library order at the head of the menu. The
				// rest are appended below in the fixed OrdersKey order, and each only if its list
				// has items.
				List<Playlist> PlayOtherInfoList = libraryPlaylist.FindAll(p => p.Distinguishedkind < 5);
				Playlist temp_iterm = null;

				List<Playlist> csameList = libraryPlaylist.Except(PlayOtherInfoList).OrderBy(p => p.Distinguishedkind).ToList();
				
				iTunesType[] OrdersKey = new iTunesType[] { iTunesType.Podcast, iTunesType.iTunesU, iTunesType.Books, iTunesType.Ring, iTunesType.Apps };
				SoftwareInfo.getInstence();
				// istrue stays false in this method, so the Apps test passes whenever that list
				// has items.
				bool istrue = false;

				if (csameList != null && csameList.Count() > 0)
				{
					for (int i = 0; i < OrdersKey.Length; i++)
					{
						temp_iterm = csameList.Find(p => p.Distinguishedkind == (int)OrdersKey[i]);

						if (temp_iterm != null && temp_iterm.Items.Count > 0)
						{
							if (OrdersKey[i] == iTunesType.Apps && (!istrue))
							{
								PlayOtherInfoList.Add(temp_iterm);
							}
							else if (OrdersKey[i] != iTunesType.Apps)
							{
								PlayOtherInfoList.Add(temp_iterm);

								// A Books list is followed by a synthetic entry of kind 8, named
								// by the audiobook resource, that shares the Books list's
								// persistent id and items. The two are told apart by kind when
								// menus are built and counted, and by the audiobook flag when
								// tracks are bound.
								if (OrdersKey[i] == iTunesType.Books && temp_iterm != null)
								{
									Playlist itermAddAudiobook = new Playlist();
									itermAddAudiobook.Name = LanguageResManager.GetResourceValue("iTunesLibrary_Menu_Audiobook");
									itermAddAudiobook.Distinguishedkind = 8;
									itermAddAudiobook.Hohmpodcast = temp_iterm.Hohmpodcast;
									itermAddAudiobook.Items = temp_iterm.Items;
									itermAddAudiobook.Master = temp_iterm.Master;
									itermAddAudiobook.Music = temp_iterm.Music;
									itermAddAudiobook.Playlistid = temp_iterm.Playlistid;
									itermAddAudiobook.Playlistpersistentid = temp_iterm.Playlistpersistentid;
									PlayOtherInfoList.Add(itermAddAudiobook);
								}
							}
						}
					}
				}
				#endregion

				#region Playlist Left Menu
				// The menu is rebuilt only when at least one category entry exists; otherwise the
				// previous menu stays.
				if (PlayOtherInfoList != null && PlayOtherInfoList.Count > 0)
				{
					LeftMenuCollection.Clear();

					// When no playlist id is given, CreateAllLibraryMenu binds the whole library
					// synchronously before the category entries are added.
					CreateAllLibraryMenu(PlaylistPersistentId, lib);
					CreatePlayListMenu(PlaylistPersistentId, lib);

					foreach (var playlist in PlayOtherInfoList)
					{
						MainMenuEntity menuItem = new MainMenuEntity();
						menuItem.IdentifyKey = playlist.Playlistpersistentid;
						menuItem.TitleName = playlist.Name;
						menuItem.Distinguishedkind = playlist.Distinguishedkind;
						string iconPath = "";
						string iconhoverPath = "";
						CreateMenuIcon(playlist.Distinguishedkind, playlist.Name, ref iconPath, ref iconhoverPath);
						menuItem.MenuIcon = iconPath;
						menuItem.MenuHoveIcon = iconhoverPath;
						menuItem.ResKeyName = LeftTreeNodesEnum.Category_iTunesLib;
						// Counts with the same filter that binding the entry will use, so the
						// badge matches the list shown on selection.
						iTunesMenuFileCount(lib, playlist, menuItem);

						LeftMenuDetailViewModel menu = new LeftMenuDetailViewModel(menuItem);
						menu.MenuDisplayTitle = menuItem.TitleName;

						// Books and its audiobook twin share an id, so IsAudiobook decides which
						// one is selected. Example: with the Books id and IsAudiobook true, the
						// Books entry fails its test and the kind-8 entry is selected. Commands
						// are set for both matches, so the later audiobook entry's commands
						// remain.
						if (PlaylistPersistentId == playlist.Playlistpersistentid)
						{
							if (playlist.Distinguishedkind == (int)iTunesType.Books && !IsAudiobook)
							{
								menu.IsSelected = true;
							}
							else if (playlist.Distinguishedkind == 8 && IsAudiobook != false)
							{
								menu.IsSelected = true;
							}
							else if (playlist.Distinguishedkind != 8 && playlist.Distinguishedkind != (int)iTunesType.Books)
							{
								menu.IsSelected = true;
							}

							Application.Current.Dispatcher.Invoke(new Action(() =>
							{
								MainWindowViewModel mainWindowVM = MainViewManager.getInstence().MainWindowVm;
								if (mainWindowVM != null)
								{
									mainWindowVM.Commands = menu.Commands;
								}
							}), new object[] { });
						}

						LeftMenuCollection.Add(menu);					
					}
					PlayOtherInfoList.Clear();
				}
				#endregion

				//Create Playlist
				BindingPlayList(lib);
			}
		}

		private void CreateAllLibraryMenu(string PlaylistPersistentId, Library lib)
		{
			MainMenuEntity menuItem = new MainMenuEntity();
			menuItem.IdentifyKey = "";
			menuItem.TitleName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_iTunesAllLib.ToString());
			menuItem.MenuIcon = LanguageResManager.GetResourceValue("Image_iTunesAllLib");
			menuItem.MenuHoveIcon = LanguageResManager.GetResourceValue("Image_iTunesAllLib2");
			menuItem.ResKeyName = LeftTreeNodesEnum.Category_iTunesAllLib;
			// The whole library is bound first only when no playlist is to be restored, so the
			// badge reflects it; otherwise the badge shows whatever the track list already holds.
			if (string.IsNullOrEmpty(PlaylistPersistentId))
			{
				BindingTrack(lib, "", false);
			}

			if (ITunesLibMediaTracks != null && ITunesLibMediaTracks.Count > 0)
			{
				menuItem.FilesCount = ITunesLibMediaTracks.Count.ToString();
				menuItem.VisibilityFileCount = Visibility.Visible;
			}
			else
			{
				menuItem.VisibilityFileCount = Visibility.Hidden;
			}
			// Collapses the playlist pane on every rebuild, whichever entry ends up selected.
			PlaylistWidht = 0;
			PlaylistMinWidht = 0;

			LeftMenuDetailViewModel menu = new LeftMenuDetailViewModel(menuItem);
			menu.MenuDisplayTitle = menuItem.TitleName;
			// A null id binds the whole library above but does not select this node, since only
			// the empty string matches here.
			if (PlaylistPersistentId == "")
			{
				menu.IsSelected = true;
			}
			LeftMenuCollection.Add(menu);
		}

		private void CreatePlayListMenu(string PlaylistPersistentId, Library lib)
		{
			MainMenuEntity menuItem = new MainMenuEntity();
			// IdentifyKey is empty, as for the All library node; OnLeftiTunesMenuClick tells the
			// two apart by MenuResKey. The badge counts user playlists, not tracks.
			menuItem.IdentifyKey = "";
			menuItem.TitleName = LanguageResManager.GetResourceValue(LeftTreeNodesEnum.Category_Playlist.ToString());
			menuItem.MenuIcon = LanguageResManager.GetResourceValue("Image_Playlist");
			menuItem.MenuHoveIcon = LanguageResManager.GetResourceValue("Image_Playlist2");
			menuItem.ResKeyName = LeftTreeNodesEnum.Category_iTunesLibPlayList;

			iTunesMenuPlayListCount(lib, menuItem);

			LeftMenuDetailViewModel menu = new LeftMenuDetailViewModel(menuItem);
			menu.MenuDisplayTitle = menuItem.TitleName;
			LeftMenuCollection.Add(menu);
		}

		/// <summary>
		/// Create iTunes library left area Icon
		/// </summary>
		/// <param name="Distinguishedkind"></param>
		/// <returns></returns>
		private void CreateMenuIcon(int Distinguishedkind, string menuname, ref string iconPath, ref string iconhoverPath)
		{
			// Kinds with no branch leave both paths as the caller passed them, which are empty
			// strings in LoadiTunesLibraryData.
			if (Distinguishedkind == (int)iTunesType.Music)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_Music");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_Music2");
			}
			else if (Distinguishedkind == (int)iTunesType.Movie)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_Movies");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_Movies2");
			}
			else if (Distinguishedkind == (int)iTunesType.TVShow)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_TVShow");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_TVShow2");
			}
			else if (Distinguishedkind == (int)iTunesType.Books)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_iBooks");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_iBooks2");
			}
			else if (Distinguishedkind == 8)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_Audiobook");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_Audiobook2");
			}
			else if (Distinguishedkind == (int)iTunesType.Podcast)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_PodCasts");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_PodCasts2");
			}
			else if (Distinguishedkind == (int)iTunesType.iTunesU)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_iTunesU");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_iTunesU2");
			}
			else if (Distinguishedkind == (int)iTunesType.Ring)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_Ringtone");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_Ringtone2");
			}
			else if (Distinguishedkind == (int)iTunesType.Apps)
			{
				iconPath = LanguageResManager.GetResourceValue("Image_Applications");
				iconhoverPath = LanguageResManager.GetResourceValue("Image_Applications2");
			}
		}

		private void iTunesMenuFileCount(Library lib, Playlist playlist, MainMenuEntity menuItem)
		{
			List<Track> TrackList = lib.Tracks;
			List<int> Items = playlist.Items; //取出id
			List<Track> PlayListTrack = null;
			// Uses FilteriTunesLib's pairing filter but picks the audiobook branch by the
			// synthetic kind 8 instead of a flag. A count of zero hides the badge.
			if (8 == playlist.Distinguishedkind)
			{
				PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType == ItlMediaType.Audiobook).Select(a => a.t).Distinct().ToList();
			}
			else if ((int)iTunesType.Books == playlist.Distinguishedkind)//Ibooks
			{
				PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType != ItlMediaType.Audiobook).Select(a => a.t).Distinct().ToList();
			}
			else
			{
				PlayListTrack = TrackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind)).Select(a => a.t).Distinct().ToList();
			}

			if (PlayListTrack != null && PlayListTrack.Count > 0)
			{
				menuItem.FilesCount = PlayListTrack.Count.ToString();
				menuItem.VisibilityFileCount = Visibility.Visible;
			}
			else
			{
				menuItem.VisibilityFileCount = Visibility.Hidden;
			}
		}

		private void iTunesMenuPlayListCount(Library lib, MainMenuEntity PlayListMenuItem)
		{
			// Counts the same lists that BindingPlayList shows in the playlist pane.
			List<Playlist> libraryPlaylist = lib.Playlists.FindAll(IsUserPlaylist);

			if (libraryPlaylist != null && libraryPlaylist.Count > 0)
			{
				PlayListMenuItem.VisibilityFileCount = Visibility.Visible;
				PlayListMenuItem.FilesCount = libraryPlaylist.Count.ToString();
			}
			else
			{
				PlayListMenuItem.VisibilityFileCount = Visibility.Hidden;
			}
		}

		public void OnLeftiTunesMenuClick(LeftMenuDetailViewModel leftMenuDetailViewModel)
		{
			MainWindowViewModel mainWindowVM = MainViewManager.getInstence().MainWindowVm;
			// Category entries bind by their persistent id. The audiobook entry shares the Books
			// id, so it is recognised by its localized title and binds with the audiobook flag
			// set.
			if (leftMenuDetailViewModel.MenuResKey != LeftTreeNodesEnum.Category_iTunesLibPlayList
				&& leftMenuDetailViewModel.MenuResKey != LeftTreeNodesEnum.Category_iTunesAllLib)
			{
				string audiobook = LanguageResManager.GetResourceValue("iTunesLibrary_Menu_Audiobook");
				if (leftMenuDetailViewModel.MenuDisplayTitle == audiobook)
				{
					SelectMenuQueryTrack(leftMenuDetailViewModel.IdentifyKey, false, true);
				}
				else
				{
					SelectMenuQueryTrack(leftMenuDetailViewModel.IdentifyKey, false, false);
				}
			}
			else if (leftMenuDetailViewModel.MenuResKey == LeftTreeNodesEnum.Category_iTunesAllLib)
			{
				// The All library node's IdentifyKey is empty, which binds the whole library.
				SelectMenuQueryTrack(leftMenuDetailViewModel.IdentifyKey, false, false);
			}
			else if (ITunesLibPlaylistTracks != null && ITunesLibPlaylistTracks.Count() > 0 && mainWindowVM != null)
			{
				// For the Playlist node nothing is bound directly: the pane is opened and the
				// first row of the playlist list view is selected. Nothing changes when that view
				// has no rows.
				var ListViewDatas = mainWindowVM.iTuneslibViewControl.playListViewData;
				if (ListViewDatas != null && ListViewDatas.Items != null && ListViewDatas.Items.Count > 0)
				{
					PlaylistWidht = 174;
					PlaylistMinWidht = 100;
					ListViewDatas.SelectedIndex = 0;
				}
			}

			// Commands follow the clicked node on every path.
			if (mainWindowVM != null)
			{
				mainWindowVM.Commands = leftMenuDetailViewModel.Commands;
			}
		}

		private void SearchAllMediaList(string searchText, List<Track> TrackList)
		{
			// The name match ignores case only because the caller has already lowercased
			// searchText.
			List<Track> iTunesMediaList = TrackList.FindAll(t => t.Name.ToLower().Contains(searchText) && t.IsMediaFile);
			GetMediaList(iTunesMediaList);
		}

		private void GetMediaList(List<Track> MediaTrackList)
		{
			// Changes the bound collection on the calling thread without the dispatcher, so it has
			// to run on the UI thread. An empty result clears both the list and the summary.
			if (MediaTrackList != null && MediaTrackList.Count > 0)
			{
				ITunesLibMediaTracks.Clear();
				foreach (Track track in MediaTrackList)
				{
					iTunesLibTrackViewModel itmodel = new iTunesLibTrackViewModel(track);
					ITunesLibMediaTracks.Add(itmodel);
				}
				TotalMediaInfo(ITunesLibMediaTracks);
			}
			else
			{
				ITunesLibMediaTracks.Clear();
				TotalMediaInfo(null);
			}
		}

		private void SearchPlayList(List<Track> trackList, Playlist playlist, bool IsAudiobook, string searchText)
		{
			// Applies the same pairing filter as FilteriTunesLib plus a lowercase name match. An
			// empty searchText keeps every track, which is how an empty search restores the
			// playlist view. A null or empty track list leaves the view unchanged.
			if (trackList != null && trackList.Count > 0)
			{
				List<int> Items = playlist.Items; //取出id
				List<Track> PlayListTrack = null;
				if (IsAudiobook)
				{
					PlayListTrack = trackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType == ItlMediaType.Audiobook && a.t.Name.ToLower().Contains(searchText)).Select(a => a.t).Distinct().ToList();
				}
				else if ((int)iTunesType.Books == playlist.Distinguishedkind)//Ibooks
				{
					PlayListTrack = trackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.MediaType != ItlMediaType.Audiobook && a.t.Name.ToLower().Contains(searchText)).Select(a => a.t).Distinct().ToList();
				}
				else
				{
					PlayListTrack = trackList.SelectMany(t => Items, (t, p) => new { t, p }).Where(a => a.t.Trackid == a.p && !string.IsNullOrEmpty(a.t.Kind) && a.t.Name.ToLower().Contains(searchText)).Select(a => a.t).Distinct().ToList();
				}

				Application.Current.Dispatcher.Invoke(new Action(() =>
				{
					ITunesLibMediaTracks.Clear();
					if (PlayListTrack != null && PlayListTrack.Count > 0)
					{
						foreach (Track it in PlayListTrack)
						{
							iTunesLibTrackViewModel itmodel = new iTunesLibTrackViewModel(it);
							ITunesLibMediaTracks.Add(itmodel);
						}
						TotalMediaInfo(ITunesLibMediaTracks);
					}
					else
					{
						TotalMediaInfo(null);
					}
				}), new object[] { });
			}
		}
		#endregion
	}
}

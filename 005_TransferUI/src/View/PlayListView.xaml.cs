/*
 * Handles the view side of a playlist panel: a header check box that selects or clears every track
 * of the bound PlayListViewModel, size handlers that stretch the grids to the control, forwarding
 * of the chosen playlist to the view model, and a header click that cycles the playlist list's
 * sort order. The check box field is set on the first click and later read by the track list's
 * selection handler. Playlist selections are ignored until Loaded has run.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using TransferUI.ViewModel;
using TransferUI.Utilities;

namespace TransferUI.View
{
  public partial class PlayListView : UserControl
  {

      public PlayListView()
      {
          InitializeComponent();
      }

      /// <summary>
      /// Remembered from the last click so listDateView_SelectionChanged can reset it; it stays
      /// null until the box has been clicked once, so selection changes before that leave it alone.
      /// </summary>
      CheckBox checkbox;
      private void CheckBox_Click(object sender, RoutedEventArgs e)
      {
          checkbox = sender as CheckBox;
          if (checkbox != null)
          {
              var model = this.DataContext as PlayListViewModel;
              // Checked means select all, so every track's IsSelected is set and the tooltip
              // switches to the un-check-all text; unchecking clears every track the same way.
              if (checkbox.IsChecked == true)
              {
                  checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                  foreach (var item in model.PlaylistMediaTracks)
                  {
                      item.IsSelected = true;
                  }
                  checkbox.IsChecked = true;
              }
              else {
                  checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                  foreach (var item in model.PlaylistMediaTracks)
                  {
                      item.IsSelected = false;
                  }
                  checkbox.IsChecked = false;
              }
              
          }
      }

      private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
      {
          PlayListGrid.Width = e.NewSize.Width;
          PlayListGrid.Height = e.NewSize.Height;
          // The list fills what is left under the header, clamped at zero; for example a 300-high
          // control with a 28-high header gives 272, while a 20-high control gives 0 rather than a
          // negative height.
          playListViewData.Height = Math.Max(0, e.NewSize.Height - HeadBorder.ActualHeight);
          // Both background layers use a fixed 28 offset instead of the measured header height.
          listbg.Height = Math.Max(0, e.NewSize.Height - 28);
          listbg1.Height = Math.Max(0, e.NewSize.Height - 28);
      }

      private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
          // Once a selection change leaves any track unselected, the header box no longer means
          // select-all, so it is unchecked and its tooltip restored.
          if (checkbox!=null && PlayListDateView.SelectedItems.Count != PlayListDateView.Items.Count) {
              checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
              checkbox.IsChecked = false;
          }

      }

        private void playListViewData_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the single name column 5 short of the list's width.
            nameColumn.Width = (playListViewData.ActualWidth - 5);
        }

        private void playListViewData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selections raised before Loaded are ignored; only a selected item that is a
            // PlayListDetailViewModel is passed to OnSelectionChangedPlaylist.
            if (isLoaded)
            {
                ListView listview = sender as ListView;
                PlayListViewModel model = this.DataContext as PlayListViewModel;
                if (model != null)
                {
                    var temp = listview.SelectedItem;
                    PlayListDetailViewModel viewModel = temp as PlayListDetailViewModel;
                    if (viewModel != null)
                    {
                        model.OnSelectionChangedPlaylist(viewModel);
                    }

                }
            }
        }

        /// <summary>
        /// Set once by UserControl_Loaded and not cleared anywhere in this class.
        /// </summary>
        bool isLoaded = false;
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            isLoaded = true;
            PlayListViewModel playListModel = this.DataContext as PlayListViewModel;
            if (playListModel != null)
            {
                // its context menu gets the "add to playlist" items
                playListModel.mediaListview = PlayListDateView;
            }
            MainViewManager normalView = MainViewManager.getInstence();
            // Adding and deleting playlists are both disabled when the main view manager reports
            // IsCDBDamage.
            addBtn.IsEnabled = delBtn.IsEnabled = normalView.IsCDBDamage ? false : true;
        }

        /// <summary>
        /// Starts at the enum default, Ascending, so the first header click sorts descending.
        /// </summary>
        private ListSortDirection _listSortDirection;
        /// <summary>
        /// Counts clicks in the current cycle: values 1 and 2 apply a sort, and 3 resets.
        /// </summary>
        private int mousedowncount = 1;
        private void HeadBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if(playListViewData.Items !=null && playListViewData.Items.Count>0)
            {
                if(playListViewData.Items.SortDescriptions != null)
                {
                    // Cleared first so each click leaves at most one Name sort, and none on the
                    // reset click.
                    playListViewData.Items.SortDescriptions.Clear();
                }

                // Trace from the start: click one sees count 1 and Ascending, sorts by Name
                // descending and makes count 2; click two flips to ascending and makes count 3;
                // click three takes the else branch, resets count to 1 and refreshes with no sort
                // description, restoring the source order. The direction is then Ascending again,
                // so the next click repeats the cycle.
                if(mousedowncount == 2 || mousedowncount == 1)
                {
                    if (_listSortDirection == ListSortDirection.Ascending)
                    {
                        mousedowncount++;
                        _listSortDirection = ListSortDirection.Descending;
                        playListViewData.Items.SortDescriptions.Add(new SortDescription("Name", _listSortDirection));
                    }
                    else if (_listSortDirection == ListSortDirection.Descending)
                    {
                        mousedowncount++;
                        _listSortDirection = ListSortDirection.Ascending;
                        playListViewData.Items.SortDescriptions.Add(new SortDescription("Name", _listSortDirection));
                    }
                }
                else
                {
                    mousedowncount = 1;
                    playListViewData.Items.Refresh();
                }
            }
        }
  }
}

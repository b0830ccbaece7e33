/*
 * Code-behind for a view that shows a track list with a filter area of genre, artist and album
 * lists. Size-change handlers keep the filter grid, splitter, background and column widths in step
 * with the track list. They also hold the filter row between one third and two thirds of the
 * control's height. A select-all check box marks every track in the view model's AllSelectTracks
 * as selected or unselected. A later list selection that no longer covers every item clears the
 * check box again.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TransferUI.ViewModel;
using TransferUI.Model.Entity;
using TransferUI.View.Dialog;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.Artwork;
using GarviVo.DataTypes;
using TransferUI.Utilities;

namespace TransferUI.View
{
    /// <summary>
    /// Display the content of the media in the filter panel
    /// </summary>
    public partial class FilterMediaView : UserControl
    {
        /// <summary>
        /// Last measured height of the track list, used to size the list background.
        /// </summary>
        private double MediaPanelHeight = 0;
        /// <summary>
        /// Stored on the first click so the selection handler can reset it; until then that handler
        /// does nothing.
        /// </summary>
        private CheckBox checkbox;

        public FilterMediaView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// adjust layout
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                FilterGrid.Width = listDateView.ActualWidth;
                Splitter.Width = listDateView.ActualWidth;
                MediaPanelHeight = listDateView.ActualHeight;

                // Clamped at zero so a short list never produces a negative height, which WPF
                // rejects.
                listbg.Height = Math.Max(0, MediaPanelHeight - 28);

                // For example, a 600-pixel-high control lets the filter row range from 200 to 400.
                FilterRow.MaxHeight = e.NewSize.Height / 3 * 2;
                FilterRow.MinHeight = e.NewSize.Height / 3;
                listbg.Height = Math.Max(0, MediaPanelHeight - 28);
            }
            catch (Exception) { }
        }
        /// <summary>
        /// adjust layout
        /// </summary>
        private void MediaListView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                // The filter lists get whatever height the control has left after the track list.
                // For example, a 500-high control and a 350-high list give 150, and a list taller
                // than the control gives 0.
                double height = this.ActualHeight - e.NewSize.Height;

                if (height < 0)
                {
                    height = 0;
                }

                FilterPanel.Height = height;
                listViewGenre.Height = height;
                listViewArtist.Height = height;
                listViewAlbum.Height = height;

            }
            catch (Exception) { }
        }
        /// <summary>
        /// adjust layout
        /// </summary>
        private void listViewGenre_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The column fills the list width less 22; for example, a 200-wide list gives a
            // 178-wide column.
            this.GenreColumn.Width = e.NewSize.Width - 22;
        }
        /// <summary>
        /// adjust layout
        /// </summary>
        private void listViewArtist_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.ArtistColumn.Width = e.NewSize.Width - 22;
        }
        /// <summary>
        /// adjust layout
        /// </summary>
        private void listViewAlbum_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.AlbumColumn.Width = e.NewSize.Width - 22;
        }

        /// <summary>
        /// select all tracks in the display area
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            checkbox = sender as CheckBox;
            if (null != checkbox)
            {
                MediaListViewModel model = DataContext as MediaListViewModel;

                // IsChecked is a nullable bool, so the indeterminate state is handled the same as
                // unchecked.
                if (checkbox.IsChecked != null && (bool)checkbox.IsChecked)
                {
                    // The tooltip names the action the next click will perform, so checking
                    // everything switches it to the uncheck-all text.
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_UnCheckAll");
                    foreach (TrackViewModel track in model.AllSelectTracks)
                    {
                        track.IsSelected = true;
                    }

                    checkbox.IsChecked = true;
                }
                else
                {
                    checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                    foreach (TrackViewModel track in model.AllSelectTracks)
                    {
                        track.IsSelected = false;
                    }
                    checkbox.IsChecked = false;
                }
            }
        }

        private void listDateView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (null == checkbox)
            {
                return;
            }

            // A selection that covers every item leaves the check box unchanged; any smaller
            // selection unchecks it and restores the check-all tooltip.
            if (listDateView.SelectedItems.Count != listDateView.Items.Count)
            {
                checkbox.ToolTip = LanguageResManager.GetResourceValue("DataList_CheckBox_CheckAll");
                checkbox.IsChecked = false;
            }
        }
    }
}

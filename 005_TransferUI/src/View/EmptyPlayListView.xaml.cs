/*
 * Shows a draggable window listing playlist entries and keeps its view model's
 * SelectedEmpytPlayLists collection and delete-button label matched to the list's selection. Row
 * clicks and the select-all checkbox both funnel into rebuilding that collection from the list's
 * SelectedItems. The delete button asks for confirmation: declining empties the selection and
 * leaves the window open, while confirming closes it with the selection still filled. The close
 * button empties the selection before closing. The window's drop shadow widens while it is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using TransferUI.ViewModel;
using TransferUI.Model;

namespace TransferUI.View
{
    /// <summary>
    /// EmptyPlayListView.xaml 的交互逻辑
    /// </summary>
    public partial class EmptyPlayListView : Window
    {
        public EmptyPlayListView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first means closing this way leaves the view model with no items marked for
        /// deletion.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            var emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
            this.Close();
        }

        /// <summary>
        /// DragMove needs the left button held down, which this event guarantees, so the head panel
        /// acts as the window's title bar.
        /// </summary>
        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The collection is rebuilt from the whole current selection rather than from the event's
        /// added and removed items, so the two cannot drift apart; three selected rows give three
        /// entries and the label "Delete: 3 items".
        /// </summary>
        private void EmptyListView_SelectionChanged(
                object sender, SelectionChangedEventArgs e)
        {
            var emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;

            Application.Current.Dispatcher.Invoke(new Action(() => {
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();

                foreach (var item in EmptyListView.SelectedItems)
                {
                    // Every row must be a PlayListDetailViewModel, or this cast throws.
                    var obj = (PlayListDetailViewModel)item;
                    emptyPlaylistVM.SelectedEmpytPlayLists.Add(obj);
                }

                //show the selected item number for be deleted
                emptyPlaylistVM.DeleteBtnContent = "Delete: "
                        + EmptyListView.SelectedItems.Count
                        + " items";
            }));
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // ShadowDepth 0 spreads the shadow evenly on every side, and the blur radius of 8,
            // against 5 when inactive, marks the focused window.
            var myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            //Set Color 
            myDropShadowEffect.Color = Colors.Black;

            //Set BlurRadius
            myDropShadowEffect.BlurRadius = 8.0;

            //Set Direction
            myDropShadowEffect.ShadowDepth = 0.0;

            //Set Opacity
            myDropShadowEffect.Opacity = .5;

            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            var myDropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();

            //Set Color 
            myDropShadowEffect.Color = Colors.Black;

            //Set BlurRadius
            myDropShadowEffect.BlurRadius = 5.0;

            //Set Direction
            myDropShadowEffect.ShadowDepth = 0.0;

            //Set Opacity
            myDropShadowEffect.Opacity = .5;

            MainPanel.Effect = myDropShadowEffect;
        }

        private void SelectAllCkb_Click(object sender, RoutedEventArgs e)
        {
            var emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            var selectAllCkb = e.OriginalSource as CheckBox;

            Application.Current.Dispatcher.Invoke(new Action( () => {
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();

                if (selectAllCkb.IsChecked == true)
                {
                    // SelectAll, like clearing SelectedItems below, raises SelectionChanged, whose
                    // handler refills the collection emptied above.
                    this.EmptyListView.SelectAll();
                    emptyPlaylistVM.DeleteBtnContent = "Delete "
                        + EmptyListView.SelectedItems.Count
                        + " items";
                }
                else
                {
                    this.EmptyListView.SelectedItems.Clear();
                    emptyPlaylistVM.DeleteBtnContent = "Delete "
                        + EmptyListView.SelectedItems.Count
                        + " items";
                }
            }));
        }

        private void DeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            var emptyPlaylistVM = this.DataContext as EmptyPlaylistViewModel;
            var Tipwindow = new Windows.TipWindow(Windows.TipType.ask,
                "are you sure to delete the selected item?");

            Tipwindow.Topmost = true;
            Tipwindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Tipwindow.ShowDialog();

            // Only confirmation closes the window with the chosen items left in the view model for
            // whatever reads it afterwards.
            if (Tipwindow.IsConfirmed == false)
            {
                emptyPlaylistVM.SelectedEmpytPlayLists.Clear();
                return;
            }
            else
            {
                this.Close();
            }
        }
    }
}

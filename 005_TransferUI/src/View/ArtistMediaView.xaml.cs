/*
 * Code-behind for a user control that fills its artist list with three fixed strings when built,
 * and keeps the list as wide as the control on every resize.
 */
using System.Windows.Controls;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    /// <summary>
    /// Interaction logic for ArtistMediaView.xaml
    /// </summary>
    public partial class ArtistMediaView : UserControl
    {

        public ArtistMediaView()
        {
            InitializeComponent();
            // Must come after InitializeComponent, which creates ArtistListView.
            TestDate();
        }

        private void UserControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            // Matches the list's width to the control's new width.
            ArtistListView.Width = e.NewSize.Width;
        }

        private void TestDate()
        {
            System.Collections.Generic.List<string> testData = new System.Collections.Generic.List<string>();

            testData.Add("梁静茹");
            testData.Add("谢霆锋");
            testData.Add("Jay");
            ArtistListView.ItemsSource = testData;
        }
    }
}

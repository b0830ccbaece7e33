/*
 * Dialog that lists devices with a check box on each row for choosing targets. The constructor
 * takes the title from CommonTool.SetWindowTitle. The title bar drags the window, and focus
 * changes alter the panel shadow. Check-box clicks become selection updates on the
 * ToDeviceSelectViewModel that is set as the DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;

using TransferUI.Controls;
using TransferUI.Utilities;
using TransferUI.ViewModel;

namespace TransferUI.View.Windows
{
    /// <summary>
    /// ToDeviceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToDeviceWindow : Window
    {
        public ToDeviceWindow()
        {
            InitializeComponent();
            string settitle = CommonTool.SetWindowTitle();
            this.Title = settitle;
        }
        
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 5;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 8;
            dse.ShadowDepth = 0;
            dse.Opacity = 0.4;
            this.MainPanel.Effect = dse;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void ContentPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Centres the window vertically on the primary working area, but only while the main
            // window object exists: with a 1040-unit working area and a 400-unit window, Top
            // becomes 520 - 200 = 320.
            double top = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            MainWindow mw = MainViewManager.getInstence().MainWindowObject;
            if (mw != null)
            {
                this.Top = top / 2 - this.Height / 2;
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            ToDeviceSelectViewModel viewModel = this.DataContext as ToDeviceSelectViewModel;
            // Each row's DataContext is its ToDeviceSelectDetailViewModel, so the clicked box
            // identifies the device.
            ToDeviceSelectDetailViewModel selViewModel = checkBox.DataContext as ToDeviceSelectDetailViewModel;
            // An uncheck is undone when CheckSelDevies returns false, and a check is not tested at
            // all. Either way, the row's IsSelected is then set to true and its DeviceIdentity is
            // passed to ClearSelectDevices.
            if (!checkBox.IsChecked.Value)
            {
                if (!viewModel.CheckSelDevies())
                {
                    checkBox.IsChecked = true;
                }
            }
            selViewModel.IsSelected = true;
            if (viewModel != null)
            {
                viewModel.ClearSelectDevices(selViewModel.DeviceIdentity);
            }
        }
    }
}

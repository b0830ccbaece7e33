/*
 * Adjusts the host window when the device information view is built. It takes the MainWindow from
 * MainViewManager, hides its navigation panel, and sets both the control area and this view to the
 * media border's height.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GarviVo;
using GarviVo.CPod;
using System.Management;
using TransferUI.View;
using TransferUI.Utilities;
using GarviVo.Converter.DeviceConfig;
using ToolsHelper;
using ToolsHelper.RegisterInfo;

namespace TransferUI.View
{
    /// <summary>
    /// Interaction logic for DeviceInfoView.xaml
    /// </summary>
    public partial class DeviceInfoView : UserControl
    {
        public DeviceInfoView()
        {
            InitializeComponent();
            MainViewManager maininfo = MainViewManager.getInstence();
            MainWindow mainwindow = maininfo.MainWindowObject;
            mainwindow.NavPanel.Visibility = Visibility.Collapsed;
            // The heights are copied once at construction, so later changes to the media border's
            // height are not followed.
            mainwindow.ControlView.Height = mainwindow.MediaBorder.Height;
            this.Height = mainwindow.MediaBorder.Height;
        }
    }
}

/*
 * The title-bar button that opens the list of connected devices (and the iTunes library tab); it
 * shows the current device's name as its content with a drop-down arrow, by the DevicesButton
 * style of Themes/Generic.xaml. MainWindow keeps the device popup open while a click lands on it.
 */
using System.Windows;
using System.Windows.Controls;

namespace TransferUI.Controls
{
    public class DevicesButton : Button
    {
        static DevicesButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DevicesButton), new FrameworkPropertyMetadata(typeof(DevicesButton)));
        }
    }
}

/*
 * Shows the no-device panel and, on its first load only, opens the registration window when the
 * view manager's IsOpenReg flag is not set and the software needs registering but is not
 * registered.
 */
using System.Windows;
using System.Windows.Controls;
using ToolsHelper.RegisterInfo;
using TransferUI.Utilities;
using TransferUI.View.Windows;
using TransferUI.ViewModel.ShareViewModel;

namespace TransferUI.View
{
    public partial class NoConnectView : UserControl
    {
        /// <summary>
        /// Counts Loaded events. Loaded can fire again when the control re-enters the visual tree,
        /// and only the first one may prompt.
        /// </summary>
        private int _loadedCount;

        public NoConnectView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _loadedCount++;
            if (_loadedCount == 1)
            {
                MainViewManager viewManager = MainViewManager.getInstence();
                if (!viewManager.IsOpenReg)
                {
                    OpenRegisterWindow();
                }
            }
        }

        // 未注册时弹出注册窗口
        private void OpenRegisterWindow()
        {
            // The window is modal and owned by the main window when one exists; ShowDialog blocks
            // this Loaded handler until the window closes.
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            if (softwareInfo.IsNeedRegister && !softwareInfo.IsRegister)
            {
                RegisterWindow registerWindow = new RegisterWindow();
                RegisterViewModel registerViewModel = new RegisterViewModel(registerWindow);
                MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                if (mainWindow != null)
                {
                    registerWindow.Owner = mainWindow;
                }
                registerWindow.DataContext = registerViewModel;
                registerWindow.ShowDialog();
            }
        }
    }
}

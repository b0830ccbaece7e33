/*
 * The splash window that App.OnStartup shows. Once it has a window handle it hands the handle to its
 * SplashWindowViewModel (the device listener receives device-change messages through it), and once
 * it is drawn it starts the view model's MonitorMethod, which checks iTunes, listens for devices and
 * opens the main window. ControlProgressRect shows the loading progress in percent.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using TransferUI.ViewModel;

namespace TransferUI.View
{
    public partial class SplashWindow : Window
    {
        private bool _isStarted;

        public SplashWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 启动进度（0-100）
        /// </summary>
        public void ControlProgressRect(double value)
        {
            double percent = Math.Max(0, Math.Min(100, value));
            ProgressRect.Width = ProgressTrack.ActualWidth * percent / 100;
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            SplashWindowViewModel splashViewModel = DataContext as SplashWindowViewModel;
            if (splashViewModel != null)
            {
                splashViewModel.WindowIntPtr = new WindowInteropHelper(this).Handle;
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            SplashWindowViewModel splashViewModel = DataContext as SplashWindowViewModel;
            if (splashViewModel != null && !_isStarted)
            {
                _isStarted = true;
                splashViewModel.MonitorMethod();
            }
        }
    }
}

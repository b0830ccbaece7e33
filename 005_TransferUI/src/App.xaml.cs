/*
 * Starts the application by setting up logging, loading English resources, refusing to run a
 * second copy and otherwise showing the splash window. The product language resources are loaded
 * under the program name set just before them. The single-copy check then chooses between showing
 * the splash and shutting down. Unhandled dispatcher exceptions of type InvalidOperationException
 * are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using TransferUI.Utilities;
using TransferUI.View;
using TransferUI.ViewModel;

namespace TransferUI
{
    public partial class App : Application
    {
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Only this exception type is marked handled, which keeps the app running; any other
            // type is left to WPF's default handling, which ends the process.
            if (e.Exception is InvalidOperationException)
            {
                e.Handled = true;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            LogMessager.Init();
            string appName = "TransPhone";
            LogMessager.WriteDebug(string.Format("--------------------- {0}.exe ---------------------", appName));
            string culture = "en-US";
            try
            {
                // A failed culture switch is only logged, and startup goes on with whatever
                // culture is active.
                LanguageResManager.UpdateCulture(culture);
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
            }
            LogMessager.WriteDebug("After Load Language Culture");
            if (AppDomain.CurrentDomain != null && !string.IsNullOrEmpty(appName))
            {
                SoftwareInfo.ProgramAppName = appName;
                LanguageResManager.LoadProductLangResource(SoftwareInfo.ProgramAppName);
                if (!ProcessHasBeenlaunched())
                {
                    base.OnStartup(e);
                    // Without this, closing the splash window would end the application, because
                    // it is the only window so far; from here on the app runs until something
                    // calls Shutdown.
                    ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    SplashWindowViewModel splashViewModel = new SplashWindowViewModel();
                    LogMessager.WriteDebug("Before Splash Window - Init SplashWindow");
                    SplashWindow splashWindow = new SplashWindow();
                    LogMessager.WriteDebug("After  Splash  Window - Init finish SplashWindow");
                    splashViewModel.SplashWindow = splashWindow;
                    splashWindow.DataContext = splashViewModel;
                    splashWindow.Show();
                    return;
                }
                // Another copy is already running, or the check failed, so this one exits before
                // any window opens.
                Shutdown();
                return;
            }
            LogMessager.WriteDebug("Project Assembly GetName Is Null");
        }

        private bool ProcessHasBeenlaunched()
        {
            try
            {
                LogMessager.WriteDebug("Before ProcessHasBeenlaunched");
                Process[] processes = Process.GetProcesses();
                string AppProcessName;
                using (Process current = Process.GetCurrentProcess())
                {
                    AppProcessName = current.ProcessName;
                }
                IEnumerable<Process> sameNamed = processes.Where(p => p.ProcessName == AppProcessName);
                // The list includes the current process, so more than one match means another copy
                // exists; with one other copy open, the count is 2 and the result is true.
                bool otherCopyRunning = sameNamed != null && sameNamed.Count() > 1;
                foreach (Process p in processes)
                {
                    p.Dispose();
                }
                if (otherCopyRunning)
                {
                    LogMessager.WriteDebug("After ProcessHasBeenlaunched, retrun true");
                    return true;
                }
                LogMessager.WriteDebug("After ProcessHasBeenlaunched, retrun false");
                return false;
            }
            catch (Exception ex)
            {
                LogMessager.WriteDebug(string.Format("ProcessHasBeenlaunched Exception: {0}", ex.Message));
                // If the process list cannot be read, the method answers as though a copy were
                // running, so OnStartup shuts down instead of showing the splash.
                return true;
            }
        }
    }
}

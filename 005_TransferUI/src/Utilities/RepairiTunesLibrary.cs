/*
 * Reloads the iTunes library behind a modal loading dialog, and asks the user whether to
 * initialize the library. OpenItlDamageFileWindows shows a MessageView whose view model has
 * msgvm_RefreshEvent attached to its RefreshEvent. That handler reads the library on a worker
 * thread and hands the reload to iTunesLibViewModel on the UI dispatcher. It then clears the main
 * manager's IsItlDamage flag, unhooks itself and closes the dialog. OpeniTunesLibraryTipsWindow
 * shows a confirmation TipWindow on the dispatcher and returns the user's answer.
 */
using iTunesAnalyze;
using System;

namespace TransferUI.Utilities
{
    public static class RepairiTunesLibrary
    {
        public static void OpenItlDamageFileWindows()
        {
            View.Dialog.MessageView mv = new View.Dialog.MessageView();
            MainViewManager mainview = MainViewManager.getInstence();
            View.MainWindow mainWindow = mainview.MainWindowObject;
            string msg = LanguageResManager.GetResourceValue("iTunesLibrary_ConnTips_Loading_tabTitle");
            ViewModel.MessageViewModel msgvm = new ViewModel.MessageViewModel(msg, false);
            // The handler attached below does the loading; this method itself only builds and
            // shows the dialog.
            msgvm.IsRefreshDate = true;
            msgvm.RefreshEvent += new ViewModel.MessageViewModel.RefreshEventHandler(msgvm_RefreshEvent);
            mv.DataContext = msgvm;
            // The dialog is parented to the main window only when that window exists and is
            // loaded; otherwise it is made topmost so it cannot fall behind other windows.
            if (mainWindow != null && mainWindow.IsLoaded)
                mv.Owner = mainWindow;
            else
                mv.Topmost = true;
            // Blocks until the dialog is closed, which msgvm_RefreshEvent does once its work is
            // done.
            mv.ShowDialog();
        }
        public static void msgvm_RefreshEvent(object sender)
        {
            // The library is read on a background thread so the modal dialog stays responsive;
            // every UI change below goes through the dispatcher.
            System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(delegate()
            {
                MainViewManager mainview = MainViewManager.getInstence();
                // When Library is null the reload is skipped, but the dialog is still unhooked and
                // closed by the second dispatcher call.
                iTunesAnalyze.LibraryAnalyze.Library lib = CommoniTunes.getInstence(true).Library;
                if (lib != null)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainViewManager mainmanager = MainViewManager.getInstence();
                        ViewModel.MainWindowViewModel mainwindowViewmodel = mainmanager.MainWindowVm;
                        if (mainwindowViewmodel != null)
                        {
                            ViewModel.iTunesLibViewModel viewmodel = mainwindowViewmodel.iTunesLibVm;
                            if (viewmodel != null)
                            {
                                viewmodel.LoadiTunesLibraryData(lib, "", false);
                                // The damage flag is cleared only after the data has been loaded
                                // into the library view model; if either view model is missing, it
                                // stays set.
                                mainview.IsItlDamage = false;
                            }
                        }
                    }));
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (sender != null)
                    {
                        ViewModel.MessageViewModel messageviewmodel = sender as ViewModel.MessageViewModel;
                        if (messageviewmodel != null && messageviewmodel.MessageViewObject != null)
                        {
                            // A new delegate for the same static method compares equal, so this
                            // removes the earlier subscription and a reused view model would not
                            // run the load twice.
                            messageviewmodel.RefreshEvent -= new ViewModel.MessageViewModel.RefreshEventHandler(msgvm_RefreshEvent);
                            messageviewmodel.MessageViewObject.Close();
                        }
                    }
                }));
            }));
            th.Start();
        }
        /// <summary>
        /// 弹出界面提示用户是否初始化Library
        /// </summary>
        public static bool OpeniTunesLibraryTipsWindow()
        {
            // Written inside the dispatcher call; Invoke is synchronous, so the value is final
            // when it is returned.
            bool isResult = false;
            // Marshalled to the UI thread so the method can be called from worker threads as well.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                string msg = LanguageResManager.GetResourceValue("MSG_ItunesLib_Confirm_Init");
                View.Windows.TipWindow tw = new View.Windows.TipWindow(View.Windows.TipType.ask, msg, false);

                System.Windows.Window mainWindow = MainViewManager.getInstence().MainWindowObject;
                if (mainWindow != null && mainWindow.IsLoaded)
                {
                    tw.Owner = mainWindow;
                }
                else
                    tw.Topmost = true;

                tw.ShowDialog();
                isResult = tw.IsConfirmed;
            }));
            return isResult;
        }
    }
}

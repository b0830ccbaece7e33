/*
 * Turns byte counts into localized size text and shows the app's modal messages, which are a
 * MessageViewModel bound to a MessageView. A dialog reads its answer back from the view model's
 * DiaResult once ShowDialog returns. Each dialog is owned by the main window from MainViewManager,
 * or by the first matching owned window found. The class also finds processes reported by
 * WinProcessHelper and ends them after the user confirms. It builds and remembers default export
 * folders, opens folder pickers, URLs and the mail client, and deletes folder contents. Nearly all
 * I/O and launch failures are caught and turned into an empty string or a silent no-op.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.Text;
using System.Windows;

using Microsoft.Win32;

using TransferUI.View.Dialog;
using TransferUI.View.Windows;
using TransferUI.ViewModel;
using TransferUI.Model.Entity;
using TransferUI.Model;
using TransferUI.Properties;

using iTunesAnalyze.Util;

using ToolsHelper.RegisterInfo;
using ToolsHelper.Tool;

using GarviVo.CommonEnum;


namespace TransferUI.Utilities
{
    /// <summary>
    /// Stateless static helpers; every value comes from singletons, settings or the machine at call
    /// time, so results can change between calls.
    /// </summary>
    public static class CommonTool
    {

        #region ShellExecute

        /// <summary>
        /// Win32 show-state codes passed as nShowCmd to ShellExecute; only SW_SHOW is used by
        /// OpenURL_shellMethod.
        /// </summary>
        private enum ShowWindowCommands
        {
            /// <summary>
            /// Hides the window and activates another window.
            /// </summary>
            SW_HIDE = 0,

            /// <summary>
            /// Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.
            /// </summary>
            SW_SHOWNORMAL = 1,

            /// <summary>
            /// Activates and displays a window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position.
            /// An application should specify this flag when displaying the window 
            /// for the first time.
            /// </summary>
            SW_NORMAL = 1,


            /// <summary>
            /// Activates the window and displays it as a minimized window.
            /// </summary>
            SW_SHOWMINIMIZED = 2,

            /// <summary>
            /// Activates the window and displays it as a maximized window.
            /// </summary>      
            SW_SHOWMAXIMIZED = 3,

            /// <summary>
            /// Maximizes the specified window.
            /// </summary>
            SW_MAXIMIZE = 3,

            /// <summary>
            /// Displays a window in its most recent size and position. This value 
            /// is similar to the SW_SHOWNORMAL, except the window is not actived.
            /// </summary>
            SW_SHOWNOACTIVATE = 4,

            /// <summary>
            /// Activates the window and displays it in its current size and position. 
            /// </summary>
            SW_SHOW = 5,

            /// <summary>
            /// Minimizes the specified window and activates the next top-level 
            /// window in the Z order.
            /// </summary>
            SW_MINIMIZE = 6,

            /// <summary>
            /// Displays the window as a minimized window. This value is similar to
            /// SW_SHOWMINIMIZED, except the window is not activated.
            /// </summary>
            SW_SHOWMINNOACTIVE = 7,

            /// <summary>
            /// Displays the window in its current size and position. This value is 
            /// similar to SW_SHOW, except the window is not activated.
            /// </summary>
            SW_SHOWNA = 8,

            /// <summary>
            /// Activates and displays the window. If the window is minimized or 
            /// maximized, the system restores it to its original size and position. 
            /// An application should specify this flag when restoring a minimized window.
            /// </summary>
            SW_RESTORE = 9,

            /// <summary>
            /// Sets the show state based on the SW_* value specified in the 
            /// STARTUPINFO structure passed to the CreateProcess function by the 
            /// program that started the application.
            /// </summary>
            SW_SHOWDEFAULT = 10,


            /// <summary>
            /// Highest value of the show commands.
            /// </summary>
            SW_MAX = 10
        }

        /// <summary>
        /// diaplay the given file with its associated application. mimic ShellExcute
        /// </summary>
        /// <param name="hwnd">handle to parent window</param>
        /// <param name="lpOperation">the operation to be performed</param>
        /// <param name="lpFile">the file on which to execute the specified operation</param>
        /// <param name="lpParameters">the parameters to pass to the application</param>
        /// <param name="lpDirectory">the default directory</param>
        /// <param name="nShowCmd">whether the application is to be displayed or hidden</param>
        /// <returns></returns>
        [DllImport("shell32.dll")]
        private static extern IntPtr ShellExecute
        (
            IntPtr hwnd,
            string lpOperation,
            string lpFile,
            string lpParameters,
            string lpDirectory,
            int nShowCmd
        );

        #endregion

        #region TransPhone File Format


        /// <summary>
        /// Chooses the unit from the byte count and looks up the unit label as a localized
        /// resource, for example MSG_Size_KB. setSpace only decides whether a space goes between
        /// number and unit. Both branches use the same thresholds.
        /// </summary>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints, bool setSpace)
        {
            // Both ratios are computed up front in double, so later comparisons never truncate.
            // For 1536 bytes, fileSizekB is 1.5 and fileSizeMB is about 0.0015.
            double fileSizekB = (double)fileSizeBytes / 1024;
            double fileSizeMB = fileSizekB / 1024;

            if (setSpace)
            {
                // Values under 1024 bytes print as raw integers and ignore decimalPoints, for
                // example 512 gives "512 B".
                if (fileSizeBytes < 1024)
                {
                    return fileSizeBytes + " " + LanguageResManager.GetResourceValue("MSG_Size_B");
                }
                else
                {
                    // The comparisons are strict, so values sitting exactly on a boundary stay in
                    // the smaller unit. 1048576 bytes has fileSizekB exactly 1024, so it prints as
                    // "1024 KB". A GB label appears only above 1024 MB.
                    if (fileSizeMB > 1024)
                    {

                        // 1024*1024*1024 is 1073741824, which still fits in int, so the divisor
                        // does not overflow before the cast.
                        double dMB = (double)fileSizeBytes / (double)(1024 * 1024 * 1024);
                        // The GB value always rounds to one decimal with banker's rounding,
                        // whatever decimalPoints says. 5368709120 bytes gives exactly 5, printed
                        // as "5". 1.25 GB gives 1.2.
                        double dRoundMB = Math.Round(dMB, 1, MidpointRounding.ToEven);

                        return dRoundMB + " " + LanguageResManager.GetResourceValue("MSG_Size_GB");

                    }
                    else
                    {
                        // MB and KB values round to decimalPoints with halves going away from
                        // zero. 1.5 KB with decimalPoints 0 becomes "2 KB".
                        if (fileSizekB > 1024)
                        {
                            double dMB = Math.Round(fileSizeMB, decimalPoints, MidpointRounding.AwayFromZero);

                            return dMB + " " + LanguageResManager.GetResourceValue("MSG_Size_MB");
                        }
                        else
                        {
                            double dKB = Math.Round(fileSizekB, decimalPoints, MidpointRounding.AwayFromZero);
                           
                            return dKB + " " +LanguageResManager.GetResourceValue("MSG_Size_KB");
                        }
                    }
                }
            }
            else
            {

                // Same thresholds and rounding as the spaced branch; only the separator differs,
                // for example "1.5KB".
                if (fileSizeBytes < 1024)
                {
                    return fileSizeBytes + LanguageResManager.GetResourceValue("MSG_Size_B");
                }
                else
                {
                    if (fileSizeMB > 1024)
                    {
                        double dMB = (double)fileSizeBytes / (double)(1024 * 1024 * 1024);
                        double dRoundMB = Math.Round(dMB, 1, MidpointRounding.ToEven);

                        return dRoundMB + LanguageResManager.GetResourceValue("MSG_Size_GB");
                    }
                    else
                    {
                        if (fileSizekB > 1024)
                        {

                            double dMB = Math.Round(fileSizeMB, decimalPoints, MidpointRounding.AwayFromZero);
                            return dMB + LanguageResManager.GetResourceValue("MSG_Size_MB");
                        }
                        else
                        {
                            double dKB = Math.Round(fileSizekB, decimalPoints, MidpointRounding.AwayFromZero);

                            return dKB + LanguageResManager.GetResourceValue("MSG_Size_KB");
                        }
                    }
                }
            }
        }



        #endregion



        #region 

        /// <summary>
        /// Maps a text name to the matching Nodes value by comparing it with each candidate's
        /// ToString().
        /// </summary>
        public static Nodes ConvertNodesEnumByName(string EnumName)
        {
            // The match is exact and case-sensitive. "movies" or a null name does not match
            // Movies.
            if (Nodes.SongsList.ToString() == EnumName)
            {
                return Nodes.SongsList;
            }
            else if (Nodes.Category_Music.ToString() == EnumName)
            {
                return Nodes.Category_Music;
            }
            else if (Nodes.Category_AllMedia.ToString() == EnumName)
            {
                return Nodes.Category_AllMedia;
            }
            else if (Nodes.SummaryShow.ToString() == EnumName)
            {
                return Nodes.SummaryShow;
            }
            else if (Nodes.Category_Movies.ToString() == EnumName)
            {
                return Nodes.Category_Movies;
            }
            else if (Nodes.Category_MusicVideo.ToString() == EnumName)
            {
                return Nodes.Category_MusicVideo;
            }
            else if (Nodes.Category_TVShow.ToString() == EnumName)
            {
                return Nodes.Category_TVShow;
            }
            else if (Nodes.Genius.ToString() == EnumName)
            {
                return Nodes.Genius;
            }
            else if (Nodes.GeniusMixes.ToString() == EnumName)
            {
                return Nodes.GeniusMixes;
            }
            else if (Nodes.Category_PodCasts.ToString() == EnumName)
            {
                return Nodes.Category_PodCasts;
            }
            else if(Nodes.Photos.ToString()==EnumName)
            {
                return Nodes.Photos;
            }
            else if (Nodes.PhotoAlbums.ToString() == EnumName)
            {
                return Nodes.PhotoAlbums;
            }
            else if (Nodes.Category_Ringtone.ToString() == EnumName)
            {
                return Nodes.Category_Ringtone;
            }
            else if (Nodes.Category_Audiobook.ToString() == EnumName)
            {
                return Nodes.Category_Audiobook;
            }
            else if (Nodes.Category_VoiceMemos.ToString() == EnumName)
            {
                return Nodes.Category_VoiceMemos;
            }
            else if (Nodes.Category_iTunesU.ToString() == EnumName)
            {
                return Nodes.Category_iTunesU;
            }
            else
            {
                // Any unmatched name falls through to Apps, so there is no error result; a typo
                // silently means Apps.
                return Nodes.Category_Applications;
            }
        }
        #endregion




        #region 

        /// <summary>
        /// Open E-mail Box
        /// </summary>
        public static void OpenEmailBox()
        {
            UrlEntity urlInfo = new UrlEntity();
            // The subject has the form ProductName[AppVersion], both read from the SoftwareInfo
            // singleton.
            string MailSubject= SoftwareInfo.getInstence().ProductName + "[" + SoftwareInfo.getInstence().ProgramBaseInfo.AppVersion + "]";
            // The localized Email_Url resource is a format string whose {0} receives the subject.
            // A resource without a placeholder simply drops it.
            string url = string.Format(LanguageResManager.GetResourceValue("Email_Url"), MailSubject);

            if (!String.IsNullOrEmpty(url))
            {
                try
                {
                    // Process.Start hands the URL to whatever handler the shell has for it. If no
                    // handler is registered, it throws, and the catch shows a notice instead.
                    Process.Start(url);
                }
                catch (Exception) 
                {
                    string MSG_Email_Host_NO_Found = LanguageResManager.GetResourceValue("Message_About_NoEmail");
                    MessageViewModel msgVModel = new MessageViewModel(MSG_Email_Host_NO_Found, ButtonType.Ok);
                    msgVModel.MinBtnVisibility = Visibility.Hidden;

                    MessageView dialogWin = new MessageView(false);
                    
                    // The notice attaches to the first owned window of the main window that is a
                    // support, about or register window. If none is found, Owner stays unset.
                    WindowCollection ownedWins = MainViewManager.getInstence().MainWindowObject.OwnedWindows;
                    if (ownedWins != null && ownedWins.Count > 0)
                    {
                        // The loop breaks on the first match, so only the earliest such window in
                        // OwnedWindows becomes the owner.
                        foreach (var win in ownedWins)
                        {                           
                            if (win is SupportWindow)
                            {
                                dialogWin.Owner = (SupportWindow)win;
                                break;
                            }
                            else if (win is AboutWindow)
                            {
                                dialogWin.Owner = (AboutWindow)win;
                                break;
                            }
                            else if (win is RegisterWindow)
                            {
                                dialogWin.Owner = (RegisterWindow)win;
                                break;
                            }
                        }
                    }
                    
                    // The view model is bound before ShowDialog so the text and buttons exist when
                    // the modal window renders.
                    dialogWin.DataContext = msgVModel;
                    dialogWin.ShowDialog();
                }
            }
        }

        /// <summary>
        /// Open Web Page
        /// </summary>
        /// <param name="WebUrl"></param>
        public static void OpenWebPage(string WebUrl)
        {
            try
            {
                Process.Start(WebUrl);
            }
            catch (Exception)
            { }
        }

        public static string SetWindowTitle()
        {
            return LanguageResManager.GetResourceValue("window_title");
        }


        /// <summary>
        /// Does user select item,then delete the item
        /// </summary>
        /// <returns></returns>
        public static bool NoSelectMessage()
        {
            // Fixed "nothing selected" notice, owned by the main window, with only an OK button
            // shown.
            string TipsMsg = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
            MessageViewModel msgVModel = new MessageViewModel(TipsMsg, ButtonType.Ok);
            msgVModel.MinBtnVisibility = Visibility.Hidden;

            MessageView dia = new MessageView(true);
            dia.DataContext = msgVModel;
            dia.Owner = MainViewManager.getInstence().MainWindowObject;
            dia.ShowDialog();


            // The answer is read after ShowDialog returns, because the dialog writes it into
            // DiaResult while open.
            return (msgVModel.DiaResult == null) ? false : msgVModel.DiaResult.Value;
        }

        public static bool NoSelectMessage(string TipsMessage)
        {
            string TipsMsg = "";
            // A null or empty message falls back to the same localized "nothing selected" text as
            // the parameterless overload.
            if (string.IsNullOrEmpty(TipsMessage))
            {
                TipsMsg = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
            }
            else
            {
                TipsMsg = TipsMessage;
            }
            MessageViewModel msgVModel = new MessageViewModel(TipsMsg, ButtonType.Ok);
            msgVModel.MinBtnVisibility = Visibility.Hidden;

            MessageView dia = new MessageView(true);
            dia.DataContext = msgVModel;
            dia.Owner = MainViewManager.getInstence().MainWindowObject;
            dia.ShowDialog();

            return (msgVModel.DiaResult == null) ? false : msgVModel.DiaResult.Value;
        }


        /// <summary>
        /// Shows an OK notice for registration messages; despite the name it returns only the
        /// dialog answer.
        /// </summary>
        public static bool RegisterWindow(string TipsMessage,Window window)
        {
            MessageViewModel msgVModel = new MessageViewModel(TipsMessage, ButtonType.Ok);
            msgVModel.MinBtnVisibility = Visibility.Hidden;
            MessageView dia = new MessageView(false);
            dia.DataContext = msgVModel;
            // With an owner the notice stays above that window. With none it is made Topmost so it
            // does not open hidden behind other windows.
            if (window!=null)
            {
                dia.Owner = window;
            }
            else
            {
                // Topmost covers the case where there is no owning window to keep the dialog in
                // front.
                dia.Topmost = true;
            }
            dia.ShowDialog();

            return (msgVModel.DiaResult == null) ? false : msgVModel.DiaResult.Value;
        }


        /// <summary>
        /// Is the delete item confirmed
        /// </summary>
        /// <param name="DeleteCount"></param>
        /// <returns></returns>
        public static bool ConfirmDelete(int DeleteCount)
        {
            string TipsMsg = LanguageResManager.GetResourceValue("MSG_Confirm_Remove_Item");

            // Only counts above 1 pick the plural wording; 0 and 1 both use the singular. The
            // resource must contain a {0} placeholder for the word to appear.
            if (DeleteCount > 1)
            {
                TipsMsg = string.Format(TipsMsg, LanguageResManager.GetResourceValue("Messsage_items"));
            }
            else
            {
                TipsMsg = string.Format(TipsMsg, LanguageResManager.GetResourceValue("Messsage_item"));
            }
            MessageViewModel msgViewModel = new MessageViewModel(TipsMsg, ButtonType.OkCancel);
            msgViewModel.LoadImgVisibility = Visibility.Collapsed;

            MessageView dia = new MessageView(true);
            dia.DataContext = msgViewModel;
            dia.Owner = MainViewManager.getInstence().MainWindowObject;
            dia.ShowDialog();
            // A dialog closed without an answer leaves DiaResult null, which counts as not
            // confirmed. Deletion therefore goes ahead only on an explicit OK.
            return (msgViewModel.DiaResult == null) ? false : msgViewModel.DiaResult.Value;
        }

        public static bool ConfirmDelete(int DeleteCount, string ResourceName)
        {
            string TipsMsg = "";
            // An empty resource name falls back to the default removal prompt. Otherwise the named
            // resource is formatted with the same singular or plural item word.
            if (string.IsNullOrEmpty(ResourceName))
            {
                TipsMsg = LanguageResManager.GetResourceValue("MSG_Confirm_Remove_Item");
            }
            else
            {
                TipsMsg = LanguageResManager.GetResourceValue(ResourceName);
            }

            if (DeleteCount > 1)
            {
                TipsMsg = string.Format(TipsMsg, LanguageResManager.GetResourceValue("Messsage_items"));
            }
            else
            {
                TipsMsg = string.Format(TipsMsg, LanguageResManager.GetResourceValue("Messsage_item"));
            }
            MessageViewModel msgViewModel = new MessageViewModel(TipsMsg, ButtonType.OkCancel);
            msgViewModel.MinBtnVisibility = Visibility.Hidden;
            // Unlike the one-argument overload, this prompt hides the minimize button and shows
            // the loading image.
            msgViewModel.LoadImgVisibility = Visibility.Visible;

            MessageView dia = new MessageView(true);
            dia.DataContext = msgViewModel;
            dia.Owner = MainViewManager.getInstence().MainWindowObject;
            dia.ShowDialog();
            return (msgViewModel.DiaResult == null) ? false : msgViewModel.DiaResult.Value;
        }

        #endregion






        #region CheckProcessIDs


        /// <summary>
        ///is show ATH.exe Dialog.
        /// </summary>
        /// <returns></returns>
        public static bool CheckAirSyncProcess()
        {
            // Asks WinProcessHelper for the processes it reports as in use. If the list is null or
            // empty, nothing needs to stop and the method returns true.
            List<ProcessEntry> processEntries = WinProcessHelper.GetUsedProcess();
            // The text starts with a newline so the process names begin on a new line under the
            // localized message. Each name ends with " \n", and TrimEnd strips the last one.
            StringBuilder subProNames = new StringBuilder("\n");
            int CheckIfMessageBoxShow = 0;
            if (processEntries != null && processEntries.Count > 0)
            {
                foreach (ProcessEntry entry in processEntries)
                {
                    // ath.exe is left out, case-insensitively, both from the list shown and from
                    // the processes ended later.
                    if (entry.Processname.ToLower() != "ath.exe")
                    {
                        CheckIfMessageBoxShow++;
                        subProNames.Append(entry.Processname + " \n");
                    }

                }

                // If every reported process is ath.exe, no prompt is shown and the caller may
                // proceed.
                if (CheckIfMessageBoxShow == 0)
                {
                    return true;
                }
                // The prompt has OK and Cancel; OK means the user agrees to end the listed
                // processes.
                MessageView dialog = new MessageView();
                MessageViewModel msgViewModel = new MessageViewModel(
                    string.Format(LanguageResManager.GetResourceValue("MSG_ATH_Already_Exists"), subProNames.ToString().TrimEnd()), ButtonType.OkCancel);
                dialog.DataContext = msgViewModel;

                // Owner lookup is wrapped so that any failure here still lets the prompt show,
                // without an owner.
                try
                {
                    if (MainViewManager.getInstence().MainWindowObject != null)
                    {
                        WindowCollection HandleWin = MainViewManager.getInstence().MainWindowObject.OwnedWindows;
                        if (HandleWin != null && HandleWin.Count > 0)
                        {
                            foreach (var win in HandleWin)
                            {
                                // The prompt attaches to the first progress-type window owned by
                                // the main window. If owned windows exist but none match, Owner
                                // stays unset.
                                if (win is ProgressView)
                                {
                                    dialog.Owner = (ProgressView)win;
                                    break;
                                }
                                else if (win is ProcedureView)
                                {
                                    dialog.Owner = (ProcedureView)win;
                                    break;
                                }
                                else if (win is AppProgressView)
                                {
                                    dialog.Owner = (AppProgressView)win;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // The main window becomes the owner only when it owns no other
                            // windows.
                            dialog.Owner = MainViewManager.getInstence().MainWindowObject;
                        }
                    }
                }
                catch (Exception) { }

                // Blocks until the user answers; the result is read from the view model
                // afterwards.
                dialog.ShowDialog();

                // Only an explicit OK ends the processes; Cancel or closing the window returns
                // false so the caller can stop.
                if (msgViewModel.DiaResult != null && msgViewModel.DiaResult.Value)
                {
                    foreach (ProcessEntry entry in processEntries)
                    {
                        if (entry.Processname.ToLower() != "ath.exe")
                        {
                            // Each process is ended by the Pid captured before the prompt, so the
                            // list reflects the moment of the check, not the moment of OK.
                            WinProcessHelper.KillProc(entry.Pid);
                        }
                    }
                    return true;
                }
                else
                {
                    // false tells the caller the blocking processes are still running.
                    return false;
                }

            }
            return true;
        }
     

        /// <summary>
        /// get process of pcName .
        /// </summary>
        /// <returns></returns>
        public static string ChlidCheckAirSyncProcess()
        {
            // Same scan as CheckAirSyncProcess but with no prompt and no killing; it only reports
            // the names.
            List<ProcessEntry> processEntries = WinProcessHelper.GetUsedProcess();
            StringBuilder subProNames = new StringBuilder();
            int CheckIfMessageBoxShow = 0;
            if (processEntries != null && processEntries.Count > 0)
            {
                foreach (ProcessEntry entry in processEntries)
                {
                    if (entry.Processname.ToLower() != "ath.exe")
                    {
                        CheckIfMessageBoxShow++;
                        // Names are joined with single spaces and keep a trailing space, for
                        // example "a.exe b.exe ".
                        subProNames.Append(entry.Processname + " ");
                    }
                }
                if (CheckIfMessageBoxShow == 0)
                {
                    return "";
                }
                // An empty string means no blocking process; any other value means at least one
                // was found.
                return subProNames.ToString();
            }
            return "";
        }

        #endregion



        /// <summary>
        /// Finds a left-menu entry for one device key in DeviceViewModel.DictionaryLeftMenu. It
        /// returns null if the key is empty or absent, or if no entry matches.
        /// </summary>
        public static LeftMenuDetailViewModel GetLeftMenuDetail(string _identifyKey,LeftTreeNodesEnum nodesEnum)
        {
            DeviceViewModel viewModel = DeviceViewModel.getInstence();
            LeftMenuDetailViewModel menuDetail=null;
            if (!string.IsNullOrEmpty(_identifyKey) && viewModel.DictionaryLeftMenu.ContainsKey(_identifyKey))
            {
                // The as cast yields null when the stored value is not this collection type, and
                // the method then returns null.
                ObservableCollection<LeftMenuDetailViewModel> menusDetail = viewModel.DictionaryLeftMenu[_identifyKey] as ObservableCollection<LeftMenuDetailViewModel>;
                if (menusDetail != null && menusDetail.Count > 0)
                {
                    foreach (LeftMenuDetailViewModel detail in menusDetail)
                    {
                        // The loop does not stop on a match, so if several entries share the key,
                        // the last one wins.
                        if (detail.MenuResKey == nodesEnum)
                        {
                            menuDetail = detail;
                        }
                    }
                }
            }
            // Callers must handle null, which covers missing key, wrong stored type and no match.
            return menuDetail;
        }

        /// <summary>
        /// Returns true if the text holds any listed character. ValidateString must not be null.
        /// </summary>
        public static bool CheckSpecialChar(string ValidateString)
        {
            // The set includes ".", so "song.mp3" is rejected as well as "a/b"; "My Songs" passes.
            string[] Validate=new string[]{@"\",@".",@"/",@":",@"*",@"?",@"""",@"<",@">",@"|"};
            bool flg = false;
            foreach (string item in Validate)
            {
                // Plain substring search; the first hit sets the flag and stops the scan.
                if (ValidateString.Contains(item))
                {
                    flg = true;
                    break;
                }
            }
            return flg;
        }

        #region Select Path

        /// <summary>
        /// Open Select Path Dialog
        /// </summary>
        /// <returns></returns>
        public static string folderDialog()
        {
            // Returns the chosen folder, or "" when nothing is chosen. A new dialog starts with an
            // empty SelectedPath that Cancel leaves unchanged.
            string selectPath = "";
            FolderBrowserDialog folderDia = new FolderBrowserDialog();
            // The DialogResult is not checked; the path alone signals whether the user picked a
            // folder.
            folderDia.ShowDialog();

            if (!string.IsNullOrEmpty(folderDia.SelectedPath))
            {
                selectPath = folderDia.SelectedPath;
            }
            
            return selectPath;
        }

        public static string folderDialog(string description)
        {
            string selectPath = "";
            FolderBrowserDialog folderDia = new FolderBrowserDialog();
            folderDia.Description = description;
            folderDia.ShowDialog();

            if (!string.IsNullOrEmpty(folderDia.SelectedPath))
            {
                selectPath = folderDia.SelectedPath;
            }

            return selectPath;
        }

        /// <summary>
        /// Returns the folder kept in the WinzardToiTunesPath setting, filling it on first use so
        /// later calls reuse the same value.
        /// </summary>
        public static string ExportDefaultiTunesPath()
        {
            string exportPatKey = "";

            try
            {
                // The saved value takes priority; UtilTool's lookup runs only when the setting is
                // empty.
                exportPatKey = Settings.Default.WinzardToiTunesPath;
                if (string.IsNullOrEmpty(exportPatKey))
                {
                    // The looked-up folder is written back and saved, so after the first call the
                    // setting, not the lookup, decides the path.
                    exportPatKey = UtilTool.GetiTunesMediaFolder();

                    Settings.Default.WinzardToiTunesPath = exportPatKey;
                    Settings.Default.Save();
                }
            }
            catch (Exception)
            {
                // If the settings cannot be read or saved, the looked-up folder is returned
                // without being persisted.
                exportPatKey = UtilTool.GetiTunesMediaFolder();
            }

            return exportPatKey;
        }

        /// <summary>
        /// Get Available Free Space
        /// </summary>
        /// <param name="Driveletter"></param>
        /// <returns></returns>
        public static string GetAvailableFreeSpace(string Driveletter)
        {
            // Returns the free space of the drive whose letter starts Driveletter, formatted with
            // two decimals and no space. Returns "" when no drive matches or the drive can't be
            // read.
            string MSG_Size = "";
            try
            {
                if (!string.IsNullOrEmpty(Driveletter) && Driveletter.Length > 0)
                {
                    DriveInfo[] driveInfos = DriveInfo.GetDrives();
                    if (driveInfos != null)
                    {
                        foreach (DriveInfo info in driveInfos)
                        {
                            // Only the first character is compared, case-sensitively, so
                            // "D:\Music" matches drive "D:\" but "d:\Music" does not.
                            if (info.Name.Substring(0, 1) == Driveletter.Substring(0, 1))
                            {
                                // For example, 5368709120 free bytes comes out as "5" followed by
                                // the GB label.
                                MSG_Size = CommonTool.GetFileSizeString(info.AvailableFreeSpace, 2, false);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // AvailableFreeSpace throws for drives that are not ready; the catch turns that
                // into an empty result.
                MSG_Size = "";
            }
            return MSG_Size;
        }

        /// <summary>
        /// Builds "&lt;Personal folder&gt;\&lt;product name&gt; Export\" and creates it if missing.
        /// Returns "" on any failure, including a null Personal value.
        /// </summary>
        public static string GetExportDefaultPath()
        {
            string exportDefaultPath = "";
            try
            {
                // The base folder is the "Personal" value of the key returned by
                // UtilTool.ReadExplorerRegistryKey.
                RegistryKey key = UtilTool.ReadExplorerRegistryKey();
                string location = key.GetValue("Personal").ToString();
                if (!string.IsNullOrEmpty(location))
                {
                    SoftwareInfo info = SoftwareInfo.getInstence();
                    StringBuilder strDefaultExport = new StringBuilder();
                    strDefaultExport.Append(location + "\\");

                    string productName = "";
                    // When IsProSplitFree is set, every "Pro" in the app name becomes "Free", so
                    // "X Pro" gives the folder "X Free Export".
                    if (info.IsProSplitFree)
                    {
                        productName = info.ProgramBaseInfo.AppName.ToString();
                        // String.Replace is case-sensitive and replaces all occurrences, including
                        // "Pro" inside longer words.
                        productName = productName.Replace("Pro", "Free");
                    }
                    else
                    {
                        productName = info.ProgramBaseInfo.AppName.ToString();
                    }
                    // The result keeps a trailing backslash, so callers can append file names
                    // directly.
                    strDefaultExport.Append(productName + " Export\\");

                    exportDefaultPath = strDefaultExport.ToString();
                    // Creating the folder here means a non-empty result always names an existing
                    // directory, unless it is removed later.
                    if (!Directory.Exists(exportDefaultPath))
                    {
                        Directory.CreateDirectory(exportDefaultPath);
                    }
                }
            }
            catch (Exception)
            {
                // Registry, permission or creation failures all collapse to "", which callers must
                // treat as no default.
                exportDefaultPath = "";
            }
            
            return exportDefaultPath;
        }



        #endregion

        #region OpenURL

        /// <summary>
        /// Open the Specified URL
        /// </summary>
        /// <param name="url"></param>
        public static void OpenURL_shellMethod(string url)
        {
            // Null or empty URLs are ignored without any action.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // ShellExecute's return code is not checked, so launch failures it reports
                    // without throwing pass silently.
                    ShellExecute(IntPtr.Zero, "open", url, null, null, (int)ShowWindowCommands.SW_SHOW);
                }
                catch (Exception)
                {
                    // The fallback runs only when the native call itself throws, and any exception
                    // from Process.Start reaches the caller.
                    Process.Start(url);
                }
            }

        }

        #endregion



        /// <summary>
        /// Empties FolderPath depth-first but keeps FolderPath itself; a path that doesn't exist is
        /// a no-op.
        /// </summary>
        public static void DeleteFolderFiles(string FolderPath)
        {
            if (Directory.Exists(FolderPath))
            {
                string[] files = Directory.GetFiles(FolderPath);
                if (files != null && files.Length > 0)
                {
                    foreach (string _file in files)
                    {
                        if (File.Exists(_file))
                        {
                            try
                            {
                                // Locked or read-only files are skipped silently, and the
                                // remaining files are still tried.
                                File.Delete(_file);
                            }
                            catch (Exception) { }
                        }
                    }
                }

                string[] folders = Directory.GetDirectories(FolderPath);
                if (folders != null && folders.Length > 0)
                {
                    foreach (string folder in folders)
                    {
                        // The subfolder is emptied first, because Directory.Delete without the
                        // recursive flag only removes empty folders.
                        DeleteFolderFiles(folder);
                        try
                        {
                            // If anything in the subfolder survived, this delete fails silently
                            // and the folder remains.
                            Directory.Delete(folder);
                        }
                        catch (Exception) { }
                    }
                }
            }
        }

    }
}

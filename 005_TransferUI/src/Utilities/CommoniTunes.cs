/*
 * Loads the iTunes library from its .itl file into a single shared instance. getInstence creates
 * that instance and parses the library on the first call, and parses again only when refresh is
 * true; the Library property returns the result of the last parse. When the file is missing at
 * first, an iTunesAppClass instance is obtained and the loader waits. After a successful parse,
 * that instance's CloseItunes is called. If the file is still missing, an error dialog is shown on
 * the UI thread.
 */
using iTunesAnalyze.Entity;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using TransferUI.ViewModel;
using TransferUI.View.Dialog;

namespace TransferUI.Utilities
{
    public class CommoniTunes
    {
        #region Define

        
        /// <summary>
        /// Null until a parse succeeds, and it keeps the previous result when a reload finds no
        /// file.
        /// </summary>
        private static Library _library;
        private static CommoniTunes _instence;

        #endregion


        #region Private members
        private CommoniTunes()
        {

        }
        #endregion



        #region Public method
        /// <summary>
        /// Call this before reading Library. The first call, and any call with refresh true, blocks
        /// while the file is parsed. When the file is missing, it also blocks through the waiting
        /// time and any dialog.
        /// </summary>
        public static CommoniTunes getInstence(bool refresh)
        {
            if (_instence == null)
            {
                _instence = new CommoniTunes();
                LoadiTunesLib();                
            }
            else if (refresh)
            {
                LoadiTunesLib();
            }
            return _instence;
        }
        #endregion


        #region Public propertys

        public Library Library
        {
            get
            {
                return _library;
            }
        }


        #endregion

        #region private method
        private static void LoadiTunesLib()
        {
            iTunesAppClass iTunesClass = null;

            string ApplicationFolderPath = UtilTool.GetiTunesLibraryItlFilePath();
            if (String.IsNullOrEmpty(ApplicationFolderPath) || !File.Exists(ApplicationFolderPath))
            {
                iTunesClass = iTunesAppClass.getInstence();

                int index = 0;
                // Waits at most ten rounds of 800 ms, about 8 seconds in all, while the file at
                // that path is absent.
                while (!File.Exists(ApplicationFolderPath) && index < 10)
                {
                    index++;
                    Thread.Sleep(800);
                }
            }

            if (!String.IsNullOrEmpty(ApplicationFolderPath) && File.Exists(ApplicationFolderPath))
            {
                FileInfo ItlFilePath = new FileInfo(ApplicationFolderPath);
                if (ItlFilePath.Exists)
                {
                    ParseLibrary m_iTunesDB = new ParseLibrary();
                    _library = m_iTunesDB.parse(ItlFilePath);

                    //remove the master list
                    _library.Playlists.Remove(_library.Playlists.Find(p => { return p.Master; }));


                    // iTunesClass is set only on the waiting path, so CloseItunes is called only
                    // when the file was missing on the first check.
                    if (iTunesClass != null)
                    {
                        iTunesClass.CloseItunes();
                    }
                }
                else
                {
                    ToolsHelper.SysLog.LogMessager.WriteInfo(String.Format("{0} file not exsit.", ApplicationFolderPath));
                }
            }
            else
            {
                // Invoke runs the dialog on the UI thread and blocks the loading thread until the
                // user closes the modal dialog.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(delegate()
                {
                    string desc = String.Format(LanguageResManager.GetResourceValue("MSG_COM_File_Not_Exist"), "iTunes Library.itl");
                    MessageViewModel viewModel = new MessageViewModel(desc);
                    viewModel.MinBtnVisibility = System.Windows.Visibility.Hidden;

                    TransferUI.View.Dialog.MessageView mgsView = new TransferUI.View.Dialog.MessageView();
                    TransferUI.View.MainWindow mainWindow = MainViewManager.getInstence().MainWindowObject;
                    // When the main window is not loaded, the dialog is made topmost instead of
                    // owned, so it still appears above other windows.
                    if (mainWindow != null && mainWindow.IsLoaded)
                    {
                        mgsView.Owner = mainWindow;
                    }
                    else
                    {
                        mgsView.Topmost = true;
                    }
                    mgsView.DataContext = viewModel;
                    mgsView.ShowDialog();
                }));
            }
        }
        #endregion

    }
}

/*
 * Readies the device's app list for showing: StartVerifyApp gives every app a name to show (its
 * bundle id when the device lists no display name), and the icons come from the device's
 * springboard service, opened once for a whole list (OpenAppSpringBoard, GetAppIconData,
 * CloseAppSpringBoard) or once for a single app that was just installed (ReadImportAppIconData).
 */
using System.Collections.Generic;
using IPhoneConnector;

namespace GarviVo.Applications
{
    public class VerifyAppInfo
    {
        private IPod _pod;
        private SpringBoardService _springBoard;

        public VerifyAppInfo(IPod mipod)
        {
            _pod = mipod;
        }

        public List<ApplicationEntry> StartVerifyApp(List<ApplicationEntry> appEntryList)
        {
            foreach (ApplicationEntry app in appEntryList)
            {
                if (string.IsNullOrEmpty(app.AppName))
                {
                    app.AppName = app.AppKey;
                }
            }
            return appEntryList;
        }

        /// <summary>Starts the springboard service; false when the device refuses it.</summary>
        public bool OpenAppSpringBoard()
        {
            IPhone phone = _pod.ApplicationManager != null ? _pod.ApplicationManager.IPhoneHandle : null;
            _springBoard = phone != null ? new SpringBoardService(phone) : null;
            return _springBoard != null && _springBoard.SpringBoardStatus;
        }

        /// <summary>The app's icon as PNG bytes, or null; OpenAppSpringBoard first.</summary>
        public byte[] GetAppIconData(string appKey)
        {
            return _springBoard != null ? _springBoard.GetIconPNGData(appKey) : null;
        }

        public void CloseAppSpringBoard()
        {
            if (_springBoard != null)
            {
                _springBoard.StopSpringBoardService();
                _springBoard = null;
            }
        }

        /// <summary>The icon of one app, with the service opened and closed around it.</summary>
        public byte[] ReadImportAppIconData(string appKey)
        {
            byte[] icon = OpenAppSpringBoard() ? GetAppIconData(appKey) : null;
            CloseAppSpringBoard();
            return icon;
        }
    }
}

/*
 * Reads what the app list shows beside ApplicationManager's entries: the icons of the apps, from the
 * device's springboard service. OpenAppSpringBoard opens the service for a run of GetAppIconData
 * calls and CloseAppSpringBoard ends it; ReadImportAppIconData reads one icon on its own connection
 * (an app just installed). StartVerifyApp keeps the entries that name an app (a bundle id), since
 * every job on an app addresses it by that key. A device that refuses the service gives no icons.
 */
using System.Collections.Generic;
using IPhoneConnector;

namespace GarviVo.Applications
{
    public class VerifyAppInfo
    {
        private IPod _ipod;
        private SpringBoardService _springBoard;

        public VerifyAppInfo(IPod mipod)
        {
            _ipod = mipod;
        }

        public List<ApplicationEntry> StartVerifyApp(List<ApplicationEntry> appEntryList)
        {
            return appEntryList.FindAll(entry => entry != null && !string.IsNullOrEmpty(entry.AppKey));
        }

        public bool OpenAppSpringBoard()
        {
            IPhone phone = _ipod.FileSystem.GetProvider();
            if (phone == null)
            {
                return false;
            }
            _springBoard = new SpringBoardService(phone);
            return _springBoard.ServiceStatus;
        }

        public byte[] GetAppIconData(string appKey)
        {
            return _springBoard == null ? null : _springBoard.GetIconPNGData(appKey);
        }

        public void CloseAppSpringBoard()
        {
            if (_springBoard != null)
            {
                _springBoard.StopSpringBoardService();
                _springBoard = null;
            }
        }

        public byte[] ReadImportAppIconData(string appKey)
        {
            if (!OpenAppSpringBoard())
            {
                CloseAppSpringBoard();
                return null;
            }
            byte[] icon = GetAppIconData(appKey);
            CloseAppSpringBoard();
            return icon;
        }
    }
}

/*
 * Watches for devices and keeps CIPodManager's pool in step: for each device that arrives it
 * raises OnIPodConnected (sender: a DeviceBaseInfo), creates the IPod, pools it under its key (the
 * serial number, plus DeviceBaseInfo.WIFI for a Wi-Fi connection), starts reading its media in the
 * background when asked to (IPodLoadAction.WaitJudgeIsLoad) and raises OnIPodCreatedFinished(key);
 * a device that leaves is dropped from the pool and OnIPodDisconnected is raised (sender: the key).
 * iOS devices come from IPhoneConnectionListener; disk-mode iPods from the window's drive messages.
 * A device whose IPod cannot be made raises NeedCreateXMLEvent, so that the UI asks for its device
 * info to be restored. VerifyCigSupport tells whether the hidden-path companion library is there.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using GarviVo.IPodDevice.FileSystems;
using IPhoneConnector;
using ToolsHelper.SysLog;

namespace GarviVo.CPod
{
    public delegate void NeedCreateXMLEventHandler(ref bool runHelperExe);

    public class CIPodConnect
    {
        private static CIPodConnect _instance;
        private IPodLoadAction _loadAction = IPodLoadAction.WaitJudgeIsLoad;
        private DriveChangeWindow _window;

        public event EventHandler OnIPodConnected;
        public event EventHandler OnIPodDisconnected;
        public event Action<string> OnIPodCreatedFinished;
        public event NeedCreateXMLEventHandler NeedCreateXMLEvent;

        /// <summary>Whether the library's Config.ini resource and its hidden-path companion are present (VerifyCigSupport).</summary>
        public bool IsCigSupport { get; private set; }

        private CIPodConnect()
        {
        }

        public static CIPodConnect GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CIPodConnect();
            }
            return _instance;
        }

        public static string GetKey(IPod pod)
        {
            return pod.DeviceInfo.SerialNumber + (pod.DeviceInfo.IsWifiConnection ? DeviceBaseInfo.WIFI : "");
        }

        /// <summary>Starts listening for iOS devices; each one present is reported as it is found.</summary>
        public void StartListen()
        {
            // IPhoneFileSystem learns the connected devices from the same notifications
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(IPhoneFileSystem).TypeHandle);
            IPhoneConnectionListener.DeviceConnected -= OnDeviceConnected;
            IPhoneConnectionListener.DeviceDisconnected -= OnDeviceDisconnected;
            IPhoneConnectionListener.DeviceConnected += OnDeviceConnected;
            IPhoneConnectionListener.DeviceDisconnected += OnDeviceDisconnected;
            IPhoneConnectionListener.StartListen();
        }

        public void StopListen()
        {
            IPhoneConnectionListener.DeviceConnected -= OnDeviceConnected;
            IPhoneConnectionListener.DeviceDisconnected -= OnDeviceDisconnected;
            IPhoneConnectionListener.StopListen();
            if (_window != null)
            {
                _window.ReleaseHandle();
                _window = null;
            }
        }

        /// <summary>Pools every device already present that is not pooled yet.</summary>
        public void ConnectedAllIPod(IPodLoadAction loadAction)
        {
            _loadAction = loadAction;
            foreach (IPod pod in IPod.GetAllConnectedIPods(loadAction))
            {
                if (!CIPodManager.getInstence().CheckIPodExist(GetKey(pod)))
                {
                    Connect(pod);
                }
            }
        }

        public void VerifyCigSupport()
        {
            string iniPath;
            string cigPath;
            IsCigSupport = Transfer.Util.UtilTools.InitResource(Util.GlobalTools.GetAppDataTempPath(), out iniPath, out cigPath) && File.Exists(cigPath);
        }

        /// <summary>Receives the window's drive messages, so that disk-mode iPods are found as they are plugged in.</summary>
        public void ListenForDeviceChanges(IntPtr windowHandle)
        {
            if (windowHandle != IntPtr.Zero && _window == null)
            {
                _window = new DriveChangeWindow(this);
                _window.AssignHandle(windowHandle);
            }
        }

        private void OnDeviceConnected(IPhone phone)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    Connect(new IPod(new IPhoneFileSystem(phone), _loadAction));
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    bool runHelperExe = false;
                    if (NeedCreateXMLEvent != null)
                    {
                        NeedCreateXMLEvent(ref runHelperExe);
                    }
                }
            });
        }

        private void OnDeviceDisconnected(IPhone phone)
        {
            foreach (IPod pod in CIPodManager.getInstence().GetAllCIPod() ?? new System.Collections.Generic.List<IPod>())
            {
                if (pod.iPhoneObject == phone)
                {
                    Disconnect(GetKey(pod));
                }
            }
        }

        private void Connect(IPod pod)
        {
            string key = GetKey(pod);
            if (OnIPodConnected != null)
            {
                OnIPodConnected(new DeviceBaseInfo { Serialnumber = key }, EventArgs.Empty);
            }
            CIPodManager.getInstence().AddCIPodToPool(key, pod);
            if (_loadAction == IPodLoadAction.WaitJudgeIsLoad)
            {
                new Thread(() =>
                {
                    try
                    {
                        pod.RefreshMusic();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }) { IsBackground = true, Name = "Load media of " + key }.Start();
            }
            if (OnIPodCreatedFinished != null)
            {
                OnIPodCreatedFinished(key);
            }
        }

        private void Disconnect(string key)
        {
            CIPodManager.getInstence().DestoryCIPodByKey(key);
            if (OnIPodDisconnected != null)
            {
                OnIPodDisconnected(key, EventArgs.Empty);
            }
        }

        /// <summary>Drive arrival and removal (WM_DEVICECHANGE with a volume's drive mask) of the main window.</summary>
        private class DriveChangeWindow : NativeWindow
        {
            private const int WM_DEVICECHANGE = 0x0219, DBT_DEVICEARRIVAL = 0x8000, DBT_DEVICEREMOVECOMPLETE = 0x8004, DBT_DEVTYP_VOLUME = 2;
            private readonly CIPodConnect _owner;

            public DriveChangeWindow(CIPodConnect owner)
            {
                _owner = owner;
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
                int evt = m.WParam.ToInt32();
                if (m.Msg != WM_DEVICECHANGE || (evt != DBT_DEVICEARRIVAL && evt != DBT_DEVICEREMOVECOMPLETE)
                    || System.Runtime.InteropServices.Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_VOLUME)
                {
                    return;
                }
                int mask = System.Runtime.InteropServices.Marshal.ReadInt32(m.LParam, 12);
                for (int i = 0; i < 26; i++)
                {
                    if ((mask & (1 << i)) == 0)
                    {
                        continue;
                    }
                    DeviceChangeEventArgs args = new DeviceChangeEventArgs { EventHwnd = m.HWnd, Drive = (char)('A' + i) + ":\\" };
                    try
                    {
                        if (evt == DBT_DEVICEARRIVAL)
                        {
                            args.DriveInfo = new DriveInfo(args.Drive);
                            _owner.Connect(IPod.GetiPodByDrive(args.Drive, _owner._loadAction));
                        }
                        else
                        {
                            foreach (IPod pod in CIPodManager.getInstence().GetAllCIPod() ?? new System.Collections.Generic.List<IPod>())
                            {
                                if (!pod.DeviceInfo.IsIosDevice && string.Equals(pod.FileSystem.DriveLetter, args.Drive, StringComparison.OrdinalIgnoreCase))
                                {
                                    _owner.Disconnect(GetKey(pod));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("Drive {0} is no iPod: {1}", args.Drive, ex.Message));
                    }
                }
            }
        }
    }

    /// <summary>What OnIPodConnected tells about a device before it is created.</summary>
    public class DeviceBaseInfo
    {
        /// <summary>Marks the key of a device connected over Wi-Fi.</summary>
        public const string WIFI = "_WiFi";

        public string Serialnumber { get; set; }
    }
}

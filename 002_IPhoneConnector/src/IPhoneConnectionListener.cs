using System;
using System.Collections.Generic;

namespace IPhoneConnector
{
    /// <summary>Watches the mobile-device library's notifications and reports devices as they come and go.</summary>
    public static class IPhoneConnectionListener
    {
        public delegate void FailToConnectHandler(string errorMsgKey);
        public delegate void OpenServiceFaildHandler();
        public delegate void DeviceHandler(IPhone phone);

        /// <summary>A device arrived but could not be connected; the argument is a language resource key.</summary>
        public static event FailToConnectHandler FailToConnect;
        /// <summary>The notification service could not be subscribed to (the device service is not running).</summary>
        public static event OpenServiceFaildHandler OpenServiceFaildEvent;
        public static event DeviceHandler DeviceConnected;
        public static event DeviceHandler DeviceDisconnected;

        private static DeviceNotificationCallback _callback;   // kept alive while the library holds it
        private static IntPtr _notification;
        private static readonly Dictionary<IntPtr, IPhone> _phones = new Dictionary<IntPtr, IPhone>();

        /// <summary>The devices connected now, as reported since listening began.</summary>
        public static List<IPhone> ConnectedPhones
        {
            get
            {
                lock (_phones)
                {
                    return new List<IPhone>(_phones.Values);
                }
            }
        }

        /// <summary>Subscribes to device notifications; every device already connected is reported too.</summary>
        public static bool StartListen()
        {
            if (_notification != IntPtr.Zero)
            {
                return true;
            }
            _callback = OnNotification;
            if (AppleMobileDeviceAPI.AMDeviceNotificationSubscribe(_callback, 0, 0, 0, out _notification) != 0)
            {
                _notification = IntPtr.Zero;
                if (OpenServiceFaildEvent != null)
                {
                    OpenServiceFaildEvent();
                }
                return false;
            }
            return true;
        }

        public static void StopListen()
        {
            if (_notification != IntPtr.Zero)
            {
                AppleMobileDeviceAPI.AMDeviceNotificationUnsubscribe(_notification);
                _notification = IntPtr.Zero;
                lock (_phones)
                {
                    _phones.Clear();
                }
            }
        }

        private static void OnNotification(ref AMDeviceNotificationCallbackInfo info)
        {
            IntPtr device = info.dev_ptr;
            IPhone phone;
            if (info.msg == NotificationMessage.Connected)
            {
                AppleMobileDeviceAPI.AMDeviceRetain(device);
                phone = new IPhone(device);
                if (phone.DeviceId == null)
                {
                    if (FailToConnect != null)
                    {
                        FailToConnect("Message_Connect_IPhone_Failed");
                    }
                    return;
                }
                lock (_phones)
                {
                    _phones[device] = phone;
                }
                if (DeviceConnected != null)
                {
                    DeviceConnected(phone);
                }
            }
            else if (info.msg == NotificationMessage.Disconnected)
            {
                lock (_phones)
                {
                    if (!_phones.TryGetValue(device, out phone))
                    {
                        return;
                    }
                    _phones.Remove(device);
                }
                if (DeviceDisconnected != null)
                {
                    DeviceDisconnected(phone);
                }
            }
        }
    }
}

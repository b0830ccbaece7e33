/*
 * Opens a "com.apple.mobilesync" service on an iPhone and exchanges messages over it. The
 * constructor connects, starts a session, starts the service securely, and wraps its socket in a
 * service connection stored in the inherited socket_fd; it then stops the session and disconnects.
 * MobileSyncStatus is true only when every one of these steps succeeded. SendReciveMessage sends
 * and reads through the base class's SendXMLReques and ReadXMLReply, and StopMobileSyncService
 * invalidates the started service.
 */
using System;
using System.Threading;

namespace IPhoneConnector
{
    public class MobileSyncService : BaseService
    {
        private int _service;

        private bool _mobileSyncStatus;
        public bool MobileSyncStatus
        {
            get { return _mobileSyncStatus; }
            set { _mobileSyncStatus = value; }
        }

        public MobileSyncService(IPhone iphone)
        {
            IntPtr deviceHandle = iphone.DeviceHandle;

            if (AppleMobileDeviceAPI.AMDeviceConnect(deviceHandle) == 0)
            {
                if (AppleMobileDeviceAPI.AMDeviceStartSession(deviceHandle) == 0)
                {
                    // On success, _service receives the started service's handle; a nonzero return
                    // leaves the status false.
                    int ret = AppleMobileDeviceAPI.AMDeviceSecureStartService(deviceHandle, "com.apple.mobilesync", 0, ref _service);
                    if (ret == 0)
                    {
                        int sock_fd = AppleMobileDeviceAPI.AMDServiceConnectionGetSocket(_service);
                        // The service's socket number is wrapped as a pointer, and a zero result
                        // counts as failure.
                        socket_fd = AppleMobileDeviceAPI.AMDServiceConnectionCreate(new IntPtr(sock_fd), IntPtr.Zero, IntPtr.Zero);

                        if (socket_fd != 0)
                        {
                            this.MobileSyncStatus = true;
                        }
                        else
                        {
                            this.MobileSyncStatus = false;
                        }
                    }
                    else
                    {
                        this.MobileSyncStatus = false;
                    }
                    AppleMobileDeviceAPI.AMDeviceStopSession(deviceHandle);
                }
                else
                {
                    this.MobileSyncStatus = false;
                }
                AppleMobileDeviceAPI.AMDeviceDisconnect(deviceHandle);
            }
            else
            {
                this.MobileSyncStatus = false;
            }
        }

        public bool StopMobileSyncService()
        {
            // Returns false without calling native code when setup did not complete; otherwise
            // returns true only when invalidation returns zero.
            if (MobileSyncStatus)
            {
                int result = AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_service));
                if (result == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public byte[] SendReciveMessage(string message, bool waitingReply)
        {
            byte[] replyREs = null;
            if (SendXMLReques(message))
            {
                // There is a fixed 100 ms pause between sending and reading; null is returned if
                // sending fails or waitingReply is false.
                Thread.Sleep(100);

                if (waitingReply)
                {
                    replyREs = ReadXMLReply();
                }
            }

            return replyREs;
        }
    }
}

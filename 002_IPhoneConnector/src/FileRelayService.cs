using System;
using System.Collections.Generic;
using System.IO;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    /// <summary>The com.apple.mobile.file_relay service: hands out the device's files of a source as a cpio.gz stream.</summary>
    public class FileRelayService : BaseService
    {
        private int _service;

        public bool RelayStatus { get; private set; }

        public FileRelayService(IPhone iphone)
        {
            RelayStatus = iphone.StartService("com.apple.mobile.file_relay", ref _service);
            socket_fd = _service;
        }

        /// <summary>Asks for the source (e.g. "UserDatabases") and writes the stream that follows the reply to outFile.</summary>
        public void GetFiles(string source, string outFile)
        {
            Dictionary<string, object> request = new Dictionary<string, object> { { "Sources", new object[] { source } } };
            if (!SendXMLReques(NSObject.Wrap(request).ToXmlPropertyList()))
            {
                return;
            }
            byte[] reply = ReadXMLReply();
            Dictionary<string, object> status = reply == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(reply)) as Dictionary<string, object>;
            if (status == null || !Equals(status.ContainsKey("Status") ? status["Status"] : null, "Acknowledged"))
            {
                return;
            }
            using (FileStream file = File.Create(outFile))
            {
                byte[] buffer = new byte[65536];
                int count;
                while ((count = AppleMobileDeviceAPI.AMDServiceConnectionReceive(new IntPtr(socket_fd), buffer, buffer.Length)) > 0)
                {
                    file.Write(buffer, 0, count);
                }
            }
        }

        public void StopFileRelayService()
        {
            if (RelayStatus)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_service));
                RelayStatus = false;
            }
        }
    }
}

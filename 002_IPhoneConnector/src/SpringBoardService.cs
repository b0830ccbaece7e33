using System;
using System.Collections.Generic;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    /// <summary>The com.apple.springboardservices service: the home-screen icon of an installed app as PNG bytes.</summary>
    public class SpringBoardService : BaseService
    {
        private int _service;

        public bool ServiceStatus { get; private set; }

        public SpringBoardService(IPhone iphone)
        {
            ServiceStatus = iphone.StartService("com.apple.springboardservices", ref _service);
            socket_fd = _service;
        }

        /// <summary>The PNG data of the app's icon, or null when the device gives none.</summary>
        public byte[] GetIconPNGData(string bundleId)
        {
            Dictionary<string, object> request = new Dictionary<string, object> { { "command", "getIconPNGData" }, { "bundleId", bundleId } };
            if (!ServiceStatus || !SendXMLReques(NSObject.Wrap(request).ToXmlPropertyList()))
            {
                return null;
            }
            byte[] reply = ReadXMLReply();
            Dictionary<string, object> answer = reply == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(reply)) as Dictionary<string, object>;
            return answer != null && answer.ContainsKey("pngData") ? answer["pngData"] as byte[] : null;
        }

        public void StopSpringBoardService()
        {
            if (ServiceStatus)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new IntPtr(_service));
                ServiceStatus = false;
            }
        }
    }
}

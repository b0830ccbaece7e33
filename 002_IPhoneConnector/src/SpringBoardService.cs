using System.Collections.Generic;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    /// <summary>The com.apple.springboardservices service: the home screen's icons of the applications.</summary>
    public class SpringBoardService : BaseService
    {
        private int _service;

        public bool SpringBoardStatus { get; private set; }

        public SpringBoardService(IPhone iphone)
        {
            SpringBoardStatus = iphone.StartService("com.apple.springboardservices", ref _service);
            socket_fd = _service;
        }

        /// <summary>The application's icon as PNG bytes; null when the device has none for it.</summary>
        public byte[] GetIconPNGData(string bundleId)
        {
            Dictionary<string, object> request = new Dictionary<string, object> { { "command", "getIconPNGData" }, { "bundleId", bundleId } };
            if (!SendXMLReques(NSObject.Wrap(request).ToXmlPropertyList()))
            {
                return null;
            }
            byte[] reply = ReadXMLReply();
            Dictionary<string, object> icon = reply == null ? null : AppleMobileDeviceAPI.PlistToObject(PropertyListParser.Parse(reply)) as Dictionary<string, object>;
            return icon != null && icon.ContainsKey("pngData") ? icon["pngData"] as byte[] : null;
        }

        public void StopSpringBoardService()
        {
            if (SpringBoardStatus)
            {
                AppleMobileDeviceAPI.AMDServiceConnectionInvalidate(new System.IntPtr(_service));
                SpringBoardStatus = false;
            }
        }
    }
}

/*
 * Details of an iOS device, read from its lockdown values (the IPhone's _dic: DeviceName,
 * ProductType, ProductVersion, SerialNumber, UniqueDeviceID, the disk usage figures...) and the
 * battery domain. ProductType gives the family ("iPhone3,1" -> iPhone_4) and the device type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ToolsHelper.Plist;
using GarviVo.Parsers.Artwork;
using IPhoneConnector;

namespace GarviVo.IPodDevice.FileSystems
{
    public class IPhoneDeviceInfo : IDeviceInfo
    {
        private static readonly Dictionary<string, IPodFamily> Families = new Dictionary<string, IPodFamily>();
        private readonly IPhone _phone;
        private readonly Exception _readException;
        private readonly List<SupportedArtworkFormat> _artworkFormats = new List<SupportedArtworkFormat>();

        static IPhoneDeviceInfo()
        {
            string[] table =
            {
                "iPhone1,1 iPhone", "iPhone1,2 iPhone_3G", "iPhone2,1 iPhone_3GS", "iPhone3,1 iPhone_4", "iPhone3,2 iPhone_4",
                "iPhone3,3 iPhone_4", "iPhone4,1 iPhone_4S", "iPhone5,1 iPhone_5", "iPhone5,2 iPhone_5", "iPhone5,3 iPhone_5C",
                "iPhone5,4 iPhone_5C", "iPhone6,1 iPhone_5S", "iPhone6,2 iPhone_5S", "iPod1,1 iPod_Touch_1", "iPod2,1 iPod_Touch_2",
                "iPod3,1 iPod_Touch_3", "iPod4,1 iPod_Touch_4", "iPod5,1 iPod_Touch_5", "iPad1,1 iPad_1", "iPad2,1 iPad_2",
                "iPad2,2 iPad_2", "iPad2,3 iPad_2", "iPad2,4 iPad_2", "iPad2,5 iPad_mini", "iPad2,6 iPad_mini", "iPad2,7 iPad_mini",
                "iPad3,1 The_New_iPad", "iPad3,2 The_New_iPad", "iPad3,3 The_New_iPad", "iPad3,4 iPad_4", "iPad3,5 iPad_4",
                "iPad3,6 iPad_4", "iPad4,1 iPad_Air", "iPad4,2 iPad_Air", "iPad4,3 iPad_Air", "iPad4,4 iPad_mini_2",
                "iPad4,5 iPad_mini_2", "iPad4,6 iPad_mini_2",
            };
            foreach (string entry in table)
            {
                string[] pair = entry.Split(' ');
                Families[pair[0]] = (IPodFamily)Enum.Parse(typeof(IPodFamily), pair[1]);
            }
        }

        public IPhoneDeviceInfo(IPhone phone)
        {
            _phone = phone;
            try
            {
                phone.RefreshAppUsage();
                DeviceName = Value("DeviceName");
                DeviceColor = Value("DeviceColor");
                PhoneNumber = Value("PhoneNumber");
                Version = Value("ProductVersion");
                ProType = Value("ProductType") ?? "";
                Family = Families.ContainsKey(ProType) ? Families[ProType] : IPodFamily.Unknown;
                DeviceType = ProType.StartsWith("iPad") ? DeviceTypeEnum.iPad : ProType.StartsWith("iPod") ? DeviceTypeEnum.iPodTouch : DeviceTypeEnum.iPhone;
                TotalDataAvailable = Number("TotalDataAvailable");
                TotalDataCapacity = Number("TotalDataCapacity");
                TotalDiskCapacity = Number("TotalDiskCapacity");
                TotalSystemAvailable = Number("TotalSystemAvailable");
                TotalSystemCapacity = Number("TotalSystemCapacity");
                MobileApplicationUsage = Number("MobileApplicationUsage");
                UniqueChipID = Number("UniqueChipID");
                TotalVolume = TotalDiskCapacity.ToString(CultureInfo.InvariantCulture);
                Dictionary<string, object> battery = DomainValues("com.apple.mobile.battery");
                if (battery != null)
                {
                    BarreyCharging = battery.ContainsKey("BatteryIsCharging") && true.Equals(battery["BatteryIsCharging"]);
                    CurrentCapacity = battery.ContainsKey("BatteryCurrentCapacity") ? Convert.ToInt64(battery["BatteryCurrentCapacity"]) : 0;
                }
                Dictionary<string, object> itunes = DomainValues("com.apple.mobile.iTunes");
                if (itunes != null && itunes.ContainsKey("ArtworkFormats"))
                {
                    foreach (Dictionary<string, object> format in (List<object>)itunes["ArtworkFormats"])
                    {
                        _artworkFormats.Add(new SupportedArtworkFormat(Convert.ToInt32(format["FormatId"]), Convert.ToInt32(format["RenderWidth"]), Convert.ToInt32(format["RenderHeight"])));
                    }
                }
                System.Version version;
                _isairsync = System.Version.TryParse(Version, out version) && version.Major >= 5;
            }
            catch (Exception ex)
            {
                _readException = ex;
            }
        }

        private string Value(string key)
        {
            string value;
            return _phone._dic.TryGetValue(key, out value) ? value : null;
        }

        private long Number(string key)
        {
            double value;
            return double.TryParse(Value(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? (long)value : 0;
        }

        private Dictionary<string, object> DomainValues(string domain)
        {
            string xml = _phone.CopyValueForStr(null, domain);
            return xml == null ? null : PListReadWrite.readPlist(Encoding.UTF8.GetBytes(xml)) as Dictionary<string, object>;
        }

        public override Exception ReadException { get { return _readException; } }
        public override string DeviceName { get; set; }
        public override string FirewireId { get { return Value("FirewireGUID") ?? Value("UniqueDeviceID"); } }
        public override string SerialNumber { get { return Value("SerialNumber"); } }
        public override string DeviceColor { get; set; }
        public override DeviceTypeEnum DeviceType { get; set; }
        public override string PhoneNumber { get; set; }
        public override string TotalVolume { get; set; }
        public override string SerialNumberForHashing { get { return Value("UniqueDeviceID"); } }
        public override IPodFamily Family { get; }
        public override int FamilyId { get { return (int)Family; } }
        /// <summary>The artwork formats the device lists in its iTunes lockdown domain.</summary>
        public override List<SupportedArtworkFormat> SupportedArtworkFormats { get { return _artworkFormats; } }
        public override List<SupportedArtworkFormat> SupportedPhotoFormats { get { return _artworkFormats; } }
        public override string RawDeviceDescriptor { get { return _phone.CopyValueForStr(null, null); } }
        public override string Version { get; set; }
        public override string ProType { get; set; }
        public override bool BarreyCharging { get; set; }
        public override long CurrentCapacity { get; set; }
        public override long TotalDataAvailable { get; set; }
        public override long TotalDataCapacity { get; set; }
        public override long TotalDiskCapacity { get; set; }
        public override long TotalSystemAvailable { get; set; }
        public override long TotalSystemCapacity { get; set; }
        public override long MobileApplicationUsage { get; set; }
        public override long UniqueChipID { get; set; }
        public override bool IsIosDevice { get { return true; } }
        public override bool IsSupportiPodcast { get { return true; } }
        /// <summary>iOS 5 and later take media only through the sync host (AirSync).</summary>
        public override bool IsAirSync { get { return _isairsync; } }
        public override bool IsSupportPlaylist { get { return true; } }
        public override bool IsWifiConnection { get { return _phone.ConnectType == ConnetTypeEnum.WifiConnect; } }
        /// <summary>The device's offset from UTC in seconds (lockdown TimeZoneOffsetFromUTC).</summary>
        public override long TimeZoneOffsetFromUTC { get { return Number("TimeZoneOffsetFromUTC"); } }
    }
}

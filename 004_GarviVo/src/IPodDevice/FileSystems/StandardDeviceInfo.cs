/*
 * Details of a disk-mode iPod, read from iPod_Control/Device/SysInfo ("key: value" lines:
 * ModelNumStr, pszSerialNumber, FirewireGuid, visibleBuildID) and from its drive (name and
 * capacities). The model number (e.g. "xB029", letter dropped) gives the family.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.Parsers.Artwork;

namespace GarviVo.IPodDevice.FileSystems
{
    public class StandardDeviceInfo : IDeviceInfo
    {
        private static readonly Dictionary<string, IPodFamily> Models = new Dictionary<string, IPodFamily>();
        private readonly Dictionary<string, string> _sysInfo = new Dictionary<string, string>();
        private readonly Exception _readException;
        private readonly List<SupportedArtworkFormat> _artworkFormats = new List<SupportedArtworkFormat>();

        static StandardDeviceInfo()
        {
            string[] table =
            {
                "iPod_Gen1_Gen2 8513 8541 8697 8709 8737 8740 8738 8741",
                "iPod_Gen3 8976 8946 9460 9244 8948 9245",
                "iPod_Gen4 9282 9787 9268",
                "iPod_Gen4_2 A079 A127 9829 9585 9830 9586",
                "iPod_Mini 9160 9436 9435 9437 9438 9800 9802 9804 9806 9801 9803 9805 9807",
                "iPod_Gen5 A002 A146 A003 A147 A444 A446 A448 A450",
                "iPod_Classic B029 B147 B145 B150 B562 B565 C293 C297",
                "iPod_Nano_Gen1 A350 A352 A004 A099 A005 A107",
                "iPod_Nano_Gen2 A477 A426 A428 A487 A489 A497 A725 A899",
                "iPod_Nano_Gen3 A978 A980 B249 B253 B257 B261",
                "iPod_Nano_Gen4 B480 B598 B654 B732 B735 B739 B742 B745 B748 B751 B754",
                "iPod_Nano_Gen5 C027 C031 C034 C037 C040 C046 C049 C050",
                "iPod_Nano_Gen6 C525 C526 C688 C689 C690 C691 C692 C693 C694 C695 C697 C698",
                "iPod_Nano_Gen7 D475 D476 D477 D478 D479 D480 D481",
                "iPod_Shuffle_Gen1 9724 9725",
                "iPod_Shuffle_Gen2 A546 A947 A949 A951 A953 A954 B225",
                "iPod_Shuffle_Gen3 B867 C164 C306",
                "iPod_Shuffle_Gen4 C584 C749",
            };
            foreach (string entry in table)
            {
                string[] items = entry.Split(' ');
                for (int i = 1; i < items.Length; i++)
                {
                    Models[items[i]] = (IPodFamily)Enum.Parse(typeof(IPodFamily), items[0]);
                }
            }
        }

        public StandardDeviceInfo(DriveInfo drive, string iPodControlPath)
        {
            try
            {
                foreach (string line in File.ReadAllLines(Path.Combine(Path.Combine(iPodControlPath, "Device"), "SysInfo")))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        _sysInfo[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                string model = Value("ModelNumStr");
                model = model.Length > 4 ? model.Substring(model.Length - 4) : model;
                Family = Models.ContainsKey(model) ? Models[model] : IPodFamily.Unknown;
                string build = Value("visibleBuildID");
                Version = build.Contains("(") ? build.Substring(build.IndexOf('(') + 1).TrimEnd(')', ' ') : build;
                DeviceName = string.IsNullOrEmpty(drive.VolumeLabel) ? drive.Name : drive.VolumeLabel;
                TotalDiskCapacity = TotalDataCapacity = drive.TotalSize;
                TotalDataAvailable = drive.AvailableFreeSpace;
                TotalVolume = drive.TotalSize.ToString();
            }
            catch (Exception ex)
            {
                _readException = ex;
            }
            DeviceType = DeviceTypeEnum.iPod;
            ProType = "iPod";
        }

        private string Value(string key)
        {
            string value;
            return _sysInfo.TryGetValue(key, out value) ? value : "";
        }

        public override Exception ReadException { get { return _readException; } }
        public override string DeviceName { get; set; }
        public override string FirewireId { get { return Value("FirewireGuid"); } }
        public override string SerialNumber { get { return Value("pszSerialNumber"); } }
        public override string DeviceColor { get; set; }
        public override DeviceTypeEnum DeviceType { get; set; }
        public override string PhoneNumber { get; set; }
        public override string TotalVolume { get; set; }
        /// <summary>The database hashes of these iPods are keyed on the FireWire id.</summary>
        public override string SerialNumberForHashing { get { return FirewireId; } }
        public override IPodFamily Family { get; }
        public override int FamilyId { get { return (int)Family; } }
        public override List<SupportedArtworkFormat> SupportedArtworkFormats { get { return _artworkFormats; } }
        public override List<SupportedArtworkFormat> SupportedPhotoFormats { get { return _artworkFormats; } }
        public override string RawDeviceDescriptor { get { return string.Join("\n", new List<string>(_sysInfo.Keys).ConvertAll(k => k + ": " + _sysInfo[k]).ToArray()); } }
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
        public override bool IsIosDevice { get { return false; } }
        /// <summary>The first-generation Shuffle has no podcasts.</summary>
        public override bool IsSupportiPodcast { get { return Family != IPodFamily.iPod_Shuffle_Gen1; } }
        public override bool IsAirSync { get { return false; } }
        /// <summary>Shuffles before the third generation play one list only.</summary>
        public override bool IsSupportPlaylist { get { return Family != IPodFamily.iPod_Shuffle_Gen1 && Family != IPodFamily.iPod_Shuffle_Gen2; } }
        public override bool IsWifiConnection { get { return false; } }
    }
}

using System;

namespace GarviVo.Applications
{
    public class ApplicationEntry
    { 
        public string AppName { get; set; }
        public string AppStoreID { get; set; }
        public long AppSize { get; set; }
        public long DocumentSize { get; set; }
        public byte[] AppIcon { get; set; }
        public string AppKey { get; set; }
        public string Version { get; set; }
        public string MinimumOSVersion { get; set; }
        public string DTPlatformName { get; set; }
        public string PurchaseDate { get; set; }
        public string Copyright { get; set; } 
    }
}

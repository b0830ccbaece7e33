namespace IPhoneConnector
{
    /// <summary>Store values of an application, read from its iTunesMetadata.plist.</summary>
    public class AppPlistInfo
    {
        public string AppleID { get; set; }
        public string Copyright { get; set; }
        public string PurchaseDate { get; set; }
    }
}

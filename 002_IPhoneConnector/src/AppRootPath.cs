namespace IPhoneConnector
{
    /// <summary>Where an application lives inside its container.</summary>
    public class AppRootPath
    {
        /// <summary>Name of the ".app" folder at the root of the container.</summary>
        public string AppName { get; set; }
    }
}

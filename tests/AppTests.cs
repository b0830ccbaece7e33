using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.Applications;
using GarviVo.ConfigerPlists;
using GarviVo.CPod;
using GarviVo.Transfer.AppOperate;
using IPhoneConnector;
using ToolsHelper.RegisterInfo;
using Xunit;

/// <summary>The app jobs (004 Transfer/AppOperate over ApplicationManager) on stand-in devices whose installation
/// proxy, house_arrest and springboard services serve apps.plist and the apps/ containers.</summary>
[Collection("Devices")]
public class AppTests : IDisposable
{
    static readonly ConcurrentDictionary<string, string> Created = new ConcurrentDictionary<string, string>();
    static readonly byte[] Icon = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 1, 2, 3 };

    static AppTests()
    {
        CIPodConnect.GetInstance().OnIPodCreatedFinished += key => Created[key] = key;
    }

    public AppTests()
    {
        SoftwareInfo.ProgramAppName = "TransPhone";   // as App.OnStartup sets it
        CIPodConnect.GetInstance().StartListen();
    }

    public void Dispose()
    {
        CIPodConnect.GetInstance().StopListen();
    }

    static NSDictionary Info(string id, string name, string version) => new NSDictionary
    {
        { "CFBundleIdentifier", id }, { "CFBundleDisplayName", name }, { "CFBundleVersion", version }, { "CFBundleIconFile", "Icon.png" },
        { "MinimumOSVersion", "4.0" }, { "UIDeviceFamily", new NSArray(new NSNumber(1)) },
    };

    static NSDictionary Metadata(string id, string name, string version) => new NSDictionary
    {
        { "softwareVersionBundleId", id }, { "itemName", name }, { "bundleShortVersionString", version }, { "appleId", "ann@example.com" },
    };

    /// <summary>An iOS 4 device with the given apps installed (each with a 1000-byte program and a 300-byte document),
    /// pooled and registered as the main window registers an arriving device.</summary>
    static IPod Plug(string serial, params string[] ids)
    {
        string dir = Path.Combine(StandinDevices.Root + "-staging", serial);
        Directory.CreateDirectory(Path.Combine(dir, "afc"));
        var apps = new NSDictionary();
        foreach (string id in ids)
        {
            string name = id.Substring(id.LastIndexOf('.') + 1), home = Path.Combine(dir, "apps", id), app = Path.Combine(home, name + ".app");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            File.WriteAllText(Path.Combine(app, "Info.plist"), Info(id, name, "1.0").ToXmlPropertyList());
            File.WriteAllBytes(Path.Combine(app, "Icon.png"), Icon);
            File.WriteAllBytes(Path.Combine(app, name), new byte[1000 - Icon.Length - new FileInfo(Path.Combine(app, "Info.plist")).Length]);
            File.WriteAllBytes(Path.Combine(home, "Documents", "save.dat"), new byte[300]);
            File.WriteAllText(Path.Combine(home, "iTunesMetadata.plist"), Metadata(id, name, "1.0").ToXmlPropertyList());
            apps.Add(id, Info(id, name, "1.0"));
        }
        File.WriteAllText(Path.Combine(dir, "apps.plist"), apps.ToXmlPropertyList());
        var lockdown = new NSDictionary
        {
            { "DeviceName", "Ann's iPhone" }, { "ProductType", "iPhone4,1" }, { "ProductVersion", "4.3.5" }, { "SerialNumber", serial }, { "UniqueDeviceID", "udid-" + serial },
            { "com.apple.disk_usage", new NSDictionary { { "TotalDataCapacity", 16000000000L }, { "TotalDataAvailable", 9000000000L } } },
        };
        File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        Directory.Move(dir, Path.Combine(StandinDevices.Root, serial));
        for (int i = 0; i < 100 && !Created.ContainsKey(serial); i++) Thread.Sleep(50);
        IPod pod = CIPodManager.getInstence().GetCIPodByKey(serial);
        DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(pod.DeviceInfo.SerialNumber, true);
        return pod;
    }

    static string Home(string serial, string id) => Path.Combine(StandinDevices.Root, serial, "apps", id);

    /// <summary>The job started as AppProgressViewModel starts it, confirmations answered as it answers them;
    /// the completion's figures (success, failed, rest).</summary>
    static object[] Run(AbstractProgress job)
    {
        object[] counts = null;
        var done = new ManualResetEvent(false);
        job.AppCofirmMessageEvent += (id, parms) => job.ResetThreadEvent(true);
        job.AppAllCompleteEvent += (id, parms) => { counts = parms; done.Set(); };
        job.startProgress();
        Assert.True(done.WaitOne(30000), "job did not complete");
        return counts;
    }

    /// <summary>The apps the device lists now, read through a new manager.</summary>
    static List<ApplicationEntry> Listed(IPod pod) => new ApplicationManager(pod).ParseAppList();

    [Fact]
    public void AppsAreListedWithSizesNamesStoreValuesAndIcons()
    {
        IPod pod = Plug("APP-LIST", "com.example.Chess", "com.example.Diary");
        File.Delete(Path.Combine(StandinDevices.Root, "APP-LIST", "apps.plist"));   // no display name for Diary
        var apps = new NSDictionary { { "com.example.Chess", Info("com.example.Chess", "Chess", "1.0") }, { "com.example.Diary", new NSDictionary { { "CFBundleVersion", "2.1" } } } };
        File.WriteAllText(Path.Combine(StandinDevices.Root, "APP-LIST", "apps.plist"), apps.ToXmlPropertyList());

        ApplicationManager manager = pod.ApplicationManager;
        var verify = new VerifyAppInfo(pod);
        List<ApplicationEntry> list = verify.StartVerifyApp(manager.ParseAppList()).OrderBy(a => a.AppKey).ToList();
        Assert.Equal(new[] { "Chess", "com.example.Diary" }, list.Select(a => a.AppName));
        Assert.Equal("2.1", list[1].Version);
        Assert.Equal(1000L, list[0].AppSize);
        Assert.Equal(300L + new FileInfo(Path.Combine(Home("APP-LIST", "com.example.Chess"), "iTunesMetadata.plist")).Length, list[0].DocumentSize);
        Assert.True(verify.OpenAppSpringBoard());
        Assert.Equal(Icon, verify.GetAppIconData("com.example.Chess"));
        Assert.Null(verify.GetAppIconData("com.example.None"));
        verify.CloseAppSpringBoard();
        Assert.Equal("Chess.app", manager.GetAppRootInfo("com.example.Chess").AppName);
        Assert.Equal("ann@example.com", manager.getAppPlist("com.example.Chess", "iTunesMetadata.plist", list[0]).AppStoreID);
    }

    /// <summary>An .ipa as the store hands it out: Payload/&lt;name&gt;.app with its Info.plist, and iTunesMetadata.plist.</summary>
    static string Ipa(string id, string name, string version, bool withBundleId = true, bool withMetadata = true)
    {
        string file = Path.Combine(StandinDevices.Root, name + "-" + version + ".ipa");
        NSDictionary info = Info(id, name, version);
        if (!withBundleId) info.Remove("CFBundleIdentifier");
        using (var zip = new Ionic.Zip.ZipFile())
        {
            zip.AddEntry("Payload/" + name + ".app/Info.plist", System.Text.Encoding.UTF8.GetBytes(info.ToXmlPropertyList()));
            zip.AddEntry("Payload/" + name + ".app/Icon.png", Icon);
            if (withMetadata) zip.AddEntry("iTunesMetadata.plist", System.Text.Encoding.UTF8.GetBytes(Metadata(id, name, version).ToXmlPropertyList()));
            zip.Save(file);
        }
        return file;
    }

    [Fact]
    public void IpaIsInstalledAndListedWhileOneTheDeviceRefusesFails()
    {
        IPod pod = Plug("APP-INSTALL", "com.example.Chess");
        string good = Ipa("com.example.Maps", "Maps", "3.0"), refused = Ipa("com.example.Chess", "Chess", "1.0", withBundleId: false);
        // an .ipa without iTunesMetadata.plist has no bundle id to install under: it fails on its own, the rest goes on
        string plain = Ipa("com.example.Notes", "Notes", "2.0", withMetadata: false);
        Assert.Equal(new object[] { 1, 2, 0 }, Run(new AppInstall("APP-INSTALL", new List<string> { plain, good, refused }, ArchiveTypeEnum.ARCHIVE_TYPE_IPA)));
        Assert.Equal(new[] { "com.example.Chess", "com.example.Maps" }, Listed(pod).Select(a => a.AppKey).OrderBy(k => k));

        ApplicationEntry maps = Listed(pod).Single(a => a.AppKey == "com.example.Maps");
        Assert.Equal("Maps", maps.AppName);
        Assert.Equal("3.0", maps.Version);
        Assert.True(File.Exists(Path.Combine(Home("APP-INSTALL", "com.example.Maps"), "Maps.app", "Info.plist")));
        Assert.Equal(Icon, new VerifyAppInfo(pod).ReadImportAppIconData("com.example.Maps"));
    }

    [Fact]
    public void IpaInstallIsRefusedOnceTheTrialsImportsAreUsedUp()
    {
        IPod pod = Plug("APP-QUOTA", "com.example.Chess");
        DeviceRegInfo reg = DeviceRegInfo.getInstence();
        reg.WriteIniImportNumByKey("APP-QUOTA", SoftwareInfo.getInstence().ImportNum - reg.CheckIniUsedTime("APP-QUOTA", RegKeyEnum.ImportNum));
        var job = new AppInstall("APP-QUOTA", new List<string> { Ipa("com.example.Maps", "Maps", "3.0") }, ArchiveTypeEnum.ARCHIVE_TYPE_IPA);
        var limits = new List<string>();
        job.ProductLimitShowEvent += (src, dst, type) => limits.Add(type.ToString());   // AppProgressViewModel opens the trial window

        Assert.Equal(new object[] { 0, 0, 0 }, Run(job));
        Assert.Equal(new[] { "Import" }, limits);
        Assert.Equal(new[] { "com.example.Chess" }, Listed(pod).Select(a => a.AppKey));
    }

    [Fact]
    public void UninstalledAppIsGoneFromTheListAndItsContainerRemoved()
    {
        IPod pod = Plug("APP-REMOVE", "com.example.Chess", "com.example.Diary");
        ApplicationEntry chess = Listed(pod).Single(a => a.AppKey == "com.example.Chess");
        Assert.Equal(new object[] { 1, 0, 0 }, Run(new AppRemove("APP-REMOVE", new List<ApplicationEntry> { chess })));
        Assert.Equal(new[] { "com.example.Diary" }, Listed(pod).Select(a => a.AppKey));
        Assert.False(Directory.Exists(Home("APP-REMOVE", "com.example.Chess")));
    }

    [Fact]
    public void AppIsBackedUpToAnIpaAsTheSavedSettingSays()
    {
        IPod pod = Plug("APP-BACKUP", "com.example.Chess", "com.example.Diary");
        string appsPlist = Path.Combine(StandinDevices.Root, "APP-BACKUP", "apps.plist");
        var apps = (NSDictionary)PropertyListParser.Parse(appsPlist);
        ((NSDictionary)apps["com.example.Diary"]).Remove("CFBundleDisplayName");   // listed by its bundle id
        File.WriteAllText(appsPlist, apps.ToXmlPropertyList());
        new AppConfigPlist(pod).CreateConfigFile(ArchiveTypeEnum.All, ArchiveTypeEnum.DocumentsOnly, ArchiveTypeEnum.All, true, true, false);
        ArchiveTypeEnum type = new AppConfigPlist(pod).AppExportToPCType;   // as the export command reads the setting
        string folder = Path.Combine(StandinDevices.Root + "-staging", "backup");
        Directory.CreateDirectory(folder);
        Assert.Equal(new object[] { 2, 0, 0 }, Run(new AppBackup("APP-BACKUP", new VerifyAppInfo(pod).StartVerifyApp(Listed(pod)), folder, type)));
        Assert.True(File.Exists(Path.Combine(folder, "com.example.Diary(v1.0-including docs).ipa")));

        using (var ipa = Ionic.Zip.ZipFile.Read(Path.Combine(folder, "Chess(v1.0-including docs).ipa")))
            Assert.Equal(new[] { "Container/Documents/save.dat" }, ipa.Entries.Where(e => !e.IsDirectory).Select(e => e.FileName));
        Assert.False(File.Exists(StandinDevices.Afc("APP-BACKUP", "ApplicationArchives/com.example.Chess.zip")));
    }

    [Fact]
    public void AppIsCopiedWithItsDocumentsToASecondDevice()
    {
        IPod source = Plug("APP-SOURCE", "com.example.Chess"), target = Plug("APP-TARGET", "com.example.Diary");
        File.WriteAllText(Path.Combine(Home("APP-SOURCE", "com.example.Chess"), "Documents", "game.pgn"), "1. e4 e5");
        Assert.Equal(new object[] { 1, 0, 0 }, Run(new AppBetweenPodInstall("APP-SOURCE", "APP-TARGET", Listed(source), ArchiveTypeEnum.All)));

        Assert.Equal(new[] { "com.example.Chess", "com.example.Diary" }, Listed(target).Select(a => a.AppKey).OrderBy(k => k));
        Assert.Equal("1. e4 e5", File.ReadAllText(Path.Combine(Home("APP-TARGET", "com.example.Chess"), "Documents", "game.pgn")));
        Assert.True(File.Exists(Path.Combine(Home("APP-TARGET", "com.example.Chess"), "Chess.app", "Chess")));
    }

    [Fact]
    public void AppExportedIntoITunesIsAnIpaInItsLibrary()
    {
        StandinDevices.ITunesFolder();
        IPod pod = Plug("APP-TOITUNES", "com.example.Chess");
        // as the apps page's "to iTunes" passes it: iTunes' media folder (CommonTool.ExportDefaultiTunesPath) and the saved setting
        string media = iTunesAnalyze.Util.UtilTool.GetiTunesMediaFolder();
        Assert.Equal(new object[] { false, 1, 0, 0 }, Run(new ExportAppToiTunes("APP-TOITUNES", Listed(pod), media, new AppConfigPlist(pod).AppExportToiTunesType)));

        string ipa = Directory.GetFiles(Path.Combine(media, "Mobile Applications"), "*.ipa").Single();
        var library = new iTunesAnalyze.LibraryAnalyze.ParseLibrary().parse(new FileInfo(iTunesAnalyze.Util.UtilTool.GetiTunesLibraryItlFilePath()));
        Assert.Equal(ipa.Replace('\\', '/'), library.Tracks.Single(t => t.AppKey == "com.example.Chess").Location);
    }
}

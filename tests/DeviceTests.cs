using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Claunia.PropertyList;
using IPhoneConnector;
using Xunit;

/// <summary>The device layer (002) against the mobile-device stand-in: device folders under a temp root.</summary>
[Collection("Devices")]
public class DeviceTests
{
    static readonly string Root = StandinDevices.Root;
    static readonly ConcurrentDictionary<string, IPhone> Connected = new ConcurrentDictionary<string, IPhone>();
    static readonly ConcurrentDictionary<string, IPhone> Gone = new ConcurrentDictionary<string, IPhone>();

    static DeviceTests()
    {
        IPhoneConnectionListener.DeviceConnected += p => Connected[p.DeviceId] = p;
        IPhoneConnectionListener.DeviceDisconnected += p => Gone[p.DeviceId] = p;
    }

    public DeviceTests()
    {
        Assert.True(IPhoneConnectionListener.StartListen());
    }

    static T WaitFor<T>(ConcurrentDictionary<string, T> seen, string udid)
    {
        T value;
        for (int i = 0; i < 100 && !seen.TryGetValue(udid, out value); i++) Thread.Sleep(50);
        Assert.True(seen.TryGetValue(udid, out value), udid + " not reported");
        return value;
    }

    static IPhone Plug(string udid, bool rootFs = false)
    {
        string dir = Path.Combine(Root + "-staging", udid);
        Directory.CreateDirectory(Path.Combine(dir, "afc"));
        if (rootFs) Directory.CreateDirectory(Path.Combine(dir, "afc2", "private", "var"));
        var lockdown = new NSDictionary
        {
            { "DeviceName", "Test Phone" }, { "ProductType", "iPhone4,1" }, { "ProductVersion", "4.3.5" }, { "UniqueDeviceID", udid },
            { "com.apple.disk_usage", new NSDictionary { { "TotalDataCapacity", 16000000000L }, { "MobileApplicationUsage", 123456L } } },
            { "com.apple.mobile.data_sync", new NSDictionary { { "Contacts", new NSDictionary { { "DeviceAnchor", "a & <b>" } } } } },
            { "com.apple.mobile.wireless_lockdown", new NSDictionary { { "EnableWifiConnections", false } } },
        };
        File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        Directory.Move(dir, Path.Combine(Root, udid));   // appears whole
        return WaitFor(Connected, udid);
    }

    static string Afc(string udid, string path) => Path.Combine(Root, udid, "afc", path);

    [Fact]
    public void DeviceFolderIsReportedWhenItAppearsAndWhenItGoes()
    {
        IPhone phone = Plug("dev-arrive");
        Assert.Equal(ConnetTypeEnum.USBConnect, phone.ConnectType);
        Assert.Null(phone.JailbreakIPhone);
        Directory.Delete(Path.Combine(Root, "dev-arrive"), true);
        Assert.Same(phone, WaitFor(Gone, "dev-arrive"));
        Assert.False(phone.ItemExists("/"));
    }

    [Fact]
    public void LockdownValuesAreReadAndWifiSyncIsSet()
    {
        IPhone phone = Plug("dev-lockdown");
        Assert.Equal("iPhone4,1", phone._dic["ProductType"]);
        Assert.Equal(123456L, long.Parse(phone._dic["MobileApplicationUsage"]));
        var sync = (NSDictionary)PropertyListParser.Parse(Encoding.UTF8.GetBytes(phone.CopyValueForStr(null, "com.apple.mobile.data_sync")));
        Assert.Equal("a & <b>", ((NSDictionary)sync["Contacts"])["DeviceAnchor"].ToString());
        Assert.True(phone.SupportWifi);
        Assert.False(phone.WifiState);
        phone.EnableWifi(true);
        Assert.True(phone.WifiState);
        Assert.Contains("<true/>", phone.CopyValueForStr("EnableWifiConnections", "com.apple.mobile.wireless_lockdown"));
        Assert.Null(phone.CopyValueForStr("NoSuchKey", null));
    }

    [Fact]
    public void DirectoryIsListedWithEachFilter()
    {
        IPhone phone = Plug("dev-list", rootFs: true);
        Directory.CreateDirectory(Afc("dev-list", "DCIM/100APPLE"));
        File.WriteAllBytes(Afc("dev-list", "DCIM/a.jpg"), new byte[7]);
        Func<DirectoryItems, string> names = f => string.Join(",", phone.GetItemsInDirectory("/DCIM", f).Select(i => i.Name).OrderBy(n => n));
        Assert.Equal("100APPLE,a.jpg", names(DirectoryItems.All));
        Assert.Equal("a.jpg", names(DirectoryItems.Files));
        Assert.Equal("100APPLE", names(DirectoryItems.Folders));
        IPhoneFileInfo folder = phone.GetItemsInDirectory("/DCIM/").Single(i => i.Type == FileType.Directory);
        Assert.Equal("/DCIM/100APPLE", folder.Path);
        Assert.Equal("private", phone.JailbreakIPhone.GetItemsInDirectory("/").Single().Name);
    }

    [Fact]
    public void FileIsCopiedStatedReadRenamedAndDeleted()
    {
        IPhone phone = Plug("dev-files");
        string local = Path.GetTempFileName();
        byte[] data = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(local, data);
        phone.CreateDirectory("/Recordings/Sub");
        phone.CopyFileToDevice(local, "/Recordings/a.m4a");
        IPhoneFileInfo info = phone.GetFileInfo("/Recordings/a.m4a");
        Assert.Equal(FileType.File, info.Type);
        Assert.Equal(data.Length, info.Size);
        Assert.True(info.LastEdited / 1000000000L > 1000000000L);
        using (var file = new IPhoneFile(phone, "/Recordings/a.m4a", OpenMode.Read))
        {
            Assert.Equal(0, file._openState);
            Assert.Equal(data.Length, file.Length);
            file.Seek(150000, SeekOrigin.Begin);
            byte[] tail = new byte[60000];
            Assert.Equal(50000, file.Read(tail, 0, tail.Length));
            Assert.Equal(data.Skip(150000), tail.Take(50000));
        }
        phone.Rename("/Recordings/a.m4a", "/Recordings/Sub/b.m4a");
        Assert.False(phone.ItemExists("/Recordings/a.m4a"));
        phone.CopyFileFromDevice("/Recordings/Sub/b.m4a", local);
        Assert.Equal(data, File.ReadAllBytes(local));
        phone.DeleteItem("/Recordings");
        Assert.False(Directory.Exists(Afc("dev-files", "Recordings")));
    }

    [Fact]
    public void MissingPathsAndRefusedServicesTakeTheFailurePaths()
    {
        IPhone phone = Plug("dev-missing");
        IPhoneFileInfo info = phone.GetFileInfo("/Books/none.epub");
        Assert.Equal(FileType.None, info.Type);
        Assert.Equal("none.epub", info.Name);
        Assert.Equal(0, info.LastEdited);
        Assert.Empty(phone.GetItemsInDirectory("/Books", DirectoryItems.All));
        Assert.NotEqual(0, new IPhoneFile(phone, "/Books/none.epub", OpenMode.Read)._openState);
        Assert.Throws<IOException>(() => phone.DeleteFile("/Books/none.epub"));
        Assert.Null(phone.CheckAppDirExsit("com.example.app", "/"));
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.CPod;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using GarviVo.Transfer.AppOperate;
using ToolsHelper.RegisterInfo;
using Xunit;

/// <summary>Connecting devices (004): the mobile-device stand-in's device folders (DeviceTests' root) and a disk-mode iPod folder.</summary>
[Collection("Devices")]
public class DeviceConnectTests : IDisposable
{
    static readonly ConcurrentDictionary<string, string> Created = new ConcurrentDictionary<string, string>(), Gone = new ConcurrentDictionary<string, string>();
    static readonly string Root;

    static DeviceConnectTests()
    {
        Root = StandinDevices.Root;
        CIPodConnect conn = CIPodConnect.GetInstance();
        conn.OnIPodCreatedFinished += key => Created[key] = key;
        conn.OnIPodDisconnected += (key, e) => Gone[(string)key] = (string)key;
    }

    public DeviceConnectTests()
    {
        CIPodConnect.GetInstance().StartListen();
    }

    /// <summary>Stops creating IPods, so the other classes' devices are left to them.</summary>
    public void Dispose()
    {
        CIPodConnect.GetInstance().StopListen();
    }

    static bool Wait(ConcurrentDictionary<string, string> seen, string key)
    {
        for (int i = 0; i < 100 && !seen.ContainsKey(key); i++) Thread.Sleep(50);
        return seen.ContainsKey(key);
    }

    static IPod Plug(string serial)
    {
        string dir = Path.Combine(Root + "-staging", serial);
        Directory.CreateDirectory(Path.Combine(dir, "afc"));
        var lockdown = new NSDictionary
        {
            { "DeviceName", "Ann's iPhone" }, { "ProductType", "iPhone4,1" }, { "ProductVersion", "4.3.5" },
            { "SerialNumber", serial }, { "UniqueDeviceID", "udid-" + serial },
            { "com.apple.disk_usage", new NSDictionary { { "TotalDataCapacity", 16000000000L }, { "TotalDataAvailable", 9000000000L } } },
        };
        File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        Directory.Move(dir, Path.Combine(Root, serial));
        Assert.True(Wait(Created, serial), serial + " not created");
        return CIPodManager.getInstence().GetCIPodByKey(serial);
    }

    [Fact]
    public void ArrivingDeviceIsPooledBySerialDescribedAndDroppedWhenRemoved()
    {
        IPod pod = Plug("SER-ARRIVE");
        Assert.Equal("Ann's iPhone", pod.DeviceInfo.DeviceName);
        Assert.Equal(IPodFamily.iPhone_4S, pod.DeviceInfo.Family);
        Assert.Equal(DeviceTypeEnum.iPhone, pod.DeviceInfo.DeviceType);
        Assert.Equal("4.3.5", pod.DeviceInfo.Version);
        Assert.False(pod.DeviceInfo.IsAirSync);
        Assert.Equal(16000000000L, pod.DeviceInfo.TotalDataCapacity);
        Assert.Equal(9000000000L, pod.DeviceInfo.TotalDataAvailable);
        Directory.Delete(Path.Combine(Root, "SER-ARRIVE"), true);
        Assert.True(Wait(Gone, "SER-ARRIVE"));
        Assert.Null(CIPodManager.getInstence().GetCIPodByKey("SER-ARRIVE"));
    }

    [Fact]
    public void PooledDeviceIsRemovedByAnUntrimmedKey()
    {
        IPod pod = Plug("SER-TRIM");
        CIPodManager.getInstence().DestoryCIPodByKey(" SER-TRIM ");
        Assert.False(CIPodManager.getInstence().CheckIPodExist("SER-TRIM"));
    }

    [Fact]
    public void FilesAreCopiedToAndFromTheDeviceChunkByChunk()
    {
        DeviceFileSystem fs = Plug("SER-COPY").FileSystem;
        string local = Path.GetTempFileName();
        byte[] data = Enumerable.Range(0, 300000).Select(i => (byte)(i * 13)).ToArray();
        File.WriteAllBytes(local, data);
        long copied = 0, calls = 0;
        fs.FileCopyProgress += (total, done, chunk) => { Assert.Equal(data.Length, total); copied += chunk; calls++; Assert.Equal(copied, done); };
        Assert.True(fs.CreateDirectory("/iTunes_Control/Music/F00"));
        fs.CopyFileToDevice(local, fs.IPodControlPath + "\\Music\\F00\\a.mp3");
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(Root, "SER-COPY", "afc", "iTunes_Control", "Music", "F00", "a.mp3")));
        Assert.True(calls > 1);
        Assert.Equal(data.Length, copied);
        Assert.True(fs.FileExists("iTunes_Control/Music"));
        copied = 0;
        fs.CopyFileFromDevice("/iTunes_Control/Music/F00/a.mp3", local);
        Assert.Equal(data, File.ReadAllBytes(local));
        Assert.Equal(data.Length, copied);
    }

    [Fact]
    public void DiskModeIPodIsFoundByItsDriveAndOtherDrivesAreRefused()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ipod-" + Guid.NewGuid().ToString("N")), drive = folder + "-drive";
        Directory.CreateDirectory(Path.Combine(folder, "iPod_Control", "iTunes"));
        Directory.CreateDirectory(Path.Combine(folder, "iPod_Control", "Device"));
        File.WriteAllText(Path.Combine(folder, "iPod_Control", "Device", "SysInfo"), "ModelNumStr: xB029\npszSerialNumber: 8K1234\nvisibleBuildID: 0x02218000 (2.0.1)\n");
        Directory.CreateDirectory(drive);
        Process.Start("mount", "--bind " + folder + " " + drive).WaitForExit();   // the folder mounted stands in for the drive
        try
        {
            IPod pod = IPod.GetiPodByDrive(drive, IPodLoadAction.NoSync);
            Assert.Equal(IPodFamily.iPod_Classic, pod.DeviceInfo.Family);
            Assert.Equal("8K1234", pod.DeviceInfo.SerialNumber);
            Assert.True(pod.FileSystem.DirectoryExists(pod.FileSystem.ITunesFolderPath));
            Assert.Throws<InvalidIPodDriveException>(() => IPod.GetiPodByDrive(Path.GetTempPath(), IPodLoadAction.NoSync));
        }
        finally
        {
            Process.Start("umount", drive).WaitForExit();
        }
    }

    [Fact]
    public void AnAppTheSourceDeviceLacksEndsAsFailedWhenCopied()
    {
        SoftwareInfo.ProgramAppName = "TransPhone";
        foreach (string serial in new[] { "SER-APPSRC", "SER-APPDST" })
            DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(Plug(serial).DeviceInfo.SerialNumber, true);   // as the main window registers a device
        object[] counts = null;
        var done = new ManualResetEvent(false);
        var job = new AppBetweenPodInstall("SER-APPSRC", "SER-APPDST", new System.Collections.Generic.List<GarviVo.Applications.ApplicationEntry>
            { new GarviVo.Applications.ApplicationEntry { AppName = "Notes+", AppKey = "com.example.notes" } }, IPhoneConnector.ArchiveTypeEnum.ApplicationOnly);
        job.AppAllCompleteEvent += (id, parms) => { counts = parms; done.Set(); };
        job.startProgress();
        Assert.True(done.WaitOne(20000));
        Assert.Equal(new object[] { 0, 1, 0 }, counts);
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.Transfer;
using Xunit;

/// <summary>iOS 5+ sync (004 AirSync over IPod's message loop) against the sync-host stand-in (stubs/airtraffic).</summary>
[Collection("Devices")]
public class AirSyncTests
{
    public AirSyncTests()
    {
        IPhoneConnector.IPhoneConnectionListener.StartListen();
    }

    [Fact]
    public void RefreshRunsTheHandshakeAndWritesTheRevisionsSyncPlist()
    {
        ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName = "TransPhone"; // as App.OnStartup sets it
        string root = StandinDevices.Root, udid = "ios5-airsync";
        string dir = Path.Combine(root + "-staging", udid), itunes = Path.Combine(dir, "afc", "iTunes_Control", "iTunes");
        Directory.CreateDirectory(itunes);
        File.WriteAllBytes(Path.Combine(itunes, "iTunesCDB"), StandinDevices.EmptyCdb());
        var lockdown = new NSDictionary { { "DeviceName", "Sync Phone" }, { "ProductType", "iPhone4,1" }, { "ProductVersion", "5.1.1" }, { "UniqueDeviceID", udid },
            { "com.apple.disk_usage", new NSDictionary { { "TotalDataCapacity", 16000000000L }, { "TotalDataAvailable", 8000000000L } } } };
        File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        Directory.Move(dir, Path.Combine(root, udid));
        IPod pod = null;
        for (int i = 0; i < 100 && pod == null; i++, Thread.Sleep(50))
            pod = IPod.GetAllConnectedIPods(IPodLoadAction.NoSync).FirstOrDefault(p => p.iPhoneObject.DeviceId == udid);
        pod.WaitForMusicDBReady();
        Assert.True(pod.DeviceInfo.IsAirSync);

        var finished = new ManualResetEventSlim();
        var sync = new AirSync(pod, SyncCtrType.Refresh);
        sync.SyncFinishedEvent += finished.Set;
        try
        {
            sync.StartSync();
            Assert.True(finished.Wait(10000), "no SyncFinished");
            var plist = (NSDictionary)PropertyListParser.Parse(Path.Combine(root, udid, "afc", "iTunes_Control", "Sync", "Media", "Sync_00000001.plist"));
            Assert.Equal(1L, ((NSNumber)plist["revision"]).ToLong());
        }
        finally
        {
            Directory.Delete(Path.Combine(root, udid), true); // the device leaves: the host reports ConnectionInvalid
        }
        Assert.True(pod.ListenAthThread.Join(5000), "sync session still open");
    }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.CPod;
using GarviVo.Transfer;
using Xunit;

/// <summary>iOS 5+ sync (004 AirSync over IPod's message loop) against the sync-host stand-in (stubs/airtraffic).</summary>
[Collection("Devices")]
public class AirSyncTests
{
    public AirSyncTests()
    {
        ToolsHelper.RegisterInfo.SoftwareInfo.ProgramAppName = "TransPhone"; // as App.OnStartup sets it
        IPhoneConnector.IPhoneConnectionListener.StartListen();
    }

    /// <summary>An iPhone 4S at iOS 5.1.1 arrives, its media is read and it is pooled under its serial number, as CIPodConnect pools it.</summary>
    static IPod PlugAirSync(string udid)
    {
        IPod pod = StandinDevices.PlugPod(udid, "iPhone4,1", "5.1.1", files: dir =>
        {
            string path = Path.Combine(dir, "lockdown.plist");
            var lockdown = (NSDictionary)PropertyListParser.Parse(path);
            lockdown["SerialNumber"] = new NSString(udid);
            File.WriteAllText(path, lockdown.ToXmlPropertyList());
        });
        Assert.True(pod.DeviceInfo.IsAirSync);
        CIPodManager.getInstence().AddCIPodToPool(CIPodConnect.GetKey(pod), pod);
        return pod;
    }

    /// <summary>Saves the database as a playlist edit does (AbstractProcedure.SaveDataChange) and waits for the device's SyncFinished.</summary>
    static void SaveThroughAirSync(IPod pod)
    {
        var finished = new ManualResetEventSlim();
        var sync = new AirSync(pod, SyncCtrType.Other);
        sync.SyncFinishedEvent += finished.Set;
        sync.StartSync();
        Assert.True(finished.Wait(10000), "no SyncFinished");
    }

    [Fact]
    public void TwoSessionsInARowBothFinishEachTimeTheDeviceIsConnectedAgain()
    {
        IPod pod = PlugAirSync("ios5-twice");
        for (int round = 0; round < 8; round++)
        {
            SaveThroughAirSync(pod); // opens the host connection: the device's first message is SyncAllowed
            SaveThroughAirSync(pod); // the same connection, already allowed
            pod.ManualStopIOS5Service();
            Assert.True(pod.ListenAthThread.Join(5000), "sync session still open");
        }
    }

    [Fact]
    public void RefreshRunsTheHandshakeAndWritesTheRevisionsSyncPlist()
    {
        string root = StandinDevices.Root, udid = "ios5-airsync";
        IPod pod = PlugAirSync(udid);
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

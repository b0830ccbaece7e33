using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.CommonEnum;
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.MediaOperate;
using GarviVo.Transfer.MediaTrans;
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

    /// <summary>An iPhone 3GS at iOS 5.1.1 (its database needs no Apple checksum, so the host's own writer saves it too) arrives,
    /// its media is read and it is pooled under its serial number, as CIPodConnect pools it.</summary>
    static IPod PlugAirSync(string udid, bool passcodeLocked = false)
    {
        IPod pod = StandinDevices.PlugPod(udid, "iPhone2,1", "5.1.1", files: dir =>
        {
            string path = Path.Combine(dir, "lockdown.plist");
            var lockdown = (NSDictionary)PropertyListParser.Parse(path);
            lockdown["SerialNumber"] = new NSString(udid);
            lockdown["PasswordProtected"] = new NSNumber(passcodeLocked);
            File.WriteAllText(path, lockdown.ToXmlPropertyList());
        });
        Assert.True(pod.DeviceInfo.IsAirSync);
        CIPodManager.getInstence().AddCIPodToPool(CIPodConnect.GetKey(pod), pod);
        ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(pod.DeviceInfo.SerialNumber, true); // MainWindowViewModel.RegisterDevice
        return pod;
    }

    static readonly string Pc = Path.Combine(Path.GetTempPath(), "airsync-pc-" + Guid.NewGuid().ToString("N")), ConvertCache = Path.Combine(Pc, "convert");

    /// <summary>A 3-second tone made by ffmpeg, with the title tag given.</summary>
    static string Tone(string name, string title)
    {
        Directory.CreateDirectory(ConvertCache); // the program's settings name an existing folder
        string path = Path.Combine(Pc, name);
        Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -y -f lavfi -i sine=duration=3 -metadata title=" + title + " \"" + path + "\"") { UseShellExecute = false }).WaitForExit();
        return path;
    }

    /// <summary>The operations of the sync plists the host left on the device, oldest first.</summary>
    static NSDictionary[] SyncOperations(string udid)
    {
        string folder = StandinDevices.Afc(udid, "iTunes_Control/Sync/Media");
        return Directory.GetFiles(folder, "Sync_*.plist").OrderBy(f => f)
            .SelectMany(f => ((NSArray)((NSDictionary)PropertyListParser.Parse(f))["operations"]).Cast<NSDictionary>()).ToArray();
    }

    static object[] Run(AbstractProgress job) => StandinDevices.Run(job, seconds: 30);

    /// <summary>A playlist edit or a delete, run until it reports completion, with no error raised.</summary>
    static void Run(AbstractProcedure procedure) => Assert.Empty(StandinDevices.Run(procedure, seconds: 30));

    static List<TrackImportEntity> Files(params string[] paths) =>
        paths.Select(f => new TrackImportEntity() { FilePath = f, IsVideo = false, MediaTypeInt = 0 }).ToList();

    [Fact]
    public void Mp3ImportedThroughAirSyncIsSentAndListedWhenTheDatabaseIsReadAgain()
    {
        string udid = "ios5-import";
        PlugAirSync(udid);
        var trial = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
        int imported = trial.CheckIniUsedTime(udid, ToolsHelper.RegisterInfo.RegKeyEnum.ImportNum);
        var job = new AirSyncImporter(udid, Files(Tone("sunrise.mp3", "Sunrise")), Nodes.Category_Music, ConvertCache);
        Assert.Equal("1", Run(job)[0]);
        Assert.Equal(imported + 1, trial.CheckIniUsedTime(udid, ToolsHelper.RegisterInfo.RegKeyEnum.ImportNum)); // the trial counts it

        Track track = StandinDevices.Reload(udid).Tracks.Single(t => t.Title == "Sunrise");
        Assert.Equal(MediaType.Audio, track.MediaType);
        Assert.StartsWith("iTunes_Control/Music/F", track.FilePath);
        Assert.Equal(new FileInfo(Path.Combine(Pc, "sunrise.mp3")).Length, new FileInfo(StandinDevices.Afc(udid, track.FilePath)).Length);
        NSDictionary insert = SyncOperations(udid).Single(o => o["operation"].ToString() == "insert_track");
        Assert.Equal(track.DBId, ((NSNumber)insert["pid"]).ToLong());
        Assert.Equal("Sunrise", ((NSDictionary)insert["item"])["title"].ToString());
    }

    [Fact]
    public void DeletedTrackAndAPlaylistCreatedThenEmptiedReachTheDevice()
    {
        string udid = "ios5-edit";
        IPod pod = PlugAirSync(udid);
        Assert.Equal("1", Run(new AirSyncImporter(udid, Files(Tone("gone.mp3", "Gone")), Nodes.Category_Music, ConvertCache))[0]);
        Run(new AddPlaylist(udid, "Road")); // the + button names the playlist, Add and Add to playlist fill it, Delete empties it
        Playlist road = pod.Playlists.GetPlaylistByName("Road");
        Assert.Equal("1", Run(new AirSyncImporter(udid, Files(Tone("keep.mp3", "Keep")), Nodes.SummaryShow, road.Id, ConvertCache))[0]);
        Track keep = pod.Tracks.Single(t => t.Title == "Keep"), gone = pod.Tracks.Single(t => t.Title == "Gone");
        Run(new AddTrackToList(udid, new List<Track> { gone }, road.Id));
        Run(new RemoveTrackFromList(udid, new List<Track> { keep, gone }, road.Id));
        Run(new DeleteTrack(udid, new List<Track> { gone }, Nodes.Category_Applications)); // Delete, from the music list, whose name ConvertNodesEnumByName turns into this node

        string[] kept = File.ReadAllLines(Path.Combine(StandinDevices.Root, udid, "airtraffic.log"));
        Assert.Contains("delete_track " + gone.DBId, kept);
        NSArray[] roadItems = SyncOperations(udid).Where(o => o["operation"].ToString() == "update_playlist" && ((NSNumber)o["pid"]).ToLong() == road.Id)
            .Select(o => (NSArray)o["items"]).ToArray();
        Assert.Equal(new[] { 0, 1, 2, 0, 0 }, roadItems.Select(a => a.Count));
        IPod device = StandinDevices.Reload(udid);
        Assert.Equal(new[] { "Keep" }, device.Tracks.Select(t => t.Title));
        Assert.Empty(device.Playlists.GetPlaylistByName("Road").Tracks);
        Assert.False(File.Exists(StandinDevices.Afc(udid, gone.FilePath)));
    }

    [Fact]
    public void PhotoFolderSyncedThroughPhotoSyncNamesItsPhotosAndAnAlbumToTheDevice()
    {
        string udid = "ios5-photos", cache = Path.Combine(Pc, "PhotoLibrary.plist");
        IPod pod = PlugAirSync(udid);
        // The caller's library of a photo folder: its album, then one entry per photo.
        var updates = new NSArray(new NSDictionary { { "albumName", "My Pictures" }, { "itemType", "Album" }, { "subclass", 5 }, { "uuid", "00000000-0000-0000-0000-000000000064" }, { "albumKey", 0 } },
            new NSDictionary { { "itemType", "Photo" }, { "uuid", "00000000-0000-0000-0000-000000000061" }, { "path", Path.Combine(Pc, "IMG_0001.JPG") } },
            new NSDictionary { { "itemType", "Photo" }, { "uuid", "00000000-0000-0000-0000-000000000062" }, { "path", Path.Combine(Pc, "IMG_0002.JPG") } });
        PropertyListParser.SaveAsBinary(new NSDictionary { { "libraryKind", "Folder" }, { "libraryUUID", Guid.NewGuid().ToString() }, { "updates", updates } }, new FileInfo(cache));

        var finished = new ManualResetEventSlim();
        var sync = new PhotoSync(pod, cache, Pc);
        sync.SyncFinishedEvent += finished.Set;
        sync.StartSyncPhotoData();
        Assert.True(finished.Wait(10000), "no SyncFinished");

        var sent = (NSDictionary)PropertyListParser.Parse(StandinDevices.Afc(udid, "Photos/Sync/PhotoLibrary.plist"));
        NSDictionary album = ((NSArray)sent["updates"]).Cast<NSDictionary>().Last();
        Assert.Equal("New Album", album["albumName"].ToString());
        Assert.Equal("00000000-0000-0000-0000-000000000065", album["uuid"].ToString());
        // PhotoSync sends no photo file: each photo the device asks for is refused.
        string[] kept = File.ReadAllLines(Path.Combine(StandinDevices.Root, udid, "airtraffic.log"));
        Assert.Equal(new[] { "FileError Photo 00000000-0000-0000-0000-000000000061 0", "FileError Photo 00000000-0000-0000-0000-000000000062 0" },
            kept.Where(l => l.StartsWith("FileError")));
    }

    [Fact]
    public void ImportOntoADeviceThatRefusesToSyncEndsWithTheFileFailed()
    {
        string udid = "ios5-locked";
        PlugAirSync(udid, passcodeLocked: true);
        object[] result = Run(new AirSyncImporter(udid, Files(Tone("refused.mp3", "Refused")), Nodes.Category_Music, ConvertCache));
        Assert.Equal(new object[] { "0", "0", "1" }, result.Take(3));
        Assert.Contains(ResultSingleton.getInstence().ResultInfoList, r => r.ProgressEventName == "Refused.mp3" && r.ReasonText == "MSG_TranResult_Failed_Unknown_Erorr");
        Assert.Contains("SyncFailed 0", File.ReadAllLines(Path.Combine(StandinDevices.Root, udid, "airtraffic.log")));
        Assert.DoesNotContain(StandinDevices.Reload(udid).Tracks, t => t.Title == "Refused");
    }

    [Fact]
    public void VoiceMemoImportedThroughAirSyncIsListedAsAVoiceMemo()
    {
        string udid = "ios5-memo";
        PlugAirSync(udid);
        var job = new AirSyncImporter(udid, Files(Tone("memo.m4a", "Meeting")), Nodes.Category_VoiceMemos, ConvertCache);
        Assert.Equal("1", Run(job)[0]);

        Track memo = StandinDevices.Reload(udid).Tracks.Single(t => t.Title == "Meeting");
        Assert.Equal(MediaType.Voice, memo.MediaType);
        Assert.True(File.Exists(StandinDevices.Afc(udid, memo.FilePath)));
        Assert.Equal((long)MediaType.Voice, ((NSNumber)((NSDictionary)SyncOperations(udid).Single()["item"])["media_type"]).ToLong());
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
        for (int i = 0; i < 100 && IPhoneConnector.IPhoneConnectionListener.ConnectedPhones.Any(p => p.DeviceId == udid); i++) Thread.Sleep(50); // gone for the next test
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.CommonEnum;
using GarviVo.Transfer.MediaOperate;
using GarviVo.Transfer.MediaTrans;
using IPhoneConnector;
using Xunit;

/// <summary>The devices folder the mobile-device stand-in serves. The stand-in reads MOBILEDEVICE_STANDIN_ROOT
/// once a process, so one folder serves the whole run, shared by the classes of the "Devices" collection,
/// which run one after another.</summary>
public class StandinDevices : IDisposable
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N"));

    static StandinDevices()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(Root + "-staging");
        Environment.SetEnvironmentVariable("MOBILEDEVICE_STANDIN_ROOT", Root);
        IPhoneConnectionListener.DeviceConnected += p => Connected[p.DeviceId] = p;
    }

    public static readonly ConcurrentDictionary<string, IPhone> Connected = new ConcurrentDictionary<string, IPhone>();

    public static string Afc(string udid, string path) => Path.Combine(Root, udid, "afc", path);

    /// <summary>A device at iOS 3-4: an empty iTunesCDB (tracks, master playlist) and the iOS 4 SQLite files, the
    /// lockdown values, then the device appears and its database is read. Call IPhoneConnectionListener.StartListen first.</summary>
    public static IPod PlugPod(string udid, string productType = "iPhone2,1", string version = "4.3.5", byte[] cdb = null, Action<string> files = null)
    {
        string dir = Path.Combine(Root + "-staging", udid), itunes = Path.Combine(dir, "afc", "iTunes_Control", "iTunes");
        Directory.CreateDirectory(Path.Combine(itunes, "iTunes Library.itlp"));
        File.WriteAllBytes(Path.Combine(itunes, "iTunesCDB"), cdb ?? EmptyCdb());
        Sql(Path.Combine(itunes, "iTunes Library.itlp", "Library.itdb"),
            "create table item (pid integer primary key, media_kind, date_modified, year, is_compilation, remember_bookmark, total_time_ms, track_number, track_count, disc_number, disc_count, genre_id, album_pid, artist_pid, composer_pid, title, artist, album, album_artist, composer, sort_title, sort_artist, sort_album, comment);" +
            "create table genre_map (id, genre); create table item_artist (pid, name, sort_name, artwork_album_pid); create table album_artist (pid, kind, name, sort_name, artwork_status, artwork_album_pid);" +
            "create table album (pid, kind, name, sort_name, artist_pid, artwork_status, artwork_item_pid); create table composer (pid, name, sort_name); create table location_kind_map (id, kind);" +
            "create table sort_map (x); create table item_to_container (item_pid); create table avformat_info (item_pid); create table video_characteristics (item_pid); create table video_info (item_pid)");
        Sql(Path.Combine(itunes, "iTunes Library.itlp", "Locations.itdb"), "create table base_location (id, path); create table location (item_pid, sub_id, base_location_id, location_type, location, extension, kind_id, date_created, file_size)");
        Sql(Path.Combine(itunes, "iTunes Library.itlp", "Dynamic.itdb"), "create table item_stats (item_pid, date_played, play_count_user, user_rating)");
        var lockdown = new NSDictionary { { "DeviceName", "Test Phone" }, { "ProductType", productType }, { "ProductVersion", version }, { "UniqueDeviceID", udid },
            { "com.apple.disk_usage", new NSDictionary { { "TotalDataCapacity", 16000000000L }, { "TotalDataAvailable", 8000000000L } } },
            { "com.apple.mobile.iTunes", new NSDictionary { { "ArtworkFormats", new NSArray(new NSDictionary { { "FormatId", 3001 }, { "RenderWidth", 8 }, { "RenderHeight", 8 } }) } } } };
        File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        files?.Invoke(dir);
        Directory.Move(dir, Path.Combine(Root, udid));
        for (int i = 0; i < 100 && !Connected.ContainsKey(udid); i++) Thread.Sleep(50);
        return Reload(udid);
    }

    /// <summary>The device's database read again, as a new IPod (a device leaving meanwhile comes without its values).</summary>
    public static IPod Reload(string udid)
    {
        IPod pod = IPod.GetAllConnectedIPods(IPodLoadAction.NoSync).Single(p => p.DeviceInfo?.SerialNumber == udid || p.iPhoneObject?.DeviceId == udid);
        pod.WaitForMusicDBReady();
        return pod;
    }

    /// <summary>The iTunes stand-in's library where the program looks on a PC: the user's Music/iTunes folder
    /// (My Music moved into the test folder through the XDG user-dirs file that build.sh's XDG_CONFIG_HOME holds).</summary>
    public static string ITunesFolder()
    {
        File.WriteAllText(Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "user-dirs.dirs"), "XDG_MUSIC_DIR=\"" + Path.Combine(Root, "Music") + "\"\n");
        string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes");
        Environment.SetEnvironmentVariable("ITUNES_STANDIN_LIBRARY", folder);
        iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence().ReleaseCom();   // an iTunes started on another library before is let go
        iTunesAnalyze.LibraryWriteData.iTunesAppClass.getInstence();   // iTunes starts and keeps its library
        return folder;
    }

    /// <summary>Runs a transfer and answers it as ProgressViewModel does (Stop and Confrim prompts taken as OK, conversion end
    /// released); the parameters of its result event: success, exist, failed, ignored.</summary>
    public static object[] Run(AbstractProgress job, List<string> messages = null, int seconds = 120)
    {
        object[] counts = null;
        var done = new ManualResetEvent(false);
        job.ProgressPopupEvent += (m, level, p) => { if (level == ErrorLevelEnum.Stop || level == ErrorLevelEnum.Confrim) { job.IsDo = true; job.detailCollectedEvent.Set(); } };
        job.AllEncodeFinishedEvent += (m, p) => job.detailCollectedEvent.Set();
        job.FileProgressCompleteEvent += (m, close, p) => { messages?.Add(m); counts = p; done.Set(); };
        job.startProgress();
        Assert.True(done.WaitOne(seconds * 1000), job.GetType().Name + " did not complete");
        return counts;
    }

    /// <summary>Runs a playlist edit or a delete and answers it as ProcedureViewModel does; the error message ids it raised.</summary>
    public static List<string> Run(AbstractProcedure job, List<int> removed = null, int seconds = 20)
    {
        var errors = new List<string>();
        var done = new ManualResetEvent(false);
        job.ProcedureErrorEvent += (m, p) => errors.Add(m);
        job.ProcedureCompeleteEvent += (m, p) => done.Set();
        job.RemoveCollectionEvent += id => removed?.Add(id);
        job.StartProcedure();
        Assert.True(done.WaitOne(seconds * 1000), job.GetType().Name + " did not complete");
        return errors;
    }

    public static object Sql(string file, string sql)
    {
        object result;
        using (var c = new SQLiteConnection("Data Source=" + file + ";Version=3;"))
        {
            c.Open();
            using (var cmd = new SQLiteCommand(sql, c)) result = cmd.ExecuteScalar();
        }
        SQLiteConnection.ClearAllPools();
        return result;
    }

    /// <summary>An iTunesCDB with no tracks and the master playlist only, the way a freshly restored device holds it.</summary>
    public static byte[] EmptyCdb()
    {
        byte[] master = Record("mhyp", 0x6C, 0x6C);
        master[20] = 1;
        byte[] tracks = Record("mhsd", 0x60, 0x60 + 0x5C, Record("mhlt", 0x5C, 0));
        BitConverter.GetBytes(1).CopyTo(tracks, 12);
        byte[] lists = Record("mhsd", 0x60, 0x60 + 0x5C + 0x6C, Record("mhlp", 0x5C, 1, master));
        BitConverter.GetBytes(2).CopyTo(lists, 12);
        byte[] head = Record("mhbd", 0xBC, 0xBC + tracks.Length + lists.Length);
        BitConverter.GetBytes(2).CopyTo(head, 20);
        return head.Concat(Ionic.Zlib.ZlibStream.CompressBuffer(tracks.Concat(lists).ToArray())).ToArray();
    }

    static byte[] Record(string id, int headerSize, int third, params byte[][] children)
    {
        byte[] head = new byte[headerSize];
        System.Text.Encoding.ASCII.GetBytes(id).CopyTo(head, 0);
        BitConverter.GetBytes(headerSize).CopyTo(head, 4);
        BitConverter.GetBytes(third).CopyTo(head, 8);
        return head.Concat(children.SelectMany(c => c)).ToArray();
    }

    /// <summary>Stops the stand-in's poll thread, or the test domain cannot unload.</summary>
    public void Dispose()
    {
        IPhoneConnectionListener.StopListen();
        Directory.Delete(Root, true);
        Directory.Delete(Root + "-staging", true);
    }
}

[CollectionDefinition("Devices")]
public class DevicesCollection : ICollectionFixture<StandinDevices>
{
}

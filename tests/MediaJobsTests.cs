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
using GarviVo.Converter.DeviceConfig;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Plist;
using GarviVo.Transfer.MediaOperate;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer.MediaTrans;
using IPhoneConnector;
using iTunesAnalyze.LibraryAnalyze;
using iTunesAnalyze.LibraryWriteData;
using iTunesAnalyze.Util;
using ToolsHelper.RegisterInfo;
using Xunit;

/// <summary>The media and playlist jobs of 004 (Transfer/MediaTrans, Transfer/MediaOperate), started with the
/// arguments 005's view models pass, on stand-in devices at iOS 4.x; each change is checked after the device's
/// database is read again.</summary>
[Collection("Devices")]
public class MediaJobsTests
{
    static readonly string Root = StandinDevices.Root;

    public MediaJobsTests()
    {
        IPhoneConnectionListener.StartListen();
        SoftwareInfo.ProgramAppName = "TransPhone"; // as App.OnStartup sets it
    }

    /// <summary>A device that arrives and is pooled by its serial and registered, as CIPodConnect and MainWindowViewModel do.</summary>
    static IPod Plug(string serial, string productType = "iPhone2,1")
    {
        IPod pod = StandinDevices.PlugPod(serial, productType, files: dir =>
        {
            var lockdown = (NSDictionary)PropertyListParser.Parse(Path.Combine(dir, "lockdown.plist"));
            lockdown["SerialNumber"] = new NSString(serial);
            File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        });
        CIPodManager.getInstence().AddCIPodToPool(serial, pod);
        DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(serial, true);
        return pod;
    }

    static string Tone(string name, string ext, int seconds = 3)
    {
        string file = Path.Combine(Root, name + ext);
        Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -y -f lavfi -i sine=duration=" + seconds + " -metadata title=\"" + name + "\" \"" + file + "\"") { UseShellExecute = false }).WaitForExit();
        return file;
    }

    /// <summary>A track put on the device the way the importers do it, saved.</summary>
    static Track Put(IPod pod, string title, MediaType kind, string ext = ".mp3", bool audio = false)
    {
        string file = Path.Combine(Root, title + ext);
        if (audio) Tone(title, ext); else File.WriteAllBytes(file, new byte[1000]);
        Track track = pod.Tracks.Add(new NewTrack { FilePath = file, Title = title, Length = 30000, DBMediaType = kind }, false, 1000);
        pod.FileSystem.CopyFileToDevice(file, Path.Combine(pod.FileSystem.DriveLetter, track.FilePath));
        pod.SaveChanges();
        return track;
    }

    static List<string> Run(AbstractProcedure job, List<int> removed = null) => StandinDevices.Run(job, removed);

    static int[] Run(AbstractProgress job, List<string> messages = null) => StandinDevices.Run(job, messages).Select(c => int.Parse(c.ToString())).ToArray();

    [Fact]
    public void RefreshedSummaryShowsTheDeviceAsItIsNow()
    {
        IPod pod = Plug("JOB-REFRESH");
        Put(StandinDevices.Reload("JOB-REFRESH"), "Synced Elsewhere", MediaType.Audio);   // the device changed since it was read
        string lockdownFile = Path.Combine(Root, "JOB-REFRESH", "lockdown.plist");
        var lockdown = (NSDictionary)PropertyListParser.Parse(lockdownFile);
        ((NSDictionary)lockdown["com.apple.disk_usage"])["TotalDataAvailable"] = new NSNumber(7000000000L);
        File.WriteAllText(lockdownFile, lockdown.ToXmlPropertyList());

        // as the summary page's reload does it (DeviceInfoViewModel.LoadDeviceCapacityDetail)
        pod.RefreshDeviceInfo();
        pod.RefreshMusic();
        pod.EndSync();
        Assert.Equal(7000000000L, pod.DeviceInfo.TotalDataAvailable);
        Assert.Equal(new[] { "Synced Elsewhere" }, pod.Tracks.Select(t => t.Title));
    }

    [Fact]
    public void SongsImportedOntoAnIPhone4AreListedAndTheWavIsConverted()
    {
        IPod pod = Plug("JOB-IMPORT", "iPhone3,1");
        Assert.True(pod.DeviceInfo.NeedHashABChkSum);
        var files = new[] { Tone("Plain", ".mp3"), Tone("Wave", ".wav") }.Select(f => new TrackImportEntity { FilePath = f }).ToList();
        Assert.Equal(new[] { 2, 0, 0, 0 }, Run(new FileImporter("JOB-IMPORT", files, Nodes.Category_Music, Path.Combine(Root, "convert"))));

        IPod again = StandinDevices.Reload("JOB-IMPORT");
        Assert.Equal(new[] { "Plain", "Wave" }, again.Tracks.Select(t => t.Title).OrderBy(t => t));
        Assert.All(again.Tracks, t => Assert.True(t.FileIsExist));
        Assert.NotEqual(".wav", Path.GetExtension(again.Tracks.Single(t => t.Title == "Wave").FilePath));
        // the Locations.itdb signature block: a stand-in signature of HashAB's 57 bytes, then the SHA-1s
        long cbk = new FileInfo(StandinDevices.Afc("JOB-IMPORT", "iTunes_Control/iTunes/iTunes Library.itlp/Locations.itdb.cbk")).Length;
        Assert.Equal(0, (cbk - 57) % 20);
    }

    [Fact]
    public void SongImportedAfterTheAudioSettingIsSavedIsConvertedToIt()
    {
        IPod pod = Plug("JOB-SETTING");
        // as the setting page saves "MP3, low quality" (SettingViewModel.SetConfigInfo)
        new ConfigPlist(pod).CreateConfigFile(GarviVo.Converter.MediaEntity.MediaFormatEnum.MPEG4, true, GarviVo.Converter.MediaEntity.MediaFormatEnum.MP, GarviVo.Converter.MediaEntity.QualityTypeEnum.LowQuality);
        var files = new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Setting Wave", ".wav") } };
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new FileImporter("JOB-SETTING", files, Nodes.Category_Music, Path.Combine(Root, "convert"))));

        Track song = StandinDevices.Reload("JOB-SETTING").Tracks.Single();
        Assert.Equal(".mp3", Path.GetExtension(song.FilePath));
        Assert.True(File.Exists(StandinDevices.Afc("JOB-SETTING", song.FilePath)));
    }

    [Fact]
    public void ImportIsRefusedOnceTheTrialsImportsAreUsedUp()
    {
        Plug("JOB-QUOTA");
        DeviceRegInfo reg = DeviceRegInfo.getInstence();
        reg.WriteIniImportNumByKey("JOB-QUOTA", SoftwareInfo.getInstence().ImportNum - reg.CheckIniUsedTime("JOB-QUOTA", RegKeyEnum.ImportNum));
        var files = new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Over Quota", ".mp3") } };
        var job = new FileImporter("JOB-QUOTA", files, Nodes.Category_Music, Path.Combine(Root, "convert"));
        var limits = new List<string>();
        job.ProductLimitShowEvent += (src, dst, type) => limits.Add(type.ToString());   // ProgressViewModel opens the trial window

        Assert.Equal(new[] { 0, 0, 0, 0 }, Run(job));
        Assert.Equal(new[] { "Import" }, limits);
        Assert.Empty(StandinDevices.Reload("JOB-QUOTA").Tracks);
    }

    [Fact]
    public void RingtoneImportedBesideAnotherKeepsBothInTheRingtoneList()
    {
        IPod pod = Plug("JOB-RINGTONE");
        Track old = Put(pod, "Bell", MediaType.Ringtone, ".m4r");
        RingtongPlist.WriteRingtongPlist(StandinDevices.Afc("JOB-RINGTONE", "iTunes_Control/iTunes/Ringtones.plist"), new List<Track> { old });
        var files = new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Chime", ".mp3", 50) } };
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new FileImporter("JOB-RINGTONE", files, Nodes.Category_Ringtone, Path.Combine(Root, "convert"))));

        IPod again = StandinDevices.Reload("JOB-RINGTONE");
        Track chime = again.Tracks.Single(t => t.Title == "Chime");
        Assert.Equal(MediaType.Ringtone, chime.MediaType);
        var rings = (NSDictionary)((NSDictionary)PropertyListParser.Parse(StandinDevices.Afc("JOB-RINGTONE", "iTunes_Control/iTunes/Ringtones.plist")))["Ringtones"];
        Assert.Equal(new[] { old.FilePath, chime.FilePath }.Select(Path.GetFileName).OrderBy(n => n), rings.Keys.OrderBy(n => n));
    }

    [Fact]
    public void RingtoneImportedAfterTheRingtoneSettingIsSavedIsCutToIt()
    {
        IPod pod = Plug("JOB-RINGCUT");
        new RingtoneConfigPlist(pod).CreateConfigFile(5, RingtoneSizeEnum.Sec25, false);   // as the ringtone prompt's OK saves it
        var files = new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Short Chime", ".mp3", 50) } };
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new FileImporter("JOB-RINGCUT", files, Nodes.Category_Ringtone, Path.Combine(Root, "convert"))));

        Track chime = StandinDevices.Reload("JOB-RINGCUT").Tracks.Single();
        Assert.Equal(MediaType.Ringtone, chime.MediaType);
        Assert.InRange(chime.Length.MilliSeconds, 24500u, 25500u);
    }

    [Fact]
    public void PlaylistCreatedRenamedFilledEmptiedAndDeleted()
    {
        IPod pod = Plug("JOB-PLAYLIST");
        Track onDevice = Put(pod, "Already There", MediaType.Audio);

        Assert.Empty(Run(new AddPlaylist("JOB-PLAYLIST", "Road")));
        Playlist road = StandinDevices.Reload("JOB-PLAYLIST").Playlists.GetPlaylistByName("Road");
        Assert.True(road.IsUserDefinedPlaylist);
        long id = road.Id;

        Assert.Empty(Run(new RenamePlaylist("JOB-PLAYLIST", "Trip", id)));
        Assert.Equal("Trip", StandinDevices.Reload("JOB-PLAYLIST").Playlists.GetPlaylistById(id).Name);

        Assert.Empty(Run(new AddTrackToList("JOB-PLAYLIST", new List<Track> { onDevice }, id)));
        string song = Tone("From PC", ".mp3");
        var files = new List<TrackImportEntity> { new TrackImportEntity { FilePath = song, IsVideo = false, MediaTypeInt = 0 } };
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new FileImporter("JOB-PLAYLIST", files, Nodes.SummaryShow, id, Root)));
        IPod again = StandinDevices.Reload("JOB-PLAYLIST");
        List<Track> tracks = again.Playlists.GetPlaylistById(id).Tracks;
        Assert.Equal(new[] { "Already There", "From PC" }, tracks.Select(t => t.Title));
        Assert.True(File.Exists(StandinDevices.Afc("JOB-PLAYLIST", tracks[1].FilePath)));

        var removed = new List<int>();
        tracks = pod.Playlists.GetPlaylistById(id).Tracks; // the pooled device's, which the list shows
        Assert.Empty(Run(new RemoveTrackFromList("JOB-PLAYLIST", tracks, id), removed));
        Assert.Equal(tracks.Select(t => t.Id), removed);
        again = StandinDevices.Reload("JOB-PLAYLIST");
        Assert.Empty(again.Playlists.GetPlaylistById(id).Tracks);
        Assert.Equal(2, again.Tracks.Count);

        Assert.Empty(Run(new DeletePlaylist("JOB-PLAYLIST", new List<long> { id })));
        Assert.Null(StandinDevices.Reload("JOB-PLAYLIST").Playlists.GetPlaylistById(id));
    }

    [Fact]
    public void DeletedTracksLeaveTheDeviceTheirPlaylistsAndTheRingtoneAndBookLists()
    {
        IPod pod = Plug("JOB-DELETE");
        Track song = Put(pod, "Song", MediaType.Audio), keepTone = Put(pod, "Bell", MediaType.Ringtone, ".m4r"), goneTone = Put(pod, "Buzz", MediaType.Ringtone, ".m4r");
        pod.Playlists.Add("Mine").AddTrack(song);
        // an EPUB book: an unzipped folder under Books/ and its entry in Books.plist, beside a book without a Persistent ID
        Track book = pod.Tracks.Add(new NewTrack { FilePath = Path.Combine(Root, "Tale.epub"), Title = "Tale", DBMediaType = MediaType.Books, BookFileName = "12345678.epub" }, false, 0);
        Directory.CreateDirectory(StandinDevices.Afc("JOB-DELETE", "Books/12345678.epub/OEBPS"));
        File.WriteAllText(StandinDevices.Afc("JOB-DELETE", "Books/12345678.epub/OEBPS/page.xhtml"), "<html/>");
        var books = new NSDictionary { { "Books", new NSArray(new NSDictionary { { "Name", "Tale" }, { "Persistent ID", book.DBId.ToString("X") }, { "Path", "12345678.epub" } },
            new NSDictionary { { "Name", "Other" }, { "Persistent ID", "ABC" }, { "Path", "other.pdf" } }, new NSDictionary { { "Name", "Bought" }, { "Path", "bought.epub" } }) } };
        File.WriteAllText(StandinDevices.Afc("JOB-DELETE", "Books/Books.plist"), books.ToXmlPropertyList());
        pod.SaveChanges();

        var removed = new List<int>();
        // from the ringtone list, with a song and a book among the selection: the node does not decide what is deleted
        Assert.Empty(Run(new DeleteTrack("JOB-DELETE", new List<Track> { song, goneTone, book }, Nodes.Category_Ringtone), removed));
        Assert.Equal(new[] { song.Id, goneTone.Id, book.Id }, removed);

        IPod again = StandinDevices.Reload("JOB-DELETE");
        Assert.Equal(new[] { "Bell" }, again.Tracks.Select(t => t.Title));
        Assert.Empty(again.Playlists.GetPlaylistByName("Mine").Tracks);
        Assert.False(File.Exists(StandinDevices.Afc("JOB-DELETE", song.FilePath)));
        Assert.False(File.Exists(StandinDevices.Afc("JOB-DELETE", goneTone.FilePath)));
        var rings = (NSDictionary)((NSDictionary)PropertyListParser.Parse(StandinDevices.Afc("JOB-DELETE", "iTunes_Control/iTunes/Ringtones.plist")))["Ringtones"];
        Assert.Equal(new[] { Path.GetFileName(keepTone.FilePath) }, rings.Keys);
        Assert.False(Directory.Exists(StandinDevices.Afc("JOB-DELETE", "Books/12345678.epub")));
        var left = (NSArray)((NSDictionary)PropertyListParser.Parse(StandinDevices.Afc("JOB-DELETE", "Books/Books.plist")))["Books"];
        Assert.Equal(new[] { "Other", "Bought" }, left.Select(b => ((NSDictionary)b)["Name"].ToString()));
    }

    [Fact]
    public void TracksExportedToAFolderAreTheDeviceFilesAndCountAgainstTheTrial()
    {
        IPod pod = Plug("JOB-TOPC");
        Track one = Put(pod, "First Song", MediaType.Audio, ".mp3", true), two = Put(pod, "Second Song", MediaType.Audio, ".mp3", true);
        int exported = DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TOPC", RegKeyEnum.ExportNum);
        string folder = Path.Combine(Root, "to-pc");
        Directory.CreateDirectory(folder);

        Assert.Equal(new[] { 2, 0, 0, 0 }, Run(new FileExporter("JOB-TOPC", new List<Track> { one, two }, folder)));
        foreach (Track track in new[] { one, two })
            Assert.Equal(File.ReadAllBytes(StandinDevices.Afc("JOB-TOPC", track.FilePath)), File.ReadAllBytes(Path.Combine(folder, track.Title + ".mp3")));
        Assert.Equal(exported + 2, DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TOPC", RegKeyEnum.ExportNum));
    }

    [Fact]
    public void ExportCancelledAtItsFirstFileLeavesTheRestCancelledAndCountsOnlyThatFile()
    {
        IPod pod = Plug("JOB-CANCEL-EXPORT");
        List<Track> tracks = new[] { "One", "Two", "Three" }.Select(t => Put(pod, t, MediaType.Audio)).ToList();
        int exported = DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-CANCEL-EXPORT", RegKeyEnum.ExportNum);
        string folder = Path.Combine(Root, "cancelled");
        Directory.CreateDirectory(folder);
        var job = new FileExporter("JOB-CANCEL-EXPORT", tracks, folder);
        // the progress window's close button answered Yes while the first file is copied (ProgressViewModel.CloseProgressWindow)
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Copying_File") job.SyncCancel(); };

        Assert.Equal(new[] { 1, 0, 0, 2 }, Run(job));
        Assert.Equal(new[] { "One.mp3" }, Directory.GetFiles(folder).Select(Path.GetFileName));
        Assert.Equal(exported + 1, DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-CANCEL-EXPORT", RegKeyEnum.ExportNum));
    }

    [Fact]
    public void TracksCopiedToASecondDeviceAreListedThereAndCountOnBothDevices()
    {
        IPod source = Plug("JOB-TODEV-SRC"), target = Plug("JOB-TODEV-DST", "iPhone3,1");
        Track song = Put(source, "Travelling Song", MediaType.Audio, ".mp3", true);
        int exported = DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TODEV-SRC", RegKeyEnum.ExportNum);
        int imported = DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TODEV-DST", RegKeyEnum.ImportNum);

        // as the music page's "to device" passes it (GetToNodes)
        Assert.Equal(new[] { 1, 0, 0, 0, 0 }, Run(new BetweenDevices("JOB-TODEV-SRC", "JOB-TODEV-DST", new List<Track> { song }, Nodes.Category_Music)));
        Track copied = StandinDevices.Reload("JOB-TODEV-DST").Tracks.Single();
        Assert.Equal("Travelling Song", copied.Title);
        Assert.Equal(File.ReadAllBytes(StandinDevices.Afc("JOB-TODEV-SRC", song.FilePath)), File.ReadAllBytes(StandinDevices.Afc("JOB-TODEV-DST", copied.FilePath)));
        Assert.Equal(exported + 1, DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TODEV-SRC", RegKeyEnum.ExportNum));
        Assert.Equal(imported + 1, DeviceRegInfo.getInstence().CheckIniUsedTime("JOB-TODEV-DST", RegKeyEnum.ImportNum));

        // the artwork step's local copy of an MP4 (MediaFileWrapper) keeps the boxes after a uuid box and a 64-bit mdat
        string m4a = Path.Combine(Root, "Boxed.m4a");
        Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -y -f lavfi -i sine=duration=1 -metadata title=Boxed -c:a aac \"" + m4a + "\"") { UseShellExecute = false }).WaitForExit();
        byte[] plain = File.ReadAllBytes(m4a);
        Func<long, int, byte[]> bigEndian = (v, n) => BitConverter.GetBytes(v).Take(n).Reverse().ToArray();
        int mdat = 0;
        while (System.Text.Encoding.ASCII.GetString(plain, mdat + 4, 4) != "mdat") mdat += (int)BitConverter.ToUInt32(plain.Skip(mdat).Take(4).Reverse().ToArray(), 0);
        long mdatSize = BitConverter.ToUInt32(plain.Skip(mdat).Take(4).Reverse().ToArray(), 0);
        File.WriteAllBytes(StandinDevices.Afc("JOB-TODEV-SRC", "Boxed.m4a"), plain.Take(mdat)
            .Concat(bigEndian(28, 4)).Concat(System.Text.Encoding.ASCII.GetBytes("uuid")).Concat(new byte[20])
            .Concat(bigEndian(1, 4)).Concat(System.Text.Encoding.ASCII.GetBytes("mdat")).Concat(bigEndian(mdatSize + 8, 8)).Concat(plain.Skip(mdat + 8)).ToArray());
        // its copies of the MP4 and of an MP3, made over longer files left at their places, end as their sources end
        foreach (string name in new[] { "Boxed.m4a", song.FilePath })
        {
            string local = Path.Combine(Root, "local" + Path.GetExtension(name));
            File.WriteAllBytes(local, new byte[1 << 20]);
            GarviVo.Transfer.Util.MediaTag.MediaFileWrapper.WrapperFileToLocal(source.FileSystem.GetProvider(), Path.Combine(source.FileSystem.DriveLetter, name), local);
            byte[] device = File.ReadAllBytes(StandinDevices.Afc("JOB-TODEV-SRC", name)), copy = File.ReadAllBytes(local);
            Assert.Equal(device.Skip(device.Length - 128), copy.Skip(copy.Length - 128));
        }
        Assert.Equal("Boxed", TagLib.File.Create(Path.Combine(Root, "local.m4a")).Tag.Title);

        // cancelled while its first song is copied: the second one does not stay listed on the target
        var job = new BetweenDevices("JOB-TODEV-SRC", "JOB-TODEV-DST", new[] { "Second Song", "Third Song" }.Select(t => Put(source, t, MediaType.Audio, ".mp3", true)).ToList(), Nodes.Category_Music);
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Copying_File") job.SyncCancel(); };
        Assert.Equal(new[] { 1, 0, 0, 0, 1 }, Run(job));
        Assert.Equal(new[] { "Second Song", "Travelling Song" }, StandinDevices.Reload("JOB-TODEV-DST").Tracks.Select(t => t.Title).OrderBy(t => t));

        // cancelled while its second song is analysed: neither song stays in the pooled target
        job = new BetweenDevices("JOB-TODEV-SRC", "JOB-TODEV-DST", new[] { "Fourth Song", "Fifth Song" }.Select(t => Put(source, t, MediaType.Audio)).ToList(), Nodes.Category_Music);
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Analyzing_File_With_Name" && (string)p[0] == "Fifth Song.mp3") job.SyncCancel(); };
        Run(job);
        Assert.Equal(new[] { "Second Song", "Travelling Song" }, CIPodManager.getInstence().GetCIPodByKey("JOB-TODEV-DST").Tracks.Select(t => t.Title).OrderBy(t => t));
    }

    [Fact]
    public void TracksExportedIntoITunesAreInItsLibraryFile()
    {
        string itunes = StandinDevices.ITunesFolder();
        IPod pod = Plug("JOB-TOITUNES");
        Track one = Put(pod, "First Song", MediaType.Audio, ".mp3", true), two = Put(pod, "Second Song", MediaType.Audio, ".mp3", true);
        Assert.Equal(Path.Combine(itunes, "iTunes Library.itl"), UtilTool.GetiTunesLibraryItlFilePath().Replace('\\', '/'));

        // songs, playlists, already there
        Assert.Equal(new[] { 2, 0, 0 }, Run(new iTunesLibExporter("JOB-TOITUNES", new List<Track> { one, two }, UtilTool.GetiTunesMediaFolder())));
        Library library = new ParseLibrary().parse(new FileInfo(UtilTool.GetiTunesLibraryItlFilePath()));
        Assert.Equal(new[] { "First Song", "Second Song" }, library.Tracks.Select(t => t.Name).Where(n => n.EndsWith(" Song")).OrderBy(n => n));
        Assert.All(library.Tracks, t => Assert.True(File.Exists(t.Location)));
    }

    [Fact]
    public void ITunesLibraryItemsGoToAFolderAndToADeviceAndAnUnknownDeviceEndsInTheResult()
    {
        string itunes = StandinDevices.ITunesFolder();
        int added = 0;
        List<UnitFileEntity> done;
        iTunesAppClass.getInstence().ImportFilesToLibrary(new List<UnitFileEntity> { new UnitFileEntity { FileaPth = Tone("Library Tune", ".mp3"), TrackName = "Library Tune" } }, false, ref added, out done, DateTime.Now.AddMinutes(-1));
        // as the iTunes page loads the library (CommoniTunes)
        Library library = new ParseLibrary().parse(new FileInfo(UtilTool.GetiTunesLibraryItlFilePath()));
        List<iTunesAnalyze.Entity.Track> picked = library.Tracks.Where(t => t.Name == "Library Tune").ToList();

        string folder = Path.Combine(Root, "from-itunes");
        Directory.CreateDirectory(folder);
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new iTunesFileExporter(picked, folder, true)));
        string exported = Directory.GetFiles(folder, "*.mp3", SearchOption.AllDirectories).Single();
        Assert.Equal(File.ReadAllBytes(picked[0].Location), File.ReadAllBytes(exported));
        // a folder where the song's file would go: the copy fails, and is counted failed
        string blocked = Path.Combine(Root, "from-itunes-blocked");
        Directory.CreateDirectory(Path.Combine(blocked, exported.Substring(folder.Length + 1)));
        Assert.Equal(new[] { 0, 0, 1, 0 }, Run(new iTunesFileExporter(picked, blocked, true)));

        Plug("JOB-FROMITUNES");
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new iTunesToDevice("JOB-FROMITUNES", picked, null, false, Path.Combine(Root, "convert"))));
        Track onDevice = StandinDevices.Reload("JOB-FROMITUNES").Tracks.Single();
        Assert.Equal("Library Tune", onDevice.Title);
        Assert.True(onDevice.FileIsExist);

        // a library H.264 clip, which a 3GS takes only converted: the converted file is what lands on it, once
        string clip = Path.Combine(Root, "Library Clip.mp4");
        Process.Start(new ProcessStartInfo("ffmpeg", "-v quiet -y -f lavfi -i testsrc=duration=1:size=320x240 -c:v libx264 \"" + clip + "\"") { UseShellExecute = false }).WaitForExit();
        iTunesAppClass.getInstence().ImportFilesToLibrary(new List<UnitFileEntity> { new UnitFileEntity { FileaPth = clip, TrackName = "Library Clip" } }, false, ref added, out done, DateTime.Now.AddMinutes(-1));
        picked = new ParseLibrary().parse(new FileInfo(UtilTool.GetiTunesLibraryItlFilePath())).Tracks.Where(t => t.Name.StartsWith("Library ")).ToList();
        Plug("JOB-CONVERT");
        Assert.Equal(new[] { 2, 0, 0, 0 }, Run(new iTunesToDevice("JOB-CONVERT", picked, null, false, Path.Combine(Root, "convert"))));
        List<Track> landed = StandinDevices.Reload("JOB-CONVERT").Tracks.OrderBy(t => t.Title).ToList();
        Assert.Equal(new[] { "Library Clip", "Library Tune" }, landed.Select(t => t.Title));
        Assert.All(landed, t => Assert.True(File.Exists(StandinDevices.Afc("JOB-CONVERT", t.FilePath))));
        Assert.NotEqual(File.ReadAllBytes(clip), File.ReadAllBytes(StandinDevices.Afc("JOB-CONVERT", landed[0].FilePath)));

        var messages = new List<string>();
        var refused = new iTunesToDevice("NO-SUCH-DEVICE", picked, null, false, Path.Combine(Root, "convert"));
        Assert.Equal(new[] { 0, 0, 0, 0 }, Run(refused, messages));
        Assert.Equal(new[] { "MSG_COM_Transfer_Result" }, messages);
        Assert.Empty(refused.ResultList.ResultInfoList);   // not the rows of the transfer before
    }

    [Fact]
    public void ImportCancelledMidwayKeepsOnlyTheCopiedSongsAndRecordsTheRestAsCancelled()
    {
        Plug("JOB-CANCEL");
        var files = new[] { "One", "Two", "Three", "Four" }.Select(n => new TrackImportEntity { FilePath = Tone(n, ".mp3") }).ToList();
        var job = new FileImporter("JOB-CANCEL", files, Nodes.Category_Music, Path.Combine(Root, "convert"));
        // the progress window's close button answered Yes while the second song is copied (ProgressViewModel.CloseProgressWindow)
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Copying_File" && (string)p[0] == "Two.mp3") job.SyncCancel(); };

        Assert.Equal(new[] { 2, 0, 0, 2 }, Run(job));
        Assert.Equal(new[] { "Four.mp3", "Three.mp3" }, job.ResultList.ResultInfoList.Where(r => r.ReasonText == "MSG_TranResult_Cancelled").Select(r => r.ProgressEventName).OrderBy(n => n));
        List<Track> kept = StandinDevices.Reload("JOB-CANCEL").Tracks.OrderBy(t => t.Title).ToList();
        Assert.Equal(new[] { "One", "Two" }, kept.Select(t => t.Title));
        Assert.All(kept, t => Assert.True(File.Exists(StandinDevices.Afc("JOB-CANCEL", t.FilePath))));

        // cancelled while the second song is analysed: the pooled device the music page lists keeps none of them, nor does the next save
        job = new FileImporter("JOB-CANCEL", new[] { "Five", "Six", "Seven" }.Select(n => new TrackImportEntity { FilePath = Tone(n, ".mp3") }).ToList(), Nodes.Category_Music, Path.Combine(Root, "convert"));
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Analyzing_File_With_Name" && (string)p[0] == "Six.mp3") job.SyncCancel(); };
        Assert.Equal(new[] { 0, 0, 0, 3 }, Run(job));
        Assert.Equal(new[] { "One", "Two" }, CIPodManager.getInstence().GetCIPodByKey("JOB-CANCEL").Tracks.Select(t => t.Title).OrderBy(t => t));
        Assert.Equal(new[] { 1, 0, 0, 0 }, Run(new FileImporter("JOB-CANCEL", new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Eight", ".mp3") } }, Nodes.Category_Music, Path.Combine(Root, "convert"))));
        Assert.Equal(new[] { "Eight", "One", "Two" }, StandinDevices.Reload("JOB-CANCEL").Tracks.Select(t => t.Title).OrderBy(t => t));

        // the PC's file is gone when its copy starts: the song is counted failed and named in the result
        job = new FileImporter("JOB-CANCEL", new List<TrackImportEntity> { new TrackImportEntity { FilePath = Tone("Nine", ".mp3") } }, Nodes.Category_Music, Path.Combine(Root, "convert"));
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Copying_File") File.Delete(Path.Combine(Root, "Nine.mp3")); };
        Assert.Equal(new[] { 0, 0, 1, 0 }, Run(job));
        Assert.Equal("Nine.mp3", job.ResultList.ResultInfoList.Single().ProgressEventName);
    }

    [Fact]
    public void StorePurchaseIsListedOnceAndStaysAfterAReload()
    {
        IPod pod = Plug("JOB-PURCHASE");
        var purchase = new NSDictionary { { "itemName", "Bought Song" }, { "artistName", "Seller" },
            { "com.apple.iTunesStore.downloadInfo", new NSDictionary { { "mediaAssetFilename", "bought.m4a" } } } };
        Directory.CreateDirectory(StandinDevices.Afc("JOB-PURCHASE", "Purchases"));
        File.WriteAllText(StandinDevices.Afc("JOB-PURCHASE", "Purchases/1.plist"), purchase.ToXmlPropertyList());
        File.WriteAllBytes(StandinDevices.Afc("JOB-PURCHASE", "Purchases/bought.m4a"), new byte[100]);
        pod = StandinDevices.Reload("JOB-PURCHASE");
        Assert.Equal("Bought Song", pod.Purchase.PurchasesTracks.Single().Title);

        pod.RefreshMusicWithAirSync();   // the list's reload
        Assert.Equal("Bought Song", pod.Purchase.PurchasesTracks.Single().Title);
    }
}

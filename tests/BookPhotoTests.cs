using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.CPod;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Transfer.MediaTrans;
using Ionic.Zip;
using IPhoneConnector;
using ToolsHelper.RegisterInfo;
using Xunit;

/// <summary>Books, photos, voice memos, device files and backups (004 jobs) on stand-in iOS 4 devices, each job
/// started with the view models' arguments on a device registered as the main window registers it.</summary>
[Collection("Devices")]
public class BookPhotoTests
{
    public BookPhotoTests()
    {
        IPhoneConnectionListener.StartListen();
    }

    static string Afc(string udid, string path) => StandinDevices.Afc(udid, path);

    /// <summary>Plugs a device whose serial is its udid and registers it as MainWindowViewModel does: in the device
    /// pool and in the trial counters.</summary>
    static IPod Plug(string udid, Action<string> files = null)
    {
        IPod pod = StandinDevices.PlugPod(udid, files: dir =>
        {
            var lockdown = (NSDictionary)PropertyListParser.Parse(Path.Combine(dir, "lockdown.plist"));
            lockdown.Add("SerialNumber", udid);
            File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
            files?.Invoke(Path.Combine(dir, "afc"));
        });
        SoftwareInfo.ProgramAppName = "TransPhone";
        DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(udid, true);
        CIPodManager.getInstence().AddCIPodToPool(udid, pod);
        return pod;
    }

    static object[] Run(AbstractProgress job) => StandinDevices.Run(job, seconds: 30);

    static string Temp(string name)
    {
        string dir = Path.Combine(StandinDevices.Root + "-staging", "pc", name);   // removed with the devices folder
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>An EPUB as a zip: mimetype, container, content and the iTunesMetadata.plist that names it (a plain one
    /// has none, and is named by its file).</summary>
    static string Epub(string folder, bool metadata = true)
    {
        string path = Path.Combine(folder, metadata ? "novel.epub" : "Plain.epub");
        using (var zip = new ZipFile())
        {
            zip.AddEntry("mimetype", "application/epub+zip").CompressionMethod = CompressionMethod.None;
            zip.AddEntry("META-INF/container.xml", "<container/>");
            zip.AddEntry("OEBPS/content.opf", "<package/>");
            if (metadata) zip.AddEntry("iTunesMetadata.plist", new NSDictionary { { "title", "Novel" }, { "artistName", "Ann" }, { "genre", "Fiction" } }.ToXmlPropertyList());
            zip.Save(path);
        }
        return path;
    }

    static NSDictionary[] BooksPlist(string udid) =>
        ((NSArray)((NSDictionary)PropertyListParser.Parse(Afc(udid, "Books/Books.plist")))["Books"]).Cast<NSDictionary>().ToArray();

    /// <summary>Add: an EPUB and a PDF onto a device with no Books folder yet.</summary>
    static IPod ImportBooks(string udid)
    {
        Plug(udid);
        string pc = Temp(udid);
        string pdf = Path.Combine(pc, "Manual.pdf");
        File.WriteAllText(pdf, "%PDF-1.4 manual");
        Assert.Equal(new object[] { "2", "0", "0", "0" }, Run(new BookFileImporter(udid, new[] { Epub(pc), pdf })));
        return StandinDevices.Reload(udid);
    }

    [Fact]
    public void BooksImportedOntoADeviceWithoutBooksFolderAreListedWithTheirContentAndOneDeletedAgain()
    {
        IPod pod = ImportBooks("book-import");
        Track novel = pod.Tracks.Single(t => t.MediaType == MediaType.Books), manual = pod.Tracks.Single(t => t.MediaType == MediaType.PDFBooks);
        Assert.Equal(new[] { "Novel", "Ann", "Manual.pdf" }, new[] { novel.Title, novel.Artist, manual.Title });
        NSDictionary[] books = BooksPlist("book-import");
        Assert.Equal(new[] { "Novel.epub", Path.GetFileName(manual.FilePath) }, books.Select(b => b["Path"].ToString()));
        Assert.Equal(novel.DBId.ToString("X"), books[0]["Persistent ID"].ToString());
        Assert.Equal("<package/>", File.ReadAllText(Afc("book-import", "Books/Novel.epub/OEBPS/content.opf")));
        Assert.Equal("%PDF-1.4 manual", File.ReadAllText(Afc("book-import", manual.FilePath)));
        Assert.Matches(@"^\d{8}\.pdf$", Path.GetFileName(manual.FilePath));

        // Delete from the books list, whose name CommonTool.ConvertNodesEnumByName turns into the Applications node.
        var deleted = new ManualResetEvent(false);
        var delete = new GarviVo.Transfer.MediaOperate.DeleteTrack("book-import", new List<Track> { manual }, GarviVo.CommonEnum.Nodes.Category_Applications);
        delete.ProcedureCompeleteEvent += (id, parms) => deleted.Set();
        delete.StartProcedure();
        Assert.True(deleted.WaitOne(10000), "delete did not finish");
        Assert.Equal(new[] { "Novel" }, StandinDevices.Reload("book-import").Tracks.Select(t => t.Title));
        Assert.Equal(new[] { "Novel.epub" }, BooksPlist("book-import").Select(b => b["Path"].ToString()));
        Assert.False(File.Exists(Afc("book-import", manual.FilePath)));
    }

    [Fact]
    public void BooksExportedToAFolderArePdfAndEpubAgainAndIntoITunesAreInItsLibrary()
    {
        ImportBooks("book-export");
        string plain = Epub(Temp("book-export-plain"), false), upper = Path.ChangeExtension(plain, ".EPUB");   // its extension in upper case
        File.Move(plain, upper);
        Assert.Equal(new object[] { "1", "0", "0", "0" }, Run(new BookFileImporter("book-export", new[] { upper })));
        IPod pod = StandinDevices.Reload("book-export");
        List<Track> books = pod.Tracks.Where(t => t.MediaType == MediaType.Books || t.MediaType == MediaType.PDFBooks).ToList();
        // To iTunes, into the folder the settings name by default (CommonTool.ExportDefaultiTunesPath): success, exist, failed, ignored
        StandinDevices.ITunesFolder();
        Assert.Equal(new object[] { "3", "0", "0", "0" }, Run(new ExportiBookToiTunes("book-export", books, iTunesAnalyze.Util.UtilTool.GetiTunesMediaFolder())));
        var library = new iTunesAnalyze.LibraryAnalyze.ParseLibrary().parse(new FileInfo(iTunesAnalyze.Util.UtilTool.GetiTunesLibraryItlFilePath()));
        Assert.Equal("%PDF-1.4 manual", File.ReadAllText(library.Tracks.Single(t => t.Name == "Manual").Location));
        using (var epub = ZipFile.Read(library.Tracks.Single(t => t.Name == "Novel").Location)) Assert.Equal("mimetype", epub[0].FileName);
        using (var epub = ZipFile.Read(library.Tracks.Single(t => t.Name == "Plain").Location)) Assert.Contains("OEBPS/content.opf", epub.EntryFileNames);
        string folder = Temp("book-export-out");
        Assert.Equal(new object[] { "3", "0", "0", "0" }, Run(new BooksExporter("book-export", books, folder)));
        Assert.Equal("%PDF-1.4 manual", File.ReadAllText(Path.Combine(folder, "Manual.pdf")));
        Assert.Equal(new[] { "Manual.pdf", "Novel.epub", "Plain.epub" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n));
        using (var zip = ZipFile.Read(Path.Combine(folder, "Plain.epub"))) Assert.Contains("OEBPS/content.opf", zip.EntryFileNames);
        using (var zip = ZipFile.Read(Path.Combine(folder, "Novel.epub")))
        {
            Assert.Equal("mimetype", zip[0].FileName);
            Assert.Equal(CompressionMethod.None, zip[0].CompressionMethod);
            Assert.Contains("OEBPS/content.opf", zip.EntryFileNames);
        }
        // A book folder emptied on the device has nothing to export: a failure, not a success.
        Directory.Delete(Afc("book-export", "Books/Novel.epub"), true);
        Directory.CreateDirectory(Afc("book-export", "Books/Novel.epub"));
        Assert.Equal(new object[] { "0", "0", "1", "0" }, Run(new BooksExporter("book-export", books.Where(b => b.Title == "Novel").ToList(), Temp("book-export-again"))));
    }

    [Fact]
    public void BookCopiedToASecondDeviceKeepsItsOwnName()
    {
        IPod src = ImportBooks("book-src");
        Plug("book-dst");
        Track manual = src.Tracks.Single(t => t.MediaType == MediaType.PDFBooks);
        Assert.Equal("1", Run(new BookBetweenDevice("book-src", "book-dst", new List<Track> { manual }, GarviVo.CommonEnum.Nodes.Category_iBooks))[0]);
        Track copied = StandinDevices.Reload("book-dst").Tracks.Single();
        Assert.Equal("Books/Manual.pdf", copied.FilePath.TrimStart('/'));
        Assert.Equal("%PDF-1.4 manual", File.ReadAllText(Afc("book-dst", "Books/Manual.pdf")));
        Assert.Equal("Manual.pdf", BooksPlist("book-dst").Single()["Path"].ToString());

        // cancelled while its second book is analysed: the first, saved already, leaves the database and the book list
        var job = new BookBetweenDevice("book-src", "book-dst", src.Tracks.OrderBy(t => t.MediaType).ToList(), GarviVo.CommonEnum.Nodes.Category_iBooks);
        job.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Analyzing_File_With_Name" && (string)p[0] == "Manual.pdf") job.SyncCancel(); };
        Run(job);
        Assert.Equal(new[] { "Manual.pdf" }, StandinDevices.Reload("book-dst").Tracks.Select(t => t.Title));
        Assert.DoesNotContain("Novel.epub", BooksPlist("book-dst").Select(b => b["Path"].ToString()));
    }

    static void Write(string file, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, text);
    }

    [Fact]
    public void PhotosInNestedDcimFoldersAreListedAndExportedAndVideosSentToITunes()
    {
        Plug("photos", afc =>
        {
            Write(Path.Combine(afc, "DCIM/100APPLE/IMG_0001.JPG"), "photo one");
            Write(Path.Combine(afc, "DCIM/100APPLE/Edited/IMG_0002.JPG"), "photo two");
            Write(Path.Combine(afc, "DCIM/101APPLE/IMG_0003.MOV"), "a video");
            Write(Path.Combine(afc, "DCIM/102APPLE/IMG_0001.JPG"), "photo four");   // names shared across folders
            Write(Path.Combine(afc, "DCIM/102APPLE/IMG_0003.MOV"), "another video");
            Write(Path.Combine(afc, "DCIM/.THMB/IMG_0001.JPG"), "thumbnail");
            Write(Path.Combine(afc, "DCIM/.MISC/Info.plist"), "<plist/>");
        });
        var manage = new GarviVo.DCIMPhoto.PhotoManage("photos");
        manage.ReadPhoto();
        Assert.Equal(new[] { "IMG_0001", "IMG_0001", "IMG_0002", "IMG_0003", "IMG_0003" }, manage.PhotoList.Select(p => p.PhotoName).OrderBy(n => n));

        string folder = Temp("photos-out");
        Assert.Equal("5", Run(new PhotoExporter("photos", manage.PhotoList, folder))[0]);
        string[] exported = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        Assert.Equal(new[] { "a video", "another video", "photo four", "photo one", "photo two" }, exported.Select(File.ReadAllText).OrderBy(t => t));

        // Photos To iTunes: the camera-roll videos (.MOV) into iTunes, as LeftMenuDetailViewModel.ImportToiTunes selects them.
        Environment.SetEnvironmentVariable("ITUNES_STANDIN_LIBRARY", Temp("photos-itunes"));
        var itunes = new iTunesAnalyze.iTunesLibCom.TrackCOM();
        var videos = manage.PhotoList.Where(p => p.PhotoType == "MOV").ToList();
        Assert.Equal("2", Run(new PhotoExporter("photos", videos, Temp("photos-itunes-media"), "toItunes", itunes))[0]);
        string lib = Path.GetDirectoryName(itunes.itApp.LibraryXMLPath);
        Assert.Contains(new iTunesAnalyze.XmlAnalyze.iTunesMusicXmlRead(itunes.itApp.LibraryXMLPath).AnalyzeData(), t => t.Location.EndsWith("/iTunes%20Media/Music/IMG_0003.MOV"));
        Assert.Equal(new[] { "a video", "another video" }, Directory.GetFiles(Path.Combine(lib, "iTunes Media", "Music")).Select(File.ReadAllText).OrderBy(t => t));
    }

    [Fact]
    public void VoiceMemosAreListedExportedAndDeleted()
    {
        IPod pod = Plug("memos", afc =>
        {
            Write(Path.Combine(afc, "Recordings/20120101 120000.m4a"), "first memo");
            Write(Path.Combine(afc, "Recordings/20120102 120000.m4a"), "second memo");
            string db = Path.Combine(afc, "Recordings/Recordings.db");
            StandinDevices.Sql(db, "pragma journal_mode = WAL;" +
                "create table ZRECORDING (Z_PK integer primary key, Z_ENT, ZCUSTOMLABEL, ZPATH, ZDURATION, ZDATE);" +
                "create table Z_PRIMARYKEY (Z_ENT, Z_NAME, Z_SUPER, Z_MAX)");
            // the rows are still in the phone's write-ahead log, not yet checkpointed into the database file
            string main = Path.GetTempFileName(), wal = Path.GetTempFileName();
            using (var c = new System.Data.SQLite.SQLiteConnection("Data Source=" + db + ";Version=3;"))
            {
                c.Open();
                new System.Data.SQLite.SQLiteCommand("pragma wal_autocheckpoint = 0;" +
                    "insert into Z_PRIMARYKEY values (1, 'Recording', 0, 2);" +
                    "insert into ZRECORDING values (1, 1, 'Lecture', '/var/mobile/Media/Recordings/20120101 120000.m4a', 12.5, 347198400);" +
                    "insert into ZRECORDING values (2, 1, null, '/var/mobile/Media/Recordings/20120102 120000.m4a', 3, null)", c).ExecuteNonQuery();
                File.Copy(db, main, true);
                File.Copy(db + "-wal", wal, true);
            }
            File.Copy(main, db, true);
            File.Copy(wal, db + "-wal", true);
        });
        Assert.True(pod.IsExistRecordDB());
        var memos = pod.RecordingList();
        Assert.Equal(new[] { "Lecture", "20120102 120000" }, memos.Select(m => m.Name));
        Assert.Equal(10, memos[0].Sizelength);

        string folder = Temp("memos-out");
        Assert.Equal("2", Run(new RecordingExporter("memos", memos, folder))[0]);
        Assert.Equal(new[] { "first memo", "second memo" }, Directory.GetFiles(folder).Select(File.ReadAllText).OrderBy(t => t));

        Assert.Equal(1, pod.DeleteRecord(new Dictionary<int, string> { { memos[0].Z_PK, memos[0].Path } }));
        Assert.False(File.Exists(Afc("memos", "Recordings/20120101 120000.m4a")));
        Assert.Equal(new[] { "20120102 120000" }, StandinDevices.Reload("memos").RecordingList().Select(m => m.Name));
    }

    [Fact]
    public void DeviceFolderExportedAndAFileImportedOverAnExistingOneAndRenamed()
    {
        Plug("files", afc =>
        {
            Write(Path.Combine(afc, "Documents/notes/a.txt"), "note a");
            Write(Path.Combine(afc, "Documents/notes/deep/b.txt"), "note b");
            Write(Path.Combine(afc, "Documents/old.txt"), "old text");
        });
        string folder = Temp("files-out");
        Run(new FileSystemExporter("files", new List<string> { "/Documents/notes" }, folder, false));
        Assert.Equal("note b", File.ReadAllText(Path.Combine(folder, "notes", "deep", "b.txt")));
        // exported again over it, where a folder now has a.txt's name: the selected folder is a failure, not a success
        File.Delete(Path.Combine(folder, "notes", "a.txt"));
        Directory.CreateDirectory(Path.Combine(folder, "notes", "a.txt"));
        var again = new FileSystemExporter("files", new List<string> { "/Documents/notes" }, folder, false) { IsAllCover = true };
        Run(again);
        Assert.Equal(GarviVo.CommonEnum.ResultTypeEnum.Failed, Assert.Single(again.ResultList.ResultInfoList).ResultType);

        // The clash is put to the caller, who answers "overwrite" as the progress window does.
        string local = Path.Combine(Temp("files-in"), "old.txt");
        File.WriteAllText(local, "new text");
        var importer = new FileSystemImporter("files", new List<string> { local }, "/Documents", false);
        int asked = 0;
        importer.FileExistsEvent += () => { asked++; importer.IsCover = true; importer.detailCollectedEvent.Set(); };
        Run(importer);
        Assert.Equal(1, asked);
        Assert.Equal("new text", File.ReadAllText(Afc("files", "Documents/old.txt")));
        Assert.Equal(new[] { "notes", "old.txt" }, Directory.GetFileSystemEntries(Afc("files", "Documents")).Select(Path.GetFileName).OrderBy(n => n));

        // a file gone as its copy starts is recorded as failed
        var unread = new FileSystemImporter("files", new List<string> { local }, "/Documents", false) { IsAllCover = true };
        unread.FileProgressMessageEvent += (m, p) => { if (m == "MSG_COM_Copying_File") File.Delete(local); };
        Run(unread);
        Assert.Equal(GarviVo.CommonEnum.ResultTypeEnum.Failed, Assert.Single(unread.ResultList.ResultInfoList).ResultType);

        Assert.Equal(new[] { "MSG_NewFolder_Success" }, Rename("/Documents/old.txt", "/Documents/kept.txt"));
        Assert.Equal("new text", File.ReadAllText(Afc("files", "Documents/kept.txt")));
        Assert.Equal(new[] { "error MSG_NewFolder_Failed_UnKnown" }, Rename("/Documents/missing.txt", "/Documents/other.txt"));
        Assert.Equal(new[] { "error MSG_NewFolder_Failed_Exist" }, Rename("/Documents/kept.txt", "/Documents/notes"));
    }

    /// <summary>Renames on the "files" device as a caller of RenameFileSystem would, and returns what it reported.</summary>
    static string[] Rename(string from, string to)
    {
        var reported = new System.Collections.Concurrent.ConcurrentQueue<string>();
        var done = new ManualResetEvent(false);
        var rename = new GarviVo.Transfer.MediaOperate.RenameFileSystem("files", from, to, Path.GetFileName(to), false);
        rename.ProcedureCompeleteEvent += (id, parms) => { reported.Enqueue(id); done.Set(); };
        rename.ProcedureErrorEvent += (id, parms) => { reported.Enqueue("error " + id); done.Set(); };
        rename.StartProcedure();
        Assert.True(done.WaitOne(10000));
        Thread.Sleep(500);
        return reported.ToArray();
    }

    [Fact]
    public void DeviceDatabasesAreBackedUpAndRestored()
    {
        IPod pod = Plug("backup");
        byte[] cdb = File.ReadAllBytes(Afc("backup", "iTunes_Control/iTunes/iTunesCDB"));
        byte[] library = File.ReadAllBytes(Afc("backup", "iTunes_Control/iTunes/iTunes Library.itlp/Library.itdb"));
        GarviVo.DBFileBackUp.getInstence().BackupDBFile(pod);
        var folders = GarviVo.DBFileBackUp.getInstence().GetAllBackupFolderName(pod);
        Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd") + "-original", Assert.Single(folders).FileName);

        File.WriteAllBytes(Afc("backup", "iTunes_Control/iTunes/iTunesCDB"), new byte[] { 1, 2, 3 });
        File.Delete(Afc("backup", "iTunes_Control/iTunes/iTunes Library.itlp/Library.itdb"));
        Assert.True(StandinDevices.Reload("backup").MediaDamage);
        Assert.True(GarviVo.DBFileBackUp.getInstence().RestoreBackupFile(pod, folders[0]));
        Assert.Equal(cdb, File.ReadAllBytes(Afc("backup", "iTunes_Control/iTunes/iTunesCDB")));
        Assert.Equal(library, File.ReadAllBytes(Afc("backup", "iTunes_Control/iTunes/iTunes Library.itlp/Library.itdb")));
        Assert.False(StandinDevices.Reload("backup").MediaDamage);
    }

    [Fact]
    public void DiskModeIPodEjectEndsTheSyncAndLooksUpItsVolume()
    {
        // Eject on a disk-mode iPod: the volume is looked up through SetupAPI, which knows no Windows devices here.
        string folder = Path.Combine(Path.GetTempPath(), "eject-" + Guid.NewGuid().ToString("N")), drive = folder + "-drive";
        Write(Path.Combine(folder, "iPod_Control", "Device", "SysInfo"), "ModelNumStr: xB029\npszSerialNumber: 8K4321\n");
        Directory.CreateDirectory(Path.Combine(folder, "iPod_Control", "iTunes"));
        Directory.CreateDirectory(drive);
        System.Diagnostics.Process.Start("mount", "--bind " + folder + " " + drive).WaitForExit();
        try
        {
            IPod pod = IPod.GetiPodByDrive(drive, IPodLoadAction.NoSync);
            pod.FileSystem.StartSync();
            pod.Eject();
            Assert.False(pod.FileSystem.IsSyncing);
        }
        finally
        {
            System.Diagnostics.Process.Start("umount", drive).WaitForExit();
        }
    }
}

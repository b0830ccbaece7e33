using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.Exceptions;
using GarviVo.Parsers.iTunesDB;
using IPhoneConnector;
using Xunit;

/// <summary>The media database (004 Parsers) on stand-in devices saying iOS 4.x: a database skeleton, then
/// tracks, playlists and artwork written by the project's own writers and read back through IPod.</summary>
[Collection("Devices")]
public class MediaDatabaseTests
{
    static readonly string Root = StandinDevices.Root;
    public MediaDatabaseTests()
    {
        IPhoneConnectionListener.StartListen();
    }

    static string Afc(string udid, string path) => StandinDevices.Afc(udid, path);
    static IPod Plug(string udid, byte[] cdb = null) => StandinDevices.PlugPod(udid, cdb: cdb);
    static IPod Reload(string udid) => StandinDevices.Reload(udid);
    static object Sql(string file, string sql) => StandinDevices.Sql(file, sql);

    static Track Add(IPod pod, string title)
    {
        string file = Path.Combine(Root, title + ".mp3");
        File.WriteAllBytes(file, new byte[1000]);
        Track track = pod.Tracks.Add(new NewTrack { FilePath = file, Title = title, Artist = "Band", Album = "Record", Length = 60000, DBMediaType = MediaType.Audio }, false, 1000);
        pod.FileSystem.CopyFileToDevice(track.SrcFilePath, Path.Combine(pod.FileSystem.DriveLetter, track.FilePath));
        return track;
    }

    [Fact]
    public void TracksPlaylistsAndArtworkWrittenLoadBack()
    {
        IPod pod = Plug("db-roundtrip");
        Assert.False(pod.MediaDamage);
        string art = Path.Combine(Root, "art.png");
        using (var bmp = new Bitmap(16, 16)) bmp.Save(art);
        Track one = Add(pod, "One");
        Track two = pod.Tracks.Add(new NewTrack { FilePath = Path.Combine(Root, "One.mp3"), Title = "Two", ArtworkFile = art, DBMediaType = MediaType.Audio }, false, 2000);
        Assert.Throws<TrackAlreadyExistsException>(() => pod.Tracks.Add(new NewTrack { FilePath = Path.Combine(Root, "One.mp3"), Title = "One", Artist = "Band", Album = "Record", Length = 60000 }, false, 3000));
        Add(pod, "Huge");
        Assert.Throws<OutOfDiskSpaceException>(() => pod.Tracks.Add(new NewTrack { FilePath = "x.mp3", Title = "x" }, false, long.MaxValue));
        pod.Playlists.Add("Mine").AddTrack(two);
        pod.SaveChanges();

        IPod again = Reload("db-roundtrip");
        Assert.Equal(new[] { "Huge", "One", "Two" }, again.Tracks.Select(t => t.Title).OrderBy(t => t));
        Track loaded = again.Tracks.FindByDBId(one.DBId);
        Assert.Equal(one.FilePath, loaded.FilePath);
        Assert.Equal(60000u, loaded.Length.MilliSeconds);
        Assert.True(loaded.FileIsExist);
        Assert.Equal(new[] { "Two" }, again.Playlists.GetPlaylistByName("Mine").Tracks.Select(t => t.Title));
        Assert.Equal(3, again.Playlists.First(p => p.IsMaster).TrackCount);
        Assert.Equal(8, again.Tracks.FindByDBId(two.DBId).Artwork.Single().Width);
        Assert.True(File.Exists(Afc("db-roundtrip", "iTunes_Control/iTunes/iTunes Library.itlp/Locations.itdb.cbk")));
    }

    [Fact]
    public void AddedAndRemovedTracksSurviveSaveAndPlayCountsAreMerged()
    {
        IPod pod = Plug("db-edit");
        Track keep = Add(pod, "Keep"), gone = Add(pod, "Gone");
        pod.SaveChanges();
        Assert.True(pod.VerifyRemoveTracks(gone));
        pod.SaveChanges();
        Assert.False(File.Exists(Afc("db-edit", gone.FilePath)));
        Assert.Equal(1L, Sql(Afc("db-edit", "iTunes_Control/iTunes/iTunes Library.itlp/Library.itdb"), "select count(*) from item"));
        Sql(Afc("db-edit", "iTunes_Control/iTunes/iTunes Library.itlp/Dynamic.itdb"), "insert into item_stats values (" + keep.DBId + ", 300000000, 7, 80)");

        IPod again = Reload("db-edit");
        Assert.Equal("Keep", again.Tracks.Single().Title);
        Assert.Equal(7, again.Tracks.Single().PlayCount);
        Assert.Equal(4, again.Tracks.Single().Rating.Ratingnum);
    }

    [Fact]
    public void SpecialPlaylistsRefuseRenameAndRemoval()
    {
        IPod pod = Plug("db-special");
        Playlist master = pod.Playlists.First(p => p.IsMaster);
        Assert.Throws<OperationNotAllowedException>(() => master.Name = "Renamed");
        Assert.Throws<OperationNotAllowedException>(() => pod.Playlists.Remove(master, false));
        Playlist mine = pod.Playlists.Add("Mine");
        mine.Name = "Ours";
        Assert.Same(mine, pod.Playlists.GetPlaylistByName("Ours"));
        pod.Playlists.Remove(mine, false);
        Assert.DoesNotContain(mine, pod.Playlists);
    }

    [Fact]
    public void OnTheGoPlaylistIsFoldedIn()
    {
        IPod pod = Plug("db-otg");
        Track track = Add(pod, "Song");
        pod.SaveChanges();
        var otg = new NSDictionary { { "name", "On The Go 1" }, { "playlistPersistentID", 4242L }, { "trackPersistentIDs", new NSArray(new NSNumber(track.DBId)) } };
        File.WriteAllText(Afc("db-otg", "iTunes_Control/iTunes/OnTheGoPlaylist.plist"), otg.ToXmlPropertyList());

        IPod again = Reload("db-otg");
        Assert.Equal(new[] { "Song" }, again.Playlists.GetPlaylistById(4242).Tracks.Select(t => t.Title));
        Assert.False(File.Exists(Afc("db-otg", "iTunes_Control/iTunes/OnTheGoPlaylist.plist")));
        Assert.Equal(new[] { "Song" }, Reload("db-otg").Playlists.GetPlaylistById(4242).Tracks.Select(t => t.Title));
    }

    [Fact]
    public void DamagedDatabaseEndsInMediaDamage()
    {
        IPod pod = Plug("db-damaged", new byte[] { 0x6D, 0x68, 0x62, 0x64, 0xBC, 0, 0, 0, 1, 2, 3 });
        Assert.True(pod.MediaDamage);
    }
}

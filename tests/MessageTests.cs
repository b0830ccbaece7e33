using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Claunia.PropertyList;
using GarviVo;
using GarviVo.MessageManaager;
using IPhoneConnector;
using Xunit;

/// <summary>Contacts, notes and bookmarks (004 MessageManaager) on stand-in devices: the file relay hands out the
/// address book, mobilesync the records of records.plist, keeping the changes sent to it.</summary>
[Collection("Devices")]
public class MessageTests
{
    public MessageTests()
    {
        IPhoneConnectionListener.StartListen();
    }

    [Fact]
    public void ContactsAreReadFromTheRelayedAddressBook()
    {
        IPod pod = StandinDevices.PlugPod("msg-contacts", files: dir =>
        {
            string book = Path.Combine(dir, "relay", "UserDatabases", "var", "mobile", "Library", "AddressBook");
            Directory.CreateDirectory(book);
            StandinDevices.Sql(Path.Combine(book, "AddressBook.sqlitedb"), "create table ABPerson (ROWID integer primary key, First, Last, Middle, FirstPhonetic, MiddlePhonetic, " +
                "LastPhonetic, Organization, Department, Note, Kind, Birthday, JobTitle, Nickname, Prefix, Suffix); insert into ABPerson (First, Last, Organization, Birthday) values ('Ann', 'Lee', 'Acme', '-86400')");
            var lockdown = (NSDictionary)PropertyListParser.Parse(Path.Combine(dir, "lockdown.plist"));
            lockdown.Add("com.apple.mobile.data_sync", new NSDictionary { { "Contacts", new NSDictionary { { "AccountNames", new NSArray(new NSString("Local")) } } } });
            File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        });
        var contacts = new ContactManagercs(pod);
        Assert.True(contacts.CheckContactValid());   // the contacts stay on the device: their sync info names no sources
        contacts.GetContactSqlitePathFileRelay();
        Assert.Single(contacts.QueryAllPersionBaseInfoFromSqlite());
        contacts.CloseSqliteConnection();
        var ann = (Dictionary<string, object>)((Dictionary<string, object>)Assert.Single(contacts.AllPersionDicFromSqlite).Value)[ContactManagercs.DOMAIN_CONTACT];
        Assert.Equal(new object[] { "Ann", "Lee", "Acme", new System.DateTime(1903, 12, 31) }, new[] { ann["first name"], ann["last name"], ann["company name"], ann[ContactManagercs.RECORD_BIRTHDAY] });   // a birthday a day before the epoch
    }

    [Fact]
    public void NoteAddedInOneSessionIsReadBackInTheNext()
    {
        IPod pod = StandinDevices.PlugPod("msg-notes", files: dir =>
        {
            var lockdown = (NSDictionary)PropertyListParser.Parse(Path.Combine(dir, "lockdown.plist"));
            lockdown.Add("com.apple.mobile.data_sync", new NSDictionary { { "Notes", new NSDictionary { { "Sources", new NSArray(new NSString("Local")) } } } });
            File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        });
        var notes = new NotesManager(pod);
        notes.OpenMobileSync();
        Assert.True(notes.IsValid);
        Assert.True(notes.CheckNotesValid());   // the notes stay on the device: their sync entry names no accounts
        notes.InsertNotes("Buy milk", "Ann");
        notes.CloseMobileSync();

        notes = new NotesManager(pod);
        notes.OpenMobileSync();
        notes.QueryAllNotes();
        notes.CloseMobileSync();
        var note = (Dictionary<string, object>)Assert.Single(notes.AllNotesDic).Value;
        Assert.Equal(new object[] { "Buy milk", "Ann" }, new[] { note["content"], note["author"] });
    }

    [Fact]
    public void EditsEndWhenTheDeviceIsUnpluggedMidSession()
    {
        IPod pod = StandinDevices.PlugPod("msg-unplug");
        var notes = new NotesManager(pod);
        notes.OpenMobileSync();
        var contacts = new ContactManagercs(pod);
        contacts.OpenMobileSync();
        Directory.Delete(Path.Combine(StandinDevices.Root, "msg-unplug"), true);   // the cable is pulled, so no reply comes
        Assert.True(Task.Run(() => notes.InsertNotes("Buy milk", "Ann")).Wait(20000), "InsertNotes did not return");
        var ann = new Dictionary<string, object> { { "1", new Dictionary<string, object> { { ContactManagercs.DOMAIN_CONTACT, new Dictionary<string, object> { { "first name", "Ann" } } } } } };
        Assert.True(Task.Run(() => contacts.InsertContact(ann)).Wait(20000), "InsertContact did not return");
    }

    [Fact]
    public void BookmarksAreListedAndOneDeleted()
    {
        var records = new NSDictionary { { "com.apple.Bookmarks", new NSDictionary {
            { "Bookmark/1", new NSDictionary { { "name", "News" }, { "url", "http://news.example/" } } },
            { "Bookmark/2", new NSDictionary { { "name", "Maps" }, { "url", "http://maps.example/" } } } } } };
        IPod pod = StandinDevices.PlugPod("msg-bookmarks", files: dir =>
        {
            File.WriteAllText(Path.Combine(dir, "records.plist"), records.ToXmlPropertyList());
            var lockdown = (NSDictionary)PropertyListParser.Parse(Path.Combine(dir, "lockdown.plist"));
            lockdown.Add("com.apple.mobile.data_sync", new NSDictionary { { "Bookmarks", new NSDictionary {
                { "AccountNames", new NSArray(new NSString("Local")) }, { "Sources", new NSArray(new NSString("iCloud")) } } } });
            File.WriteAllText(Path.Combine(dir, "lockdown.plist"), lockdown.ToXmlPropertyList());
        });
        var bookmarks = new BookmarksManager(pod);
        bookmarks.OpenMobileSync();
        Assert.False(bookmarks.CheckBookmarksValid());   // the device syncs its bookmarks with iCloud
        string lockdownFile = Path.Combine(StandinDevices.Root, "msg-bookmarks", "lockdown.plist");
        var lockdown = (NSDictionary)PropertyListParser.Parse(lockdownFile);
        lockdown["com.apple.mobile.data_sync"] = new NSDictionary { { "Bookmarks", new NSDictionary { { "AccountNames", new NSArray(new NSString("Local")) } } } };
        File.WriteAllText(lockdownFile, lockdown.ToXmlPropertyList());
        Assert.True(bookmarks.CheckBookmarksValid());    // an entry that names no sources
        bookmarks.CloseMobileSync();
        System.Func<IEnumerable<string>> listed = () =>
        {
            bookmarks.OpenMobileSync();
            bookmarks.QueryAllBookmarks();
            bookmarks.CloseMobileSync();
            return bookmarks.AllBookmarksDic.Keys.OrderBy(k => k).ToList();
        };
        Assert.Equal(new[] { "Bookmark/1", "Bookmark/2" }, listed());
        bookmarks.OpenMobileSync();
        Assert.True(bookmarks.DelBookmarks(new List<object> { "Bookmark/1" }));
        bookmarks.CloseMobileSync();
        Assert.Equal(new[] { "Bookmark/2" }, listed());
    }
}

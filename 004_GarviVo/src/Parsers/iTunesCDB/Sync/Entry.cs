/*
 * Plain sync records: Entry holds an id, a text value, a dirty flag and artwork ids; AlbumEntry
 * adds an artist id and RepresentativePid.
 */
namespace GarviVo.Parsers.iTunesCDB.Sync
{
    internal class Entry
    {
        public long Id { get; set; }
        public string Value { get; set; }
        public bool IsDirty { get; set; }
        public long ArtworkCacheId { get; set; }
        public long ArtworkPid { get; set; }
    }

    internal class AlbumEntry : Entry
    {
        public long ArtistId { get; set; }
        public long RepresentativePid { get; set; }
    }
}

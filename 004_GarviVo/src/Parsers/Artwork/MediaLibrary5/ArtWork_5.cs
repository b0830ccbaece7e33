/*
 * Holds one artwork record's values as settable properties: identifiers, a byte length and file
 * offset, an extra length, pixel width and height, and origin coordinates.
 */
namespace GarviVo.Parsers.Artwork.MediaLibrary5
{
    public class ArtWork_5
    {
        public long CacheId { get; set; }
        public long FormatId { get; set; }
        public long Length { get; set; }
        public int FileOffset { get; set; }
        public int Extra_length { get; set; }
        public int Width { get; set; }
        public int Heigth { get; set; }
        public int Origin_x { get; set; }
        public int Origin_y { get; set; }
        public long Pid { get; set; }
    }
}

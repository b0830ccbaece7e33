/*
 * The text-encoding byte of an ID3v2 frame, numbered as the tag stores it: 0 ISO-8859-1,
 * 1 UTF-16 with a byte-order mark, 2 UTF-16 big-endian, 3 UTF-8; 4 is read as UTF-16 little-endian.
 */
namespace ToolsHelper.FileAttribute
{
    public enum ID3Encoding
    {
        IS_8859_1 = 0,
        UTF_16 = 1,
        UTF_16BE = 2,
        UTF_8 = 3,
        UTF8 = 4
    }
}

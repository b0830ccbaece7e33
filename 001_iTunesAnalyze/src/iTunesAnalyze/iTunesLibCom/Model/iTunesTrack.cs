/*
 * Holds one track's album, artist, genre, name and enabled flag; the search fills only album,
 * artist and name.
 */
using ToolsHelper.SysLog;

namespace iTunesAnalyze.iTunesLibCom.Model
{
    public class iTunesTrack
    {
        public string Album { get; set; }
        public string Artist { get; set; }
        public bool Enabled { get; set; }
        public string Genre { get; set; }
        public string Name { get; set; }
    }
}

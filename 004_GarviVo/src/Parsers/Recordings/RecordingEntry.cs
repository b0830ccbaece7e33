/*
 * One voice memo of Recordings.db (table ZRECORDING): its row id, name, path, date, length in
 * seconds, file size, and the local path it was exported to.
 */
namespace GarviVo.Parsers.Recordings
{
    public class RecordingEntry
    {
        public int Z_PK { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Recorded { get; set; }
        public double Timelength { get; set; }
        public long Sizelength { get; set; }
        public string ExportPath { get; set; }
    }
}

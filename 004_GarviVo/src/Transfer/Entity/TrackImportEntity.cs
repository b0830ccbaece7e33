/*
 * Holds one track queued for import: its file path, the parsed Track, a numeric media type, and
 * flags for video and for whether a media type is present. All of these are plain get/set
 * properties with no checks or defaults beyond the type defaults.
 */
using iTunesAnalyze.Entity;

namespace GarviVo.Transfer.Entity
{

    public class TrackImportEntity
    {
        string _filePath;
        Track _track;
        int _mediaTypeInt;
        bool _IsVedio, _IsContainMediaType;
        public string FilePath
        {
            get { return _filePath; }
            set { _filePath = value; }
        }

        public int MediaTypeInt
        {
            get { return _mediaTypeInt; }
            set { _mediaTypeInt = value; }
        }
        public bool IsVideo
        {
            get { return _IsVedio; }
            set { _IsVedio = value; }
        }

        public bool IsContainMediaType
        {
            get { return _IsContainMediaType; }
            set { _IsContainMediaType = value; }
        }

        public Track Track
        {
            get { return _track; }
            set { _track = value; }
        }

        public TrackImportEntity()
        {

        }
    }
}

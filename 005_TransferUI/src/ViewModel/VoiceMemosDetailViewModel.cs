/*
 * One voice memo as the list shows it: row id and path (what the delete and export jobs take),
 * name, date, length in seconds and file size, all from the RecordingEntry it wraps.
 */
using GarviVo.Parsers.Recordings;

namespace TransferUI.ViewModel
{
    public class VoiceMemosDetailViewModel : ListItemViewModelBase
    {
        /// <summary>
        /// 录音的原始信息
        /// </summary>
        public RecordingEntry _recordEntry;

        public VoiceMemosDetailViewModel(RecordingEntry recording)
        {
            _recordEntry = recording;
        }

        public int Z_PK
        {
            get { return _recordEntry.Z_PK; }
        }

        public string Path
        {
            get { return _recordEntry.Path; }
        }

        public string Name
        {
            get { return _recordEntry.Name; }
        }

        public string Recorded
        {
            get { return _recordEntry.Recorded; }
        }

        /// <summary>
        /// 时长（秒）
        /// </summary>
        public long Time
        {
            get { return (long)_recordEntry.Timelength; }
        }

        public int Size
        {
            get { return (int)_recordEntry.Sizelength; }
        }
    }
}

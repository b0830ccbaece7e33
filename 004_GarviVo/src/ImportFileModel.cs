/*
 * Holds one record describing a file queued for import onto a device: its importer id, name,
 * status, source path, target device serial, and destination name and path. It has no behaviour of
 * its own; callers fill it through either constructor or the setters.
 */
using System.Data.SQLite;
using System.Drawing.Imaging;

namespace GarviVo
{
    public class ImportFileModel
    {
        /// <summary>
        /// Leaves ImporterId at 0 and every string property null, so callers must set whatever they
        /// later read.
        /// </summary>
        public ImportFileModel()
        {

        }

        /// <summary>
        /// Copies the five arguments into their properties and sets time, destination name and
        /// destination path to empty strings, so those three start empty rather than null as they
        /// would after the parameterless constructor.
        /// </summary>
        public ImportFileModel(int Id,string Name,string Status,string SerialNumber,string FilePath)
        {
            this.ImporterId = Id;
            this.ImporterFileName = Name;
            this.ImporterFileStatus = Status;
            this.DeviceSerialNumber = SerialNumber;
            this.ImporterFilePath = FilePath;
            this.ImporterFileTime = "";
            this.DestinationName = "";
            this.DestinationPath = "";
        }
        /// <summary>
        /// The Id of file that in importer table
        /// </summary>
        public int ImporterId { get; set; }
        /// <summary>
        /// The file name.
        /// </summary>
        public string ImporterFileName { get; set; }
        /// <summary>
        /// The Status of that file,include:NoChange,Waiting,Strating,Success,Fail
        /// </summary>
        public string ImporterFileStatus { get; set; }
        /// <summary>
        /// Import file time
        /// </summary>
        public string ImporterFileTime { get; set; }
        /// <summary>
        /// Device serial number
        /// </summary>
        public string DeviceSerialNumber { get; set; }
        /// <summary>
        /// Import file path
        /// </summary>
        public string ImporterFilePath { get; set; }
        /// <summary>
        /// The display name of file on the device.
        /// </summary>
        public string DestinationName { get; set; }
        /// <summary>
        /// The path of the save on the device.
        /// </summary>
        public string DestinationPath { get; set; }
    }
}

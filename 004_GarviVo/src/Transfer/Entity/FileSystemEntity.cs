/*
 * One item picked for import into the device's file system: name, local path, size and whether it
 * is a file or a folder.
 */
using IPhoneConnector;

namespace GarviVo.Transfer.Entity
{
    public class FileSystemEntity
    {
        public string ImportObjName { get; set; }
        public string ImportObjPath { get; set; }
        public long ImportObjSize { get; set; }
        public FileType Type { get; set; }
    }
}

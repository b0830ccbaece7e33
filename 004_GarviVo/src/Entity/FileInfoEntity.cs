/*
 * One file or folder of a device listing: its full device path and its name.
 */
namespace GarviVo.Entity
{
    public class FileInfoEntity
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
    }
}

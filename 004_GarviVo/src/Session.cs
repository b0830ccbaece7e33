/*
 * Per-device working folder on the PC (under the program's temp folder, named by the device's
 * serial number) where device databases and plists are copied to be read or edited. Clear deletes
 * those copies once the changes have been written back; folders in it belong to the job that made
 * them (an EPUB unpacked for import), which may still be copying them and deletes them itself.
 */
using System.IO;
using GarviVo.Util;

namespace GarviVo
{
    public class Session
    {
        public Session(IPod pod)
        {
            string name = pod.DeviceInfo.SerialNumber;
            if (string.IsNullOrEmpty(name))
            {
                name = "device";
            }
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '_');
            }
            TempFilesPath = Path.Combine(GlobalTools.GetAppDataTempPath(), name);
            Directory.CreateDirectory(TempFilesPath);
        }

        public string TempFilesPath { get; private set; }

        public void Clear()
        {
            DirectoryInfo folder = new DirectoryInfo(TempFilesPath);
            foreach (FileInfo file in folder.GetFiles())
            {
                try { file.Delete(); } catch (IOException) { }
            }
        }
    }
}

/*
 * Library-wide entry points: the device file systems the library knows (iOS devices through the
 * mobile-device library, disk-mode iPods on a drive), asked in turn for the devices present; and
 * the unpacking of native files embedded in this assembly next to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GarviVo.IPodDevice.FileSystems;

namespace GarviVo
{
    public static class GarviVoLibrary
    {
        private static readonly DeviceFileSystem[] _fileSystems = { new IPhoneFileSystem(), new StandardFileSystem() };

        public static IEnumerable<DeviceFileSystem> RegisteredFileSystems
        {
            get { return _fileSystems; }
        }

        /// <summary>Writes the embedded resource ending in fileName to the program folder; nothing when the
        /// assembly holds no such resource (the system's copy of the library is used then).</summary>
        public static void UnpackEmbeddedResource(string fileName, bool overwrite)
        {
            Assembly assembly = typeof(GarviVoLibrary).Assembly;
            string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase) && (overwrite || !File.Exists(target)))
                {
                    using (Stream resource = assembly.GetManifestResourceStream(name))
                    using (Stream file = File.Create(target))
                    {
                        resource.CopyTo(file);
                    }
                    return;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using GarviVo.Parsers.iTunesDB;
using ToolsHelper.Plist;

namespace GarviVo.Plist
{
    public class RingtongPlist
    {
        public static void WriteRingtongPlist(string Path, List<Track> RtTracks)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            Dictionary<string, object> rings = new Dictionary<string, object>();
            foreach (Track Song in RtTracks)
            {
                Dictionary<string, object> temp = new Dictionary<string, object>();
                temp.Add("GUID", Convert.ToString(Song.DBId, 16));
                temp.Add("Name", Song.Title);
                temp.Add("Purchased", false);
                temp.Add("Total Time", Song.Length.MilliSeconds);

                string RTfileName = Song.FilePath;
                // Track paths are '/'-separated on the device; '\\' is kept for paths built on Windows.
                int lastPos = RTfileName.LastIndexOfAny(new char[] { '/', '\\' });
                if (lastPos > 0)
                {
                    rings.Add(RTfileName.Substring(lastPos + 1), temp);
                }
            }
            dict.Add("Ringtones", rings);
            PListReadWrite.writeXml(dict, Path);
        }

        /// <summary>
        /// Gathers every ringtone track on the device, writes the plist to the session temp folder
        /// and copies it over the device's ringtone plist.
        /// </summary>
        public static void SaveToDevice(IPod pod)
        {
            List<Track> tracks = pod.Tracks.FindAll(t => t.MediaType == MediaType.Ringtone);
            string rplistpath = System.IO.Path.Combine(pod.Session.TempFilesPath, "Ringtones.plist");
            WriteRingtongPlist(rplistpath, tracks);
            pod.FileSystem.CopyFileToDevice(rplistpath, pod.FileSystem.DriveLetter + @"iTunes_Control/iTunes/Ringtones.plist");
        }
    }
}

/*
 * Holds the inputs for one media conversion: a file path, a MediaFile, and bitrate and size as
 * plain strings. Each is exposed through a get/set property with no checks.
 */
using System;
using GarviVo.Entity;

namespace GarviVo.Converter.MediaEntity
{
    public class ConverDescrible
    {
        private string _filePath = "";

        private string _vedeoBitrate = "";

        /// <summary>
        /// Starts null, unlike the string fields, which start empty.
        /// </summary>
        private MediaFile _mediaFileInfo;

        private string _vedeoSize = "";

        public string FilePath { get { return _filePath; } set { _filePath = value; } }

        public MediaFile MediaFileInfo { get { return _mediaFileInfo; } set { _mediaFileInfo = value; } }

        public string VedeoBitrate { get { return _vedeoBitrate; } set { _vedeoBitrate = value; } }

        public string VedeoSize { get { return _vedeoSize; } set { _vedeoSize = value; } }

        public ConverDescrible()
        {
        }
    }
}

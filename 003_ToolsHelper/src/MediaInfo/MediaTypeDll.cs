/*
 * Reads the properties of a media file through the native MediaInfo library. Strings cross the
 * boundary as UTF-8 (the library's narrow-character functions), so the same calls serve every
 * platform. MediaKind tells which kinds of streams the opened file holds (None for none or no file).
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ToolsHelper.MediaInfo
{
    public class MediaTypeDll
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_New();
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, byte[] fileName);
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, byte[] parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, byte[] option, byte[] value);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Count_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber);

        private IntPtr _handle;

        public MediaTypeDll()
        {
            try
            {
                _handle = MediaInfoA_New();
                Option("CharSet", "UTF-8");
            }
            catch (Exception)
            {
                _handle = IntPtr.Zero;
            }
        }

        ~MediaTypeDll()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfoA_Delete(_handle);
            }
        }

        /// <summary>
        /// 文件包含的媒体类型
        /// </summary>
        public MediaTypes MediaKind { get; set; }

        /// <summary>
        /// 打开媒体文件，并得到其媒体类型
        /// </summary>
        public void Open(string fileName)
        {
            MediaKind = MediaTypes.None;
            if (_handle == IntPtr.Zero || MediaInfoA_Open(_handle, ToBytes(fileName)) == IntPtr.Zero)
            {
                return;
            }
            if (Count(StreamKind.Audio) > 0) MediaKind |= MediaTypes.Audio;
            if (Count(StreamKind.Video) > 0) MediaKind |= MediaTypes.Video;
            if (Count(StreamKind.Image) > 0) MediaKind |= MediaTypes.Photo;
            if (Count(StreamKind.Text) > 0) MediaKind |= MediaTypes.Text;
            if (Count(StreamKind.Chapters) > 0) MediaKind |= MediaTypes.Chapters;
        }

        public void Close()
        {
            if (_handle != IntPtr.Zero)
            {
                MediaInfoA_Close(_handle);
            }
        }

        /// <summary>
        /// 读取一个流的参数值，没有时为空字符串
        /// </summary>
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return FromPtr(MediaInfoA_Get(_handle, (IntPtr)(int)streamKind, (IntPtr)streamNumber, ToBytes(parameter), (IntPtr)(int)InfoKind.Text, (IntPtr)(int)InfoKind.Name));
        }

        /// <summary>
        /// 设置或查询库的选项；库不可用时为空字符串
        /// </summary>
        public string Option(string option, string value)
        {
            if (_handle == IntPtr.Zero)
            {
                return "";
            }
            return FromPtr(MediaInfoA_Option(_handle, ToBytes(option), ToBytes(value)));
        }

        public string Option(string option)
        {
            return Option(option, "");
        }

        private int Count(StreamKind streamKind)
        {
            return (int)MediaInfoA_Count_Get(_handle, (IntPtr)(int)streamKind, (IntPtr)(-1));
        }

        private static byte[] ToBytes(string text)
        {
            return Encoding.UTF8.GetBytes((text ?? "") + "\0");
        }

        private static string FromPtr(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
            {
                return "";
            }
            int length = 0;
            while (Marshal.ReadByte(ptr, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(ptr, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}

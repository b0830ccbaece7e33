using System;
using System.IO;

namespace IPhoneConnector
{
    /// <summary>An open file on the device, read and written through AFC.</summary>
    public class IPhoneFile : IDisposable
    {
        private readonly IntPtr _afc;
        private long _handle;
        /// <summary>AFC result of the open: 0 when the file is open.</summary>
        public int _openState;

        public IPhoneFile(IPhone iphone, string path, OpenMode mode)
        {
            _afc = iphone.AFCHandle;
            _openState = AppleMobileDeviceAPI.AFCFileRefOpen(_afc, AppleMobileDeviceAPI.ToUtf8(path), (ulong)mode, ref _handle);
            if (_openState == 0)
            {
                IPhoneFileInfo info = iphone.GetFileInfo(path);
                Length = info.Size;
            }
        }

        public long Length { get; private set; }

        /// <summary>Reads up to count bytes; fewer only at the end of the file.</summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            int done = 0;
            while (done < count)
            {
                byte[] chunk = new byte[Math.Min(count - done, 1 << 20)];
                uint length = (uint)chunk.Length;
                if (AppleMobileDeviceAPI.AFCFileRefRead(_afc, _handle, chunk, ref length) != 0 || length == 0)
                {
                    break;
                }
                Array.Copy(chunk, 0, buffer, offset + done, (int)length);
                done += (int)length;
            }
            return done;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            byte[] chunk = new byte[count];
            Array.Copy(buffer, offset, chunk, 0, count);
            if (AppleMobileDeviceAPI.AFCFileRefWrite(_afc, _handle, chunk, (uint)count) != 0)
            {
                throw new IOException("AFC write failed");
            }
        }

        public void Seek(long offset, SeekOrigin origin)
        {
            AppleMobileDeviceAPI.AFCFileRefSeek(_afc, _handle, offset, (ulong)origin);
        }

        public void Dispose()
        {
            if (_openState == 0)
            {
                AppleMobileDeviceAPI.AFCFileRefClose(_afc, _handle);
                _openState = -1;
            }
        }
    }
}

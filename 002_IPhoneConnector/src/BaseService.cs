using System;
using System.Text;

namespace IPhoneConnector
{
    /// <summary>A lockdown service connection that exchanges property lists, each sent as a 4-byte big-endian length and the plist.</summary>
    public class BaseService
    {
        protected int socket_fd;

        public BaseService()
        {
        }

        internal BaseService(int connection)
        {
            socket_fd = connection;
        }

        public bool SendXMLReques(string message)
        {
            byte[] body = Encoding.UTF8.GetBytes(message);
            byte[] packet = new byte[body.Length + 4];
            packet[0] = (byte)(body.Length >> 24);
            packet[1] = (byte)(body.Length >> 16);
            packet[2] = (byte)(body.Length >> 8);
            packet[3] = (byte)body.Length;
            Array.Copy(body, 0, packet, 4, body.Length);
            return socket_fd != 0 && AppleMobileDeviceAPI.AMDServiceConnectionSend(new IntPtr(socket_fd), packet, packet.Length) == packet.Length;
        }

        public byte[] ReadXMLReply()
        {
            byte[] header = ReadBytes(4);
            if (header == null)
            {
                return null;
            }
            return ReadBytes(header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3]);
        }

        /// <summary>Reads exactly count bytes, or null when the connection ends first.</summary>
        internal byte[] ReadBytes(int count)
        {
            byte[] result = new byte[count];
            int done = 0;
            while (done < count)
            {
                byte[] chunk = new byte[count - done];
                int got = AppleMobileDeviceAPI.AMDServiceConnectionReceive(new IntPtr(socket_fd), chunk, chunk.Length);
                if (got <= 0)
                {
                    return null;
                }
                Array.Copy(chunk, 0, result, done, got);
                done += got;
            }
            return result;
        }
    }
}

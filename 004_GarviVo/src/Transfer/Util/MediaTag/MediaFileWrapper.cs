/*
 * Copies just enough of a media file from a connected device to a local file for tag reading,
 * choosing the method by file extension. For MP4-family files it walks the top-level boxes and
 * copies every box except mdat, so the local copy keeps the metadata but not the media data. For
 * MP3 files it copies the leading tag area plus a fixed margin, then the final 128 bytes, where an
 * ID3v1 tag sits. Other extensions copy nothing.
 */
using System;
using System.IO;
using IPhoneConnector;
using ByteVector = TagLib.ByteVector;


namespace GarviVo.Transfer.Util.MediaTag
{
    /// <summary>
    /// Holds one parsed box header: frameSize includes the header, and headerSize is 8, or 16 when
    /// a 64-bit size is used.
    /// </summary>
    public class BoxHeader
    {

        public ByteVector frameType;
        public ByteVector extendedType;
        public UInt64 frameSize;
        public uint headerSize;

    }

    public class  MediaFileWrapper
    {

        public static void WrapperFileToLocal(IPhone Iphone, string srcPath, string localPath)
        {
            
            string path = srcPath;
            // Without a dot extensionStart is 0, and with a trailing dot it equals the length, so both leave
            // the extension empty and fall to the default case; for example "Song.M4A" gives
            // "m4a".
            int extensionStart = path.LastIndexOf(".") + 1;
            string extension = "";
            if ((extensionStart >= 1) && (extensionStart < path.Length))
            {
                extension = path.Substring(extensionStart, path.Length - extensionStart).ToLower(System.Globalization.CultureInfo.InvariantCulture);
            }
            switch (extension)
            {
                case "m4v":
                case "m4a":
                case "mp4":
                case "m4b":
                case "m4r":
                case "m4p":

                    using(IPhoneFile Ifile = new IPhoneFile(Iphone,srcPath,OpenMode.Read)){
                        // Reading only proceeds when _openState is 0; otherwise no local file is
                        // written.
                        if (Ifile._openState == 0)
                        {
                            FileStream fs = File.Create(localPath);
                            try
                            {
                                ByteVector data = "mdat";
                                BoxHeader cBoxHeader = new BoxHeader();
                                Int64 total = 0;
                                while (total < Ifile.Length)
                                {
                                    //字节数够读（使byte数据每次都是相同的格式）
                                    cBoxHeader = ReadFrameHeader(Ifile, total);
                                    // Stops on a size smaller than its own header or larger than
                                    // what remains; a zero size would otherwise never advance
                                    // total and the loop would not end.
                                    if (cBoxHeader.frameSize < cBoxHeader.headerSize
                                        || cBoxHeader.frameSize > (ulong)(Ifile.Length - total))
                                    {
                                        break;
                                    }
                                    // Every box except mdat is copied whole, header included, in
                                    // file order.
                                    if (cBoxHeader.frameType != data)
                                    {

                                        Ifile.Seek(total, SeekOrigin.Begin);
                                        byte[] fd = new byte[cBoxHeader.frameSize];
                                        int size = Ifile.Read(fd, 0, fd.Length);
                                        fs.Write(fd, 0, size);

                                    }
                                    // mdat is skipped by advancing past it without copying; for
                                    // example, a 24-byte box at offset 0 moves total to 24 for the
                                    // next header.
                                    total += (long)cBoxHeader.frameSize;
                                
                                }
                            }
                            finally
                            {
                                if (fs != null)
                                {
                                    fs.Dispose();
                                }
                            }
                        }
                    }

                    break;

                case "mp3":
                  
                    // A tail of this size is appended after the head copy, matching the fixed
                    // 128-byte ID3v1 tag at the end of the file.
                    int discardSize = 128;
                    int verifyLength = 16384 * 1;
                    using(IPhoneFile Ifile = new IPhoneFile(Iphone,srcPath,OpenMode.Read))
                    {
                        if (Ifile._openState == 0)
                        {
                            FileStream fs = File.Create(localPath);
                            try
                            {

                                byte[] data = new byte[32];
                                int readed = Ifile.Read(data, 0, data.Length);
                                ByteVector tag = new ByteVector(data);

                                ByteVector header = "APETAGEX";
                                ByteVector headerInID = "ID3";
                                uint tagSize = 0;
                                // Any failure while reading the size leaves tagSize at 0, so only
                                // the header and the fixed margin are copied.
                                try
                                {
                                    // An APE tag header stores its size as a little-endian 32-bit
                                    // value at offset 12.
                                    if (tag.StartsWith(header))
                                    {
                                        tagSize = tag.Mid(12, 4).ToUInt(false);
                                    }

                                    // An ID3v2 header stores its tag size at bytes 6 to 9 as a
                                    // syncsafe value, which ToUInt decodes.
                                    if (tag.StartsWith(headerInID))
                                    {
                                        byte[] num = new byte[4];
                                        Array.Copy(data, 6, num, 0, 4);
                                        tagSize = ToUInt(num);
                                    }
                                }
                                catch (Exception)
                                {

                                }

                                Ifile.Seek(0, SeekOrigin.Begin);
                                // Head length is the 10-byte ID3v2 header plus the tag size plus a
                                // 16384-byte margin, clamped to the file length; for example,
                                // tagSize 4000 gives 20394 bytes.
                                long bufferLength = 10L + tagSize + verifyLength;
                                if (bufferLength > Ifile.Length)
                                {
                                    bufferLength = Ifile.Length;
                                }
                                if (bufferLength < 0)
                                {
                                    bufferLength = 0;
                                }
                                byte[] buffer = new byte[bufferLength];
                                readed = Ifile.Read(buffer, 0, buffer.Length);
                                fs.Write(buffer, 0, readed);

                                // The last discardSize bytes are appended after the head, so the
                                // local file is the head followed by the tail, with the middle
                                // left out.
                                Ifile.Seek(-discardSize, SeekOrigin.End);
                                byte[] endbuffer = new byte[discardSize];
                                readed = Ifile.Read(endbuffer, 0, endbuffer.Length);
                                fs.Write(endbuffer, 0, readed);
                            }
                            finally
                            {
                                if (fs != null)
                                {
                                    fs.Dispose();
                                }
                            }
                        }
                    }
                    break;


                default:return;
            }
        }

        /// <summary>
        /// Reads 32 bytes at position and parses one box header: a big-endian 32-bit size followed
        /// by a 4-byte type. A size of 1 switches to a 16-byte header with the 64-bit size after
        /// the type. A uuid type takes the 16 bytes after the header as the extended type, which
        /// frameSize already counts. The read leaves the file position moved, so the caller seeks
        /// again before copying.
        /// </summary>
        private static BoxHeader ReadFrameHeader(IPhoneFile Ifile, Int64 position)
        {

            BoxHeader result = new BoxHeader();

            ByteVector frameID = "uuid";

            #region 文件重定向
            Ifile.Seek(position, SeekOrigin.Begin);

            #endregion

            byte[] data = new byte[32];
            Ifile.Read(data, 0, data.Length);

            ByteVector headerBytes = new ByteVector(data);

            int startOffset = 0;
            // Fewer than 8 bytes read means the file ended inside the header; the IOException
            // passes out of WrapperFileToLocal after the local stream is disposed.
            if (headerBytes.Count < (8 + startOffset))
            {
                throw new IOException("Not enough data in box header.");
            }

            result.headerSize = 8;
            result.frameSize = headerBytes.Mid(startOffset, 4).ToUInt();
            result.frameType = headerBytes.Mid(startOffset + 4, 4);
            if (result.frameSize == 1)
            {
                if (headerBytes.Count < (8 + startOffset))
                {
                    throw new IOException("Not enough data in box header.");
                }

                result.headerSize += 8;
                result.frameSize = headerBytes.Mid(startOffset + 8, 8).ToULong();
                startOffset += 8;
            }
            if (result.frameType == frameID)
            {
                if (headerBytes.Count < (16 + startOffset))
                {
                    throw new IOException("Not enough data in box header.");
                }
                result.extendedType = headerBytes.Mid(startOffset + 8, 0x10);
            }
            else
            {
                result.extendedType = null;
            }
            return result;
        }

        /// <summary>
        /// Decodes a big-endian syncsafe integer from the low 7 bits of at most the first four
        /// bytes; for example, 00 00 02 01 gives 2 &lt;&lt; 7 | 1 = 257, and an empty array gives
        /// 0.
        /// </summary>
        public static uint ToUInt(byte[] data)
        {
            uint result = 0x0;
            int lastIndex = (data.Length > 4) ? 3 : (data.Length - 1);
            for (int i = 0; i <= lastIndex; i++)
            {
                result |= (data[i] & 0x7fu) << ((0x7 * (lastIndex - i)));
            }
            return result;
        }

    }
}

/*
 * Parses and rebuilds the hdfm envelope at the start of a library database file. read checks the
 * tag and the length fields against the real file size. It keeps the version string and the
 * unparsed header bytes, then decrypts the body with crypt and inflates it. write runs the same
 * path backwards: it deflates when compressContents is set, encrypts, and emits a new header whose
 * lengths are recomputed from the current data. readInline parses a shorter header form that sits
 * inside another structure and carries no body, and ITunesVersion supplies the major-version test
 * that decides how much of the body crypt touches.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;

using System.Security.Cryptography;
using ToolsHelper.SysLog;

using iTunesAnalyze.Util.AES;

namespace iTunesAnalyze.LibraryAnalyze
{
    /// <summary>
    /// Instances come only from read or readInline, since the constructor is private; write
    /// serializes one back out.
    /// </summary>
    public class Hdfm
    {
        public string version;
        /// <summary>
        /// True when the version string parses as a System.Version below 11.1; readInline takes it
        /// from its caller and passes it to Util.ToInt32 for each integer it reads.
        /// </summary>
        public bool isMustReverse = false;

        public int unknown;
        /// <summary>
        /// Header bytes after the version string, kept unparsed and written back unchanged; their
        /// length is part of the header length computed on save.
        /// </summary>
        public byte[] headerRemainder;
        /// <summary>
        /// Decrypted, inflated body produced by read; instances from readInline leave it null.
        /// </summary>
        public byte[] fileData;
        /// <summary>
        /// Makes write deflate the body before encrypting it.
        /// </summary>
        public bool compressContents;

        private Hdfm(string version, int unknown, byte[] headerRemainder, byte[] fileData, bool compressContents, bool isMustReverse)
        {
            this.version = version;
            this.unknown = unknown;
            this.isMustReverse = isMustReverse;
            this.headerRemainder = headerRemainder;
            this.fileData = fileData;
            this.compressContents = compressContents;
        }

        /// <summary>
        /// Expects the reader at the very start of the file and fileLength to be the whole file
        /// size, because it consumes the header and then every remaining byte.
        /// </summary>
        public static Hdfm read(BinaryReader reader, long fileLength)
        {
            int hdfmStart = Util.GetInt32(reader);
            Util.assertEquals("hdfm", Util.toString(hdfmStart));
            int headerLength = Util.GetInt32(reader);
            int hdfmLength = Util.GetInt32(reader);

            // The third field must equal the real file size, so a truncated or padded file is
            // rejected before any decryption is attempted.
            if (fileLength != hdfmLength)
            {
                LogMessager.Write("Disk file is " + fileLength + " but header claims " + hdfmLength, LogMessager.LogMessageType.Error);
                throw new IOException("Disk file is " + fileLength + " but header claims " + hdfmLength);
            }

            int unknown = Util.GetInt32(reader);
            int versionLength = reader.ReadByte();
            byte[] versionData = new byte[versionLength];
            versionData = reader.ReadBytes(versionLength);
            string version = Encoding.ASCII.GetString(versionData);

            //IsMustReverse
            bool isMustReverse = false;
            // System.Version needs at least two numeric parts, so a value such as "9" or a
            // non-numeric string throws here and isMustReverse stays false.
            try
            {
                // For example, "10.7" is below 11.1 and sets the flag, while "12.0" leaves it
                // false.
                if (new Version("11.1") > new Version(version))
                {
                    isMustReverse = true;
                }
            }
            catch (Exception)
            {
            }

            // The 17 bytes are the four 4-byte fields already read (tag, header length, file
            // length, unknown) plus the one-byte version length; a 4-character version gives 21.
            int needToRead = versionLength + 17;

            // Everything between the version and headerLength is kept raw; a headerLength smaller
            // than needToRead makes this size negative and the allocation throws.
            byte[] remainder = new byte[headerLength - needToRead];
            remainder = reader.ReadBytes(remainder.Length);
            needToRead += remainder.Length;
            // ReadBytes returns fewer bytes than asked at end of stream, which is the case this
            // check rejects.
            if (headerLength != needToRead)
            {
                LogMessager.Write("Header claims to be " + headerLength + " bytes but read " + needToRead, LogMessager.LogMessageType.Error);
                throw new IOException("Header claims to be " + headerLength + " bytes but read " + needToRead);
            }

            // The body is every byte after the header up to fileLength.
            byte[] data = new byte[(int)(fileLength - needToRead)];
            data = reader.ReadBytes(data.Length);
            byte[] decryptedData = new byte[data.Length];
            // Decryption comes before inflation because write deflates first and encrypts
            // afterwards.
            decryptedData = Hdfm.crypt(version, data, Cipher.DECRYPT_MODE);
            byte[] inflatedData = Hdfm.inflate(decryptedData);
            // inflate gives an empty array (or null) for a body that is not zlib data: such a
            // body is kept as decrypted and marked uncompressed, so write stores it the same way.
            bool isCompressed = inflatedData != null && inflatedData.Length > 0;
            if (!isCompressed)
            {
                inflatedData = decryptedData;
            }

            return new Hdfm(version, unknown, remainder, inflatedData, isCompressed, isMustReverse);
        }

        /// <summary>
        /// Parses a header embedded in another structure: length is that structure's declared size
        /// and consumed is how many of its bytes were read before this call. For example, consumed
        /// 8 and a 4-byte version give 25, so a length of 40 leaves a 15-byte remainder.
        /// </summary>
        public static Hdfm readInline(BinaryReader reader, int length, int consumed, bool isMustReverse)
        {
            int zeroLength = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            // The inline form holds zero where the standalone form holds the tag, and any other
            // value is rejected.
            if (zeroLength != 0)
            {
                LogMessager.Write("Expected zero for inline HDFM length (was " + zeroLength + ")", LogMessager.LogMessageType.Error);
                throw new IOException("Expected zero for inline HDFM length (was " + zeroLength + ")");
            }

            int unknown = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            int headerLength = Util.ToInt32(reader.ReadBytes(4), 0, isMustReverse);
            int versionLength = reader.ReadByte();
            byte[] versionData = new byte[versionLength];
            versionData = reader.ReadBytes(versionLength);
            string version = System.Text.Encoding.ASCII.GetString(versionData);

            // The 13 bytes are the three 4-byte fields plus the version-length byte read here.
            consumed += versionLength + 13;

            byte[] remainder = new byte[length - consumed];
            remainder = reader.ReadBytes(remainder.Length);
            consumed += remainder.Length;
            if (consumed != length)
            {
                LogMessager.Write("Expected to read " + length + " bytes but read " + consumed, LogMessager.LogMessageType.Error);
                throw new IOException("Expected to read " + length + " bytes but read " + consumed);
            }

            // No body is read, so fileData is null and compressContents false.
            return new Hdfm(version, headerLength, remainder, null, false, isMustReverse);
        }

        /// <summary>
        /// Runs AES over a 16-byte-aligned prefix and copies the rest through untouched, so the
        /// result is always orig.Length bytes; read and write call it with opposite modes.
        /// </summary>
        private static byte[] crypt(string version, byte[] orig, Cipher mode)
        {
            byte[] result = new byte[orig.Length];
            string name = "BHUILuilfghuila3";

            //-||-----10以上版本进行AES128解密或者加密时，只处理前“102400”个（16的倍数）数据。其余部分保持原始数据返回----||-
            int dataLen;
            if (ITunesVersion.isAtLeast(version, 10))
            {
                dataLen = Math.Min(orig.Length, 102400);
            }
            else
            {
                dataLen = orig.Length;
            }

            // The prefix is rounded down to a multiple of 16. From a version 9 file, 1000 bytes
            // give 992 processed and an 8-byte tail copied as is; from version 12, 250000 bytes
            // give 102400 processed and 147600 copied.
            int mod = 16;
            dataLen = dataLen - dataLen % mod;
            int cLen = orig.Length - dataLen;

            byte[] cData = new byte[dataLen];
            Array.Copy(orig, 0, cData, 0, cData.Length);

            if (mode == Cipher.DECRYPT_MODE)
            {                
                cData = AESEncDecCode.Decrypt(name, cData);

            }
            else if (mode == Cipher.ENCRYPT_MODE)
            {
                // Only the first cData.Length bytes of the encryptor's output are kept, so the
                // body keeps its length and the length fields written by write stay consistent.
                byte[] tempCDdata = AESEncDecCode.Encrypt(name, cData);
                Array.Copy(tempCDdata, 0, cData, 0, cData.Length);
            }
            Array.Copy(cData, 0, result, 0, cData.Length);
            // The tail starts right after the processed prefix; for modes other than the two
            // handled above, the prefix is also copied unchanged.
            Array.Copy(orig, cData.Length, result, cData.Length, cLen);

            return result;
        }

        /// <summary>
        /// Decompresses zlib data in 1024-byte chunks and returns null if setting up or copying
        /// throws outside the chunk read.
        /// </summary>
        public static byte[] inflate(byte[] orig)
        {
            byte[] result = null;
            System.IO.MemoryStream memstm = null;
            System.IO.MemoryStream compstm = null;
            Ionic.Zlib.ZlibStream src = null;
            try
            {
                // Inputs above 30000000 bytes get a large preset capacity so the output stream
                // grows fewer times.
                if (orig.Length > 30000000)
                {
                    compstm = new System.IO.MemoryStream(308435456);
                }
                else
                {
                    compstm = new System.IO.MemoryStream();
                }
                memstm = new System.IO.MemoryStream(orig);
                src = new Ionic.Zlib.ZlibStream(memstm, Ionic.Zlib.CompressionMode.Decompress);
                byte[] buff = new byte[1024];
                while (true)
                {
                    int count = 0;
                    // A read error is treated like end of stream, so input that is not zlib yields
                    // an empty array and input that is cut short yields whatever was inflated
                    // before the error.
                    try
                    {
                        count = src.Read(buff, 0, buff.Length);
                    }
                    catch (System.Exception)
                    {
                        count = 0;
                    }

                    if (count <= 0) break;
                    compstm.Write(buff, 0, count);
                }
                result = compstm.ToArray();
 
                memstm.Close();
                memstm.Dispose();
                compstm.Close();
                compstm.Dispose();
                GC.Collect();

            }
            catch (System.Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            finally
            {
                if (src != null) src.Close();
            }

            return result;
        }

        /// <summary>
        /// Compresses with zlib at level -1, the library's default level, by pushing the whole
        /// input through ZOutputStream. finish must run before outMS.ToArray or the last block
        /// stays buffered; if an exception is thrown it is logged and the array allocated on the
        /// first line is returned.
        /// </summary>
        private static byte[] deflate(byte[] orig)
        {
            byte[] result = new byte[orig.Length];
            try
            {
                using (MemoryStream outMS = new MemoryStream())
                {
                    using (zlib.ZOutputStream compress = new zlib.ZOutputStream(outMS, -1))
                    {
                        using (Stream inMS = new MemoryStream(orig))
                        {
                            Hdfm.CopyStream(inMS, compress);
                            compress.finish();
                            result = outMS.ToArray();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

            return result;
        }

        /// <summary>
        /// Writes the stored fileData and, like the overload, closes the writer.
        /// </summary>
        public void write(BinaryWriter bw)
        {
            write(bw, fileData);
        }

        /// <summary>
        /// The layout mirrors read: tag, header length, total length, unknown, version-length byte,
        /// version, remainder and then the encrypted body. bw is closed at the end, which also
        /// closes its underlying stream, so callers cannot write after it.
        /// </summary>
        public void write(BinaryWriter bw, byte[] dat)
        {
            if (compressContents)
            {
                dat = deflate(dat);
            }

            byte[] verStr = Encoding.ASCII.GetBytes(version);
            // The version length has to fit the single byte it is stored in.
            Trace.Assert(verStr.Length < 256);

            // HDFM
            bw.Write(Util.GetBytes(Util.fromString("hdfm"), 4));

            // hdfm header size
            int headerLength = 17 + headerRemainder.Length + verStr.Length;
            bw.Write(Util.GetBytes(headerLength, 4));

            // hdfm section size; headerLength is start of enc. section
            int hdfmLength = headerLength + dat.Length;
            // dat has already been deflated here, and crypt keeps its length, so this total
            // matches the bytes actually written below.
            bw.Write(Util.GetBytes(hdfmLength, 4));

            bw.Write(Util.GetBytes(unknown, 4));

            bw.Write(Util.GetBytes(verStr.Length, 1));
            bw.Write(verStr);

            // remainder
            bw.Write(headerRemainder);

            // encrypted
            byte[] eb = Hdfm.crypt(version, dat, Cipher.ENCRYPT_MODE);
            // Encryption runs after compression, the reverse of read's decrypt-then-inflate order.
            bw.Write(eb);

            bw.Flush();
            bw.Close();
        }

        /**
         * Copies from one stream to another.
         * 
         * @param input
         *            InputStrream to read from.
         * @param output
         *            OutputStream to write to.
         */
        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            // The buffer is as large as the whole input, so input must support Length; usually one
            // Read copies everything and the next returns 0.
            byte[] buffer = new byte[input.Length];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
            output.Flush();
        }
    }
    public class ITunesVersion
    {
        /// <summary>
        /// Compares only the text before the first dot, or the whole string when there is none,
        /// with majorVersion. "10.2" with 10 gives true and "9.2" gives false; a non-numeric prefix
        /// returns false, but a null string throws before the try.
        /// </summary>
        public static bool isAtLeast(string fullVersion, int majorVersion)
        {
            int dotIndex = fullVersion.IndexOf('.');
            if (dotIndex < 0)
            {
                dotIndex = fullVersion.Length;
            }
            try
            {
                return int.Parse(fullVersion.Substring(0, dotIndex)) >= majorVersion;
            }
            catch
            {
                return false;
            }
        }
    }
}

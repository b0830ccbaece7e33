/*
 * Stand-in for zlib.net's zlib.ZOutputStream (the zlib.net package is not served): the output
 * stream that Hdfm.write deflates the library body through. It hands the work on to Ionic.Zlib
 * (DotNetZip) and writes the same zlib format (header, deflate data, Adler-32 trailer). Only what
 * Hdfm calls is here: the (stream, level) constructor with level -1 for the default, Write, Flush,
 * finish, which completes the zlib stream without closing the target, and Close/Dispose.
 * Linked into 001_iTunesAnalyze by its csproj.
 */
using System;
using System.IO;

namespace zlib
{
    public class ZOutputStream : Stream
    {
        private readonly Stream target;
        private Ionic.Zlib.ZlibStream deflater;

        public ZOutputStream(Stream output, int level)
        {
            target = output;
            Ionic.Zlib.CompressionLevel ionicLevel = level < 0 ? Ionic.Zlib.CompressionLevel.Default : (Ionic.Zlib.CompressionLevel)level;
            deflater = new Ionic.Zlib.ZlibStream(output, Ionic.Zlib.CompressionMode.Compress, ionicLevel, true);
        }

        /// <summary>
        /// Writes out the last block and the trailer; later writes are refused.
        /// </summary>
        public void finish()
        {
            if (deflater != null)
            {
                deflater.Close();
                deflater = null;
            }
            target.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (deflater == null) throw new ObjectDisposedException("ZOutputStream");
            deflater.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            if (deflater != null) deflater.Flush();
            target.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                finish();
                target.Close();
            }
            base.Dispose(disposing);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return deflater != null; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}

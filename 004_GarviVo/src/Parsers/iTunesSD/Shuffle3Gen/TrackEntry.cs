/*
 * Writes one track as a fixed-layout binary record. The record has the "rths" tag, a declared
 * size, timing and volume values, a numeric file-type code, a 256-byte path, bookmark and playback
 * flags, 16-bit track and disc numbers, the database ID, and zero padding. BinaryWriter writes
 * multi-byte values little-endian, and each field's width follows the type of the Track property
 * written. Read and GetSectionSize throw, so this class only writes.
 */
using System;
using System.IO;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.iTunesSD.Shuffle3Gen
{
    internal class TrackEntry : BaseDatabaseElement
	{
		private int _entrySize;
		private Track _track;
        private string _fileName;
		
		public TrackEntry( Track track )
		{
			_track = track;
			// The declared record size is 0x174, which is 372 bytes.
			_entrySize = 0x174;
            // The path starts with "/". Backslashes are turned into forward slashes when the name
            // is encoded.
            _fileName = "/" + track.FilePath;
		}

        #region overrides
        internal override void Read(IPod iPod, BinaryReader reader)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        internal override void Write(BinaryWriter writer)
        {
            writer.Write("rths".ToCharArray());
            writer.Write(_entrySize);
            writer.Write(_track.StartTime);
            writer.Write(_track.Length.MilliSeconds);
            writer.Write(_track.VolumeAdjustment);
            writer.Write(convetFiletype(_track.FileType));
            // Always 256 bytes, zero-padded.
            writer.Write(GetSDFormatFileName());
            writer.Write(_track.BookmarkTime);
            writer.Write((byte)0);
            writer.Write(_track.RememberPlaybackPosition);
            writer.Write((byte)0);
            writer.Write((byte)0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            // Track and disc numbers are cut to 16 bits, so values above 32767 wrap.
            writer.Write((Int16)_track.TrackNumber);
            writer.Write((Int16)_track.DiscNumber);
            writer.Write(0);
            writer.Write(0);
            writer.Write(_track.DBId);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
            writer.Write(0);
        } 
        #endregion
        internal override int GetSectionSize()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Encodes the path as ASCII in a zero-filled 256-byte buffer. Non-ASCII characters become
        /// '?', and a path over 256 bytes makes CopyTo throw.
        /// </summary>
        private byte[] GetSDFormatFileName()
        {
            _fileName = _fileName.Replace(@"\", "/");
            byte[] tempByte = new byte[256];
            byte[] data = System.Text.Encoding.ASCII.GetBytes(_fileName);
            data.CopyTo(tempByte, 0);
            return tempByte;

        }


        /// <summary>
        /// Matching is a case-sensitive substring test, checked in order. "m4a" or "AAC audio" give
        /// 2, "WAV" gives 4, and "MP3" or mixed case such as "Mp4" give 1. A null type throws.
        /// </summary>
        private UInt32 convetFiletype(String filetype)
        {
            String[] AAC = { "AAC", "MP4","M4A","aac", "mp4", "m4a" };
            String[] WAVE = { "WAV", "wav" };
            UInt32 result = 1;
            foreach (String item in AAC)
            {
                if (filetype.Contains(item))
                {
                    return result = 0x2;
                }
            }
            foreach (String item in WAVE)
            {
                if (filetype.Contains(item))
                {
                    return result = 0x4;
                }
            }
            return result;
        }


    }
}

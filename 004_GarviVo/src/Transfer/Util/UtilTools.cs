/*
 * Builds NewTrack records that describe a media file for import, taking the metadata from one of
 * several sources: a TagLib-parsed file, the MediaTypeDll reader from ToolsHelper.MediaInfo, an
 * iTunesAnalyze.Entity.Track, a parsed iTunesDB track or a row read from SQLite. The file-backed
 * paths fill the tag fields and decide IsVideo from the parser's media flags, or from the file
 * extension when the parser reports none. They then settle DBMediaType from an explicit type
 * number, from the selected category node, or from IsVideo plus the .m4b extension, and the TagLib
 * paths copy the first embedded picture to a temp file. Alongside sit helpers that pick an ID3v2
 * text encoding and store it in TagLib's static default, resolvers that let TagLib open .m4b and
 * .m4r files as MPEG-4, a config file check, an encrypted INI value reader and an eight-digit
 * random id generator. The only state shared across calls is the RandomID generator and
 * TagLib.Id3v2.Tag.DefaultEncoding.
 */
using System;
using TagLib;
using System.Security.Cryptography;
using System.IO;
using iTunesAnalyze.Entity;
using GarviVo.Transfer.Entity;
using ToolsHelper.FileAttribute;
using GarviVo.ParsesSqlite;
using System.Drawing;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers;
using ToolsHelper.MediaInfo;
using System.Text;
using GarviVo.Util;

namespace GarviVo.Transfer.Util
{
    /// <summary>
    /// Static helpers with no instance state. The track builders rely on a fixed order: FilePath is
    /// set before IsVideo and IsVideo before any media-type step, because each later step reads the
    /// earlier field.
    /// </summary>
    public class UtilTools
    {
        //修复解析M4B文件
        public static TagLib.File M4bResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, TagLib.ReadStyle style)
        {
            if (abstraction.Name.EndsWith(".m4b"))
            {
                return new TagLib.Mpeg4.File(abstraction, style);
            }
            return null;
        }

        /// <summary>
        /// Works like M4bResolver for names ending in .m4r, again case-sensitively; the MIME type
        /// argument plays no part in the choice.
        /// </summary>
        public static TagLib.File M4rResolver(TagLib.File.IFileAbstraction abstraction, string mimetype, TagLib.ReadStyle style)
        {
            if (abstraction.Name.EndsWith(".m4r"))
            {
                return new TagLib.Mpeg4.File(abstraction, style);
            }
            return null;
        }

        /// <summary>
        /// Fills a NewTrack from an already parsed TagLib file for the path in entityInfo and
        /// returns null when no file exists at that path. Both mediaFile and its Properties must be
        /// non-null, since they are read without checks. The media type comes from the entity's
        /// MediaTypeInt or, when that is zero or less, from selectNode, and the first embedded
        /// picture may be copied to a temp file.
        /// </summary>
        public static NewTrack AnalyCreateTrack(TagLib.File mediaFile, ref TrackImportEntity entityInfo, ref CommonEnum.Nodes selectNode)
        {
            NewTrack newtrack = null;

            if (System.IO.File.Exists(entityInfo.FilePath))
            {
                newtrack = new NewTrack();
                newtrack.FilePath = entityInfo.FilePath;
                // TagLib reports AudioBitrate in kilobits per second, so the value is stored
                // unchanged, e.g. 320 for a 320 kbps file.
                newtrack.Bitrate = (uint)mediaFile.Properties.AudioBitrate;
                // Duration is stored as whole milliseconds: 3 min 25.5 s gives 205500, and any
                // fraction below a millisecond is dropped by the cast.
                newtrack.Length = (uint)mediaFile.Properties.Duration.TotalMilliseconds;
                newtrack.TrackNumber = mediaFile.Tag.Track;
                newtrack.Year = mediaFile.Tag.Year;
                newtrack.DiscNumber = mediaFile.Tag.Disc;
                newtrack.TotalDiscCount = mediaFile.Tag.DiscCount;
                newtrack.AlbumTrackCount = mediaFile.Tag.TrackCount;
                mediaFile.GetTag(TagTypes.Id3v2);
                newtrack.Album = mediaFile.Tag.Album;
                newtrack.Artist = mediaFile.Tag.FirstPerformer;
                newtrack.Genre = mediaFile.Tag.FirstGenre;
                newtrack.AlbumArtist = mediaFile.Tag.FirstAlbumArtist;
                newtrack.Composer = mediaFile.Tag.FirstComposer;
                newtrack.Comments = mediaFile.Tag.Comment;
                newtrack.Title = mediaFile.Tag.Title;
                // MediaTypes is a flag set. When the parser reports no kind at all, the extension
                // decides through IsVideoFile; otherwise the track is video only if the Video bit
                // is present, so a file flagged Audio and Video counts as video.
                if (mediaFile.Properties.MediaTypes == TagLib.MediaTypes.None)
                    newtrack.IsVideo = IsVideoFile(newtrack.FilePath);
                else
                    newtrack.IsVideo = ((mediaFile.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video);
                // An empty or missing tag title falls back to the file name without its extension,
                // e.g. C:\Music\Song One.mp3 gives Song One.
                if (String.IsNullOrEmpty(newtrack.Title))
                {
                    newtrack.Title = System.IO.Path.GetFileNameWithoutExtension(entityInfo.FilePath);
                }

                newtrack.SampleRate = mediaFile.Properties.AudioSampleRate;
                newtrack.AudioChannels = mediaFile.Properties.AudioChannels;
                // Must run after IsVideo is set, because the podcast and iTunesU branches and the
                // extension fallback all read it.
                GetMediaType(entityInfo, ref newtrack, ref selectNode);

                // Runs last and sets ArtworkFile only when a usable picture exists; otherwise
                // ArtworkFile keeps its default.
                AnalyArtwork(ref mediaFile, ref newtrack);
            }

            return newtrack;
        }

        /// <summary>
        /// Does the same fill as the overload above for a bare path, but the media type comes only
        /// from IsVideo and the .m4b extension through CheckMediaType, with no category node or
        /// explicit type number. Returns null when the file does not exist.
        /// </summary>
        public static NewTrack AnalyCreateTrack(TagLib.File mediaFile, string filePath)
        {
            NewTrack newtrack = null;
            {
                if (System.IO.File.Exists(filePath))
                {
                    newtrack = new NewTrack();
                    newtrack.FilePath = filePath;
                    newtrack.Bitrate = (uint)mediaFile.Properties.AudioBitrate;
                    newtrack.Length = (uint)mediaFile.Properties.Duration.TotalMilliseconds;
                    newtrack.TrackNumber = mediaFile.Tag.Track;

                    newtrack.Year = mediaFile.Tag.Year;
                    newtrack.DiscNumber = mediaFile.Tag.Disc;
                    newtrack.TotalDiscCount = mediaFile.Tag.DiscCount;
                    newtrack.AlbumTrackCount = mediaFile.Tag.TrackCount;
                    mediaFile.GetTag(TagTypes.Id3v2);
                    newtrack.Album = mediaFile.Tag.Album;
                    newtrack.Artist = mediaFile.Tag.FirstPerformer;
                    newtrack.Genre = mediaFile.Tag.FirstGenre;
                    newtrack.AlbumArtist = mediaFile.Tag.FirstAlbumArtist;
                    newtrack.Composer = mediaFile.Tag.FirstComposer;
                    newtrack.Comments = mediaFile.Tag.Comment;
                    newtrack.Title = mediaFile.Tag.Title;
                    if (mediaFile.Properties.MediaTypes == TagLib.MediaTypes.None)
                        newtrack.IsVideo = IsVideoFile(newtrack.FilePath);
                    else
                        newtrack.IsVideo = ((mediaFile.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video);
                    if (String.IsNullOrEmpty(newtrack.Title))
                    {
                        newtrack.Title = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    }
                    newtrack.SampleRate = mediaFile.Properties.AudioSampleRate;
                    newtrack.AudioChannels = mediaFile.Properties.AudioChannels;
                    // The outcome here can only be Video, Audio, or Audiobook for an .m4b path.
                    CheckMediaType(ref newtrack);

                    AnalyArtwork(ref mediaFile, ref newtrack);
                }
            }


            return newtrack;
        }

        /// <summary>
        /// Fills a NewTrack from a TagLib file and the matching iTunesAnalyze track entry located
        /// at entityInfo.Location. Unlike the other TagLib overloads, it logs and returns null for
        /// a null mediaFile or a missing file. It also tolerates null Properties by leaving
        /// bitrate, length, sample rate and channels at zero. The media type is copied from the
        /// entry rather than worked out.
        /// </summary>
        public static NewTrack AnalyCreateTrack(TagLib.File mediaFile, ref iTunesAnalyze.Entity.Track entityInfo, bool containRatingAndPlayCount)
        {
            NewTrack newtrack = null;
            if (mediaFile == null)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("TabLib Media File Is Null.");
                return null;
            }
            if (System.IO.File.Exists(entityInfo.Location))
            {
                newtrack = new NewTrack();
                newtrack.FilePath = entityInfo.Location;
                if (mediaFile.Properties != null)
                {
                    newtrack.Bitrate = (uint)mediaFile.Properties.AudioBitrate;
                    newtrack.Length = (uint)mediaFile.Properties.Duration.TotalMilliseconds;
                }
                else
                {
                    // Missing properties give zeros here instead of an exception.
                    newtrack.Bitrate = (uint)0;
                    newtrack.Length = (uint)0;
                }               
                newtrack.TrackNumber = mediaFile.Tag.Track;                
                newtrack.Year = mediaFile.Tag.Year;
                newtrack.DiscNumber = mediaFile.Tag.Disc;
                newtrack.TotalDiscCount = mediaFile.Tag.DiscCount;
                newtrack.AlbumTrackCount = mediaFile.Tag.TrackCount;
                mediaFile.GetTag(TagTypes.Id3v2);
                newtrack.Album = mediaFile.Tag.Album;
                newtrack.Artist = mediaFile.Tag.FirstPerformer;
                newtrack.Genre = mediaFile.Tag.FirstGenre;
                newtrack.AlbumArtist = mediaFile.Tag.FirstAlbumArtist;
                newtrack.Composer = mediaFile.Tag.FirstComposer;
                newtrack.Comments = mediaFile.Tag.Comment;
                newtrack.Title = mediaFile.Tag.Title;
                // With no Properties there are no media flags to test, so the extension decides.
                if (mediaFile.Properties == null || mediaFile.Properties.MediaTypes == TagLib.MediaTypes.None)
                    newtrack.IsVideo = IsVideoFile(newtrack.FilePath);
                else
                    newtrack.IsVideo = ((mediaFile.Properties.MediaTypes & TagLib.MediaTypes.Video) == TagLib.MediaTypes.Video);

                if (String.IsNullOrEmpty(newtrack.Title))
                {
                    newtrack.Title = System.IO.Path.GetFileNameWithoutExtension(entityInfo.Location);
                }
                newtrack.SampleRate = mediaFile.Properties != null ? mediaFile.Properties.AudioSampleRate : 0;

                //默认的PlayCount日期，评分等属性值
                if (containRatingAndPlayCount)
                {
                    // Play count, rating and last-played time are carried over only on request;
                    // otherwise all three are zeroed so the track starts without history.
                    newtrack.PlayCount = entityInfo.Playcount;
                    // The entry's rating is divided by 20 onto a 0 to 5 scale, e.g. 80 becomes 4
                    // and 60 becomes 3.
                    newtrack.Rating = entityInfo.Rating / 20;
                    // A zero last-played value is skipped, leaving LastPlayedInt at its default.
                    if (entityInfo.Lastplaydate != 0)
                    {
                        try
                        {
                            // The value's byte form is read back as an unsigned 32-bit number from
                            // its first four bytes, which on a little-endian machine keeps the low
                            // 32 bits. A failure is only logged, and LastPlayedInt stays unset.
                            byte[] bytes = BitConverter.GetBytes(entityInfo.Lastplaydate);

                            newtrack.LastPlayedInt = BitConverter.ToUInt32(bytes, 0);

                        }
                        catch
                        {
                            ToolsHelper.SysLog.LogMessager.WriteInfo("Create Last Played Int Is Error.");
                        }
                    }

                }
                else
                {
                    newtrack.PlayCount = 0;
                    newtrack.Rating = 0;
                    newtrack.LastPlayedInt = 0;
                }
                newtrack.AudioChannels = mediaFile.Properties != null ? mediaFile.Properties.AudioChannels : 0;
                // The type stored in the entry is used as it is; no category node or extension
                // check applies on this path.
                newtrack.DBMediaType = entityInfo.MediaType;
                AnalyArtwork(ref mediaFile, ref newtrack);
            }
            else
            {
                // The missing file is logged, and null is returned because newtrack was never
                // created.
                ToolsHelper.SysLog.LogMessager.WriteInfo("Media File Does not exist");
            }
            return newtrack;
        }

        /// <summary>
        /// Builds a NewTrack with MediaTypeDll instead of TagLib and returns null when
        /// Option("Info_Version") comes back empty. Fields are read from the General stream, and
        /// bitrate, sample rate and channels from the first audio stream; absent numeric values
        /// become 0. There is no check that the file exists first. The media type is then chosen as
        /// in the TagLib overload that takes an import entity.
        /// </summary>
        public static NewTrack AnalyCreateTrack(global::GarviVo.Transfer.Entity.TrackImportEntity entity, ref CommonEnum.Nodes selectNode)
        {
            NewTrack newTrack = new NewTrack();
            MediaTypeDll mi = new MediaTypeDll();
            string count = mi.Option("Info_Version", "");
            if (count.Length == 0)
            {
                return null;
            }
            mi.Option("Info_Parameters");
            mi.Option("Info_Codecs");
            mi.Open(entity.FilePath);
            {
                // FilePath is taken from the reader's CompleteName field rather than from
                // entity.FilePath, so the title fallback and media type below both work on that
                // name.
                newTrack.FilePath = mi.Get(StreamKind.General, 0, "CompleteName");
                newTrack.Album = mi.Get(StreamKind.General, 0, "Album");
                newTrack.Artist = mi.Get(StreamKind.General, 0, "Performer");
                // Bit rate arrives in bits per second, and dividing by 1000 gives kbps, e.g.
                // 320000 becomes 320 and 127999 becomes 127. Each Get is made twice: once to test
                // for an empty result and once to convert.
                newTrack.Bitrate = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "BitRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
                newTrack.Genre = mi.Get(StreamKind.General, 0, "Genre");
                // Duration is converted as an integer count of milliseconds. These conversions are
                // not guarded, so a value that is not a plain unsigned integer throws out of the
                // method.
                newTrack.Length = System.Convert.ToUInt32(
                   string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Duration")) ?
                   "0" : mi.Get(StreamKind.General, 0, "Duration"));
                newTrack.TrackNumber = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Track/Position"));
                newTrack.AlbumArtist = mi.Get(StreamKind.General, 0, "Album/Performer");
                newTrack.Composer = mi.Get(StreamKind.General, 0, "Composer");
                try
                {
                    // Recorded_Date may carry a UTC marker, which is removed before parsing, e.g.
                    // UTC 2009-05-12 10:00:00 gives 2009. A missing or unparsable date leaves Year
                    // at 0.
                    newTrack.Year = System.Convert.ToUInt32(DateTime.Parse(mi.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString());
                }
                catch
                {
                    newTrack.Year = 0;
                }
                newTrack.Comments = mi.Get(StreamKind.General, 0, "Comment");
                newTrack.DiscNumber = System.Convert.ToUInt32(
                     string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Part/Position"));
                newTrack.TotalDiscCount = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position_Total")) ?
                   "0" : mi.Get(StreamKind.General, 0, "Part/Position_Total"));
                newTrack.AlbumTrackCount = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position_Total")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Track/Position_Total"));
                newTrack.Title = mi.Get(StreamKind.General, 0, "Title");
                // MediaKind is a flag set tested like TagLib's MediaTypes, with the extension as
                // the fallback when it is None.
                if (mi.MediaKind == ToolsHelper.MediaInfo.MediaTypes.None)
                    newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
                else
                    newTrack.IsVideo = ((mi.MediaKind & ToolsHelper.MediaInfo.MediaTypes.Video) == ToolsHelper.MediaInfo.MediaTypes.Video);
                if (string.IsNullOrEmpty(newTrack.Title))
                {
                    // FileInfo.Name strips the directory and GetFileNameWithoutExtension strips
                    // the extension, e.g. D:\Media\clip.m4v gives clip.
                    var strtitle = new System.IO.FileInfo(newTrack.FilePath).Name;
                    newTrack.Title = System.IO.Path.GetFileNameWithoutExtension(strtitle);
                }

                newTrack.SampleRate = System.Convert.ToInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "SamplingRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "SamplingRate"));


                newTrack.AudioChannels = System.Convert.ToInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "Channels")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "Channels"));
                // Needs IsVideo already set, as on the TagLib path.
                GetMediaType(entity, ref newTrack, ref selectNode);

                // On every call that gets this far, the reader is closed and a full garbage
                // collection is forced before returning.
                mi.Close();

                GC.Collect();

                return newTrack;
            }
        }

        /// <summary>
        /// The MediaTypeDll counterpart of the path-only TagLib overload. It makes the same field
        /// reads as the overload above, takes the media type from IsVideo and the .m4b extension
        /// alone, and returns null when the version option comes back empty.
        /// </summary>
        public static NewTrack AnalyCreateTrack(string filePath)
        {
            NewTrack newTrack = new NewTrack();

            MediaTypeDll mi = new MediaTypeDll();
            string count = mi.Option("Info_Version", "");

            if (count.Length == 0)
            {
                return null;
            }
            mi.Option("Info_Parameters");
            mi.Option("Info_Codecs");
            //Gets File info.
            mi.Open(filePath);
            {
                newTrack.FilePath = mi.Get(StreamKind.General, 0, "CompleteName");
                newTrack.Album = mi.Get(StreamKind.General, 0, "Album");
                newTrack.Artist = mi.Get(StreamKind.General, 0, "Performer"); 
                newTrack.Bitrate = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "BitRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "BitRate")) / 1000; 
                newTrack.Genre = mi.Get(StreamKind.General, 0, "Genre"); 
                newTrack.Length = System.Convert.ToUInt32(
                     string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Duration")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Duration")); 
                newTrack.TrackNumber = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Track/Position"));

                newTrack.AlbumArtist = mi.Get(StreamKind.General, 0, "Album/Performer");
                newTrack.Composer = mi.Get(StreamKind.General, 0, "Composer"); 
                try
                {
                    newTrack.Year = System.Convert.ToUInt32(DateTime.Parse(mi.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString());
                }
                catch
                {
                    newTrack.Year = 0;
                }
               
                newTrack.Comments = mi.Get(StreamKind.General, 0, "Comment");
                newTrack.DiscNumber = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position")) ?
                   "0" : mi.Get(StreamKind.General, 0, "Part/Position"));

                newTrack.TotalDiscCount = System.Convert.ToUInt32(
                      string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position_Total")) ?
                     "0" : mi.Get(StreamKind.General, 0, "Part/Position_Total"));

                newTrack.AlbumTrackCount = System.Convert.ToUInt32(
                      string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position_Total")) ?
                     "0" : mi.Get(StreamKind.General, 0, "Track/Position_Total"));
                newTrack.Title =  mi.Get(StreamKind.General, 0, "Title");
                if (mi.MediaKind == ToolsHelper.MediaInfo.MediaTypes.None)
                    newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
                else
                    newTrack.IsVideo = ((mi.MediaKind & ToolsHelper.MediaInfo.MediaTypes.Video) == ToolsHelper.MediaInfo.MediaTypes.Video);
                if (string.IsNullOrEmpty(newTrack.Title))
                {
                    var strtitle = new System.IO.FileInfo(newTrack.FilePath).Name;
                    newTrack.Title = System.IO.Path.GetFileNameWithoutExtension(strtitle);
                }

                newTrack.SampleRate = System.Convert.ToInt32(
                     string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "SamplingRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "SamplingRate"));
              

                newTrack.AudioChannels = System.Convert.ToInt32(
                string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "Channels")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "Channels"));
                CheckMediaType(ref newTrack);

                mi.Close();

                GC.Collect();

                return newTrack;
            }
        }

        /// <summary>
        /// The MediaTypeDll counterpart of the TagLib overload that takes an iTunesAnalyze entry.
        /// Tags are read from the file at entity.Location, while play count, rating, last-played
        /// time and media type come from the entry. No embedded artwork is extracted on this path.
        /// </summary>
        public static NewTrack AnalyCreateTrack(iTunesAnalyze.Entity.Track entity, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();

            MediaTypeDll mi = new MediaTypeDll();
            string count = mi.Option("Info_Version", "");

            if (count.Length == 0)
            {
                return null;
            }
            mi.Option("Info_Parameters");
            mi.Option("Info_Codecs");
            //Gets File info.
            mi.Open(entity.Location);
            {
                newTrack.FilePath = mi.Get(StreamKind.General, 0, "CompleteName");
                newTrack.Album = mi.Get(StreamKind.General, 0, "Album");
                newTrack.Artist = mi.Get(StreamKind.General, 0, "Performer");
                newTrack.Bitrate = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "BitRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "BitRate")) / 1000;
                newTrack.Genre = mi.Get(StreamKind.General, 0, "Genre");
                newTrack.Length = System.Convert.ToUInt32(
                     string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Duration")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Duration"));
                newTrack.TrackNumber = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position")) ?
                    "0" : mi.Get(StreamKind.General, 0, "Track/Position"));

                newTrack.AlbumArtist = mi.Get(StreamKind.General, 0, "Album/Performer");
                newTrack.Composer = mi.Get(StreamKind.General, 0, "Composer");
                try
                {
                    newTrack.Year = System.Convert.ToUInt32(DateTime.Parse(mi.Get(StreamKind.General, 0, "Recorded_Date").Replace("UTC", "")).Year.ToString());
                }
                catch
                {
                    newTrack.Year = 0;
                }

                newTrack.Comments = mi.Get(StreamKind.General, 0, "Comment");
                newTrack.DiscNumber = System.Convert.ToUInt32(
                    string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position")) ?
                   "0" : mi.Get(StreamKind.General, 0, "Part/Position"));

                newTrack.TotalDiscCount = System.Convert.ToUInt32(
                      string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Part/Position_Total")) ?
                     "0" : mi.Get(StreamKind.General, 0, "Part/Position_Total"));

                newTrack.AlbumTrackCount = System.Convert.ToUInt32(
                      string.IsNullOrEmpty(mi.Get(StreamKind.General, 0, "Track/Position_Total")) ?
                     "0" : mi.Get(StreamKind.General, 0, "Track/Position_Total"));
                newTrack.Title = mi.Get(StreamKind.General, 0, "Title");
                if (mi.MediaKind == ToolsHelper.MediaInfo.MediaTypes.None)
                    newTrack.IsVideo = IsVideoFile(newTrack.FilePath);
                else
                    newTrack.IsVideo = ((mi.MediaKind & ToolsHelper.MediaInfo.MediaTypes.Video) == ToolsHelper.MediaInfo.MediaTypes.Video);
                if (string.IsNullOrEmpty(newTrack.Title))
                {
                    var strtitle = new System.IO.FileInfo(newTrack.FilePath).Name;
                    newTrack.Title = System.IO.Path.GetFileNameWithoutExtension(strtitle);
                }

                newTrack.SampleRate = System.Convert.ToInt32(
                     string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "SamplingRate")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "SamplingRate"));

                 //默认的PlayCount日期，评分等属性值
                if (containRatingAndPlayCount)
                {
                    newTrack.PlayCount = entity.Playcount;
                    newTrack.Rating = entity.Rating / 20; // iTunes rates 0-100, as on the TagLib path
                    // Here the last-played value is cast straight to uint, with no zero check and
                    // no byte conversion.
                    newTrack.LastPlayedInt = (uint)entity.Lastplaydate;

                }
                else
                {
                    newTrack.PlayCount = 0;
                    newTrack.Rating = 0;
                    newTrack.LastPlayedInt = 0;
                }

                newTrack.AudioChannels = System.Convert.ToInt32(
                string.IsNullOrEmpty(mi.Get(StreamKind.Audio, 0, "Channels")) ?
                    "0" : mi.Get(StreamKind.Audio, 0, "Channels"));
                // DBMediaType is copied from the entry, so IsVideo above affects only the track's
                // own flag on this path.
                newTrack.DBMediaType = entity.MediaType;

                mi.Close();

                GC.Collect();

                return newTrack;
            }
        }

        /// <summary>
        /// Copies a track already parsed from an iTunesDB into a NewTrack without touching any
        /// file. The source values are taken as they are: the rating is not rescaled and FilePath
        /// is not checked for existence. ArtworkFile is set to an empty string, so no artwork goes
        /// with the track.
        /// </summary>
        public static NewTrack AnalyCreateTrack(global::GarviVo.Parsers.iTunesDB.Track track, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();

            newTrack.FilePath = track.FilePath;
            newTrack.Album = track.Album;
            newTrack.Artist = track.Artist;
            newTrack.Bitrate = track.Bitrate;
            newTrack.Genre = track.Genre;
            newTrack.Length = track.Length.MilliSeconds;
            newTrack.TrackNumber = track.TrackNumber;

            newTrack.AlbumArtist = track.AlbumArtist;
            newTrack.Composer = track.Composer;

            newTrack.Year = track.Year;
           

            newTrack.Comments = track.Comment;
            newTrack.DiscNumber = track.DiscNumber;
            newTrack.TotalDiscCount = track.TotalDiscCount;
            newTrack.AlbumTrackCount = track.AlbumTrackCount;
            newTrack.Title = track.Title;

            newTrack.IsVideo = track.IsVideo;
            newTrack.SampleRate = (int)track.SampleRate;
            //默认的PlayCount日期，评分等属性值
            if (containRatingAndPlayCount)
            {
                newTrack.PlayCount = track.PlayCount;
                // Ratingnum is copied without the divide by 20 used on the iTunesAnalyze paths.
                newTrack.Rating = track.Rating.Ratingnum;
                newTrack.LastPlayedInt = track.DateLastPlayed.TimeStamp;
            }
            else
            {
                newTrack.PlayCount = 0;
                newTrack.Rating = 0;
                newTrack.LastPlayedInt = 0;
            }

            newTrack.AudioChannels = track.AudioChannels;
            newTrack.DBMediaType = track.MediaType;
            newTrack.ArtworkFile = "";
            return newTrack;
        }

        /// <summary>
        /// Copies a track row read from SQLite into a NewTrack without opening the file; UserRating
        /// and Mediakind are taken as they are.
        /// </summary>
        public static NewTrack AnalyCreateTrack(global::GarviVo.ParsesSqlite.TrackFromSqlite track, bool containRatingAndPlayCount)
        {
            NewTrack newTrack = new NewTrack();

            // The directory and location are joined and forward slashes are turned into
            // backslashes, e.g. X:/Music/F01 and ABCD.mp3 give X:\Music\F01\ABCD.mp3. When
            // Location is itself rooted, Path.Combine returns it alone.
            newTrack.FilePath = System.IO.Path.Combine(track.Path, track.Location).Replace("/", "\\");
            newTrack.Album = track.Album;
            newTrack.Artist = track.Artist;
            newTrack.Bitrate = track.Bitrate;
            newTrack.Genre = track.Genre;
            newTrack.Length = track.TrackLength.MilliSeconds;
            newTrack.TrackNumber = track.TrackNumber;

            newTrack.AlbumArtist = track.AlbumArtist;
            newTrack.Composer = track.Composer;

            newTrack.Year = track.Year;


            newTrack.Comments = track.Comment;
            newTrack.DiscNumber = track.DiscNumber;
            newTrack.TotalDiscCount = track.DiscCount;
            newTrack.AlbumTrackCount = track.TrackCount;
            newTrack.Title = track.Title;

            // IsVideo is true when the Kind text contains video in any letter case, e.g. MPEG-4
            // video file; Kind must not be null.
            newTrack.IsVideo = track.Kind.ToLower().Contains("video");
            newTrack.SampleRate = (int)track.SampleRate;
            //默认的PlayCount日期，评分等属性值
            if (containRatingAndPlayCount)
            {
                newTrack.PlayCount = track.PlayCountUser;
                newTrack.Rating = track.UserRating;
                newTrack.LastPlayedInt = track.DatePlayed.TimeStamp;
            }
            else
            {
                newTrack.PlayCount = 0;
                newTrack.Rating = 0;
                newTrack.LastPlayedInt = 0;
            }

            // The row supplies no channel count, so it is 0 on this path.
            newTrack.AudioChannels = 0;
            newTrack.DBMediaType = track.Mediakind;
            newTrack.ArtworkFile = "";
            return newTrack;
        }

        /// <summary>
        /// 创建一个空白的新的Track
        /// </summary>
        /// <param name="entityInfo"></param>
        /// <param name="selectNode"></param>
        public static NewTrack CreateBlankTrack(ref TrackImportEntity entityInfo, ref CommonEnum.Nodes selectNode)
        {
            // Used when no tag data is at hand. Every text field is empty and every number 0, the
            // title is the file name without its extension, IsVideo comes from the extension, and
            // the media type is settled as on the import paths.
            NewTrack newtrack = new NewTrack();
            newtrack.FilePath = entityInfo.FilePath;
            newtrack.Album = "";
            newtrack.Artist = "";
            newtrack.Bitrate = 0;
            newtrack.Genre = "";
            newtrack.Length = 0;
            newtrack.TrackNumber = 0;

            newtrack.AlbumArtist = "";
            newtrack.Composer = "";
            newtrack.Year = 0;

            newtrack.Comments = "";
            newtrack.DiscNumber = 0;
            newtrack.TotalDiscCount = 0;
            newtrack.AlbumTrackCount = 0;
            // IsVideo must be set before GetMediaType, which reads it for the podcast, iTunesU and
            // fallback cases.
            newtrack.IsVideo = IsVideoFile(newtrack.FilePath);
            newtrack.Title = System.IO.Path.GetFileNameWithoutExtension(entityInfo.FilePath);

            newtrack.SampleRate = 0;

            newtrack.AudioChannels = 0;

            GetMediaType(entityInfo, ref newtrack, ref selectNode);
            return newtrack;
        }

        /// <summary>
        /// Builds a blank track for a bare path, with the media type taken from the extension
        /// alone. filePath must not be null, because CheckMediaType calls EndsWith on it.
        /// </summary>
        public static NewTrack CreateBlankTrack(string filePath)
        {
            NewTrack newtrack = new NewTrack();
            newtrack.FilePath = filePath;
            newtrack.Album = "";
            newtrack.Artist = "";
            newtrack.Bitrate = 0;
            newtrack.Genre = "";
            newtrack.Length = 0;
            newtrack.TrackNumber = 0;

            newtrack.AlbumArtist ="";
            newtrack.Composer ="";
            
            newtrack.Year = 0;

            newtrack.Comments = "";
            newtrack.DiscNumber = 0;
            newtrack.TotalDiscCount = 0;
            newtrack.AlbumTrackCount = 0;
            newtrack.IsVideo = IsVideoFile(newtrack.FilePath);
            newtrack.Title = System.IO.Path.GetFileNameWithoutExtension(filePath);

            newtrack.SampleRate = 0;

            newtrack.AudioChannels = 0;

            CheckMediaType(ref newtrack);
            return newtrack;
        }

        /// <summary>
        /// Builds a blank track from an iTunesAnalyze entry's own fields without reading the file.
        /// The title still comes from the file name in Location rather than from the entry, and
        /// Length takes the entry's Size value.
        /// </summary>
        public static NewTrack CreateBlankTrack(ref iTunesAnalyze.Entity.Track entityInfo)
        {
            return new NewTrack
            {
                FilePath = entityInfo.Location,
                Album = entityInfo.Album,
                Artist = entityInfo.Artist,
                Bitrate =(uint) entityInfo.Bitrate,
                Genre = entityInfo.Genre,
                Length = (uint)entityInfo.Size,
                TrackNumber = 0,

                AlbumArtist = "",
                Composer = "",

                Year = (uint)entityInfo.Year,

                Comments = "",
                DiscNumber = 0,
                TotalDiscCount = 0,
                AlbumTrackCount = 0,
                IsVideo = entityInfo.IsVideo,
                Title = System.IO.Path.GetFileNameWithoutExtension(entityInfo.Location),

                SampleRate = entityInfo.Samplerate,

                AudioChannels = 0,
                DBMediaType = entityInfo.MediaType
            };
            
        }

        /// <summary>
        /// 获取id3编码类型
        /// </summary>
        /// <param name="mp3Path"></param>
        /// <returns></returns>
        public static Encoding GetID3Encoding(string mp3Path)
        {
            // Reads the single byte at offset 0x14 of the file and maps it through ID3Encoding. It
            // both returns an Encoding and sets TagLib.Id3v2.Tag.DefaultEncoding, a process-wide
            // static. The choice made for one file therefore stays in force for every later ID3v2
            // tag TagLib renders, until the next call.
            Encoding encoding;
            try
            {
                FileStream fileStream = System.IO.File.OpenRead(mp3Path);
                fileStream.Seek(0x14L, SeekOrigin.Begin);
                // A file that cannot be opened or read lands in the catch below, and a byte with
                // no matching case falls to the default branch.
                int encodingByte = fileStream.ReadByte();
                fileStream.Close();
                fileStream.Dispose();
                ID3Encoding encodingType = (ID3Encoding)encodingByte;
                // Every UTF case returns Encoding.UTF8, so only the TagLib default tells those
                // variants apart; Latin1 and unmatched values return the Latin1 encoding.
                switch (encodingType)
                {
                    case ID3Encoding.IS_8859_1:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.Latin1;
                        encoding = Encoding.GetEncoding("Latin1");
                        break;

                    case ID3Encoding.UTF_16:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.UTF16;
                        encoding = Encoding.UTF8;
                        break;

                    case ID3Encoding.UTF_16BE:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.UTF16BE;
                        encoding = Encoding.UTF8;
                        break;

                    case ID3Encoding.UTF_8:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.UTF8;
                        encoding = Encoding.UTF8;
                        break;

                    case ID3Encoding.UTF8:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.UTF16LE;
                        encoding = Encoding.UTF8;
                        break;

                    default:
                        TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.Latin1;
                        encoding = Encoding.GetEncoding("Latin1");
                        break;
                }
            }
            catch
            {
                // Any failure, such as a missing or locked file, falls back to Latin1 for both the
                // TagLib default and the returned encoding.
                TagLib.Id3v2.Tag.DefaultEncoding = TagLib.StringType.Latin1;
                encoding = Encoding.GetEncoding("Latin1");
            }

            return encoding;
        }

        /// <summary>
        /// For Latin1 or an unlisted type, the string is turned back into Latin1 bytes and decoded
        /// again with the process default encoding. Text that TagLib read as Latin1 but that was
        /// written in that default code page then comes out in the default code page. For every UTF
        /// type the string is returned unchanged, and null gives an empty string.
        /// </summary>
        private static string ID3Decoding(string str, StringType encodingType)
        {
            if (str != null)
            {
                Encoding encoding;
                switch (encodingType)
                {
                    case StringType.Latin1:
                        encoding = Encoding.GetEncoding("Latin1");
                        break;

                    case StringType.UTF8:
                        encoding = Encoding.UTF8;
                        break;

                    case StringType.UTF16BE:
                        encoding = Encoding.UTF8;
                        break;

                    case StringType.UTF16:
                        encoding = Encoding.UTF8;
                        break;

                    case StringType.UTF16LE:
                        encoding = Encoding.UTF8;
                        break;

                    default:
                        encoding = Encoding.GetEncoding("Latin1");
                        break;
                }
                // The comparison is by reference, which works because every UTF case assigns the
                // same Encoding.UTF8 instance.
                if (encoding != Encoding.UTF8)
                {
                    byte[] bytes = encoding.GetBytes(str);
                    return Encoding.Default.GetString(bytes);
                }
                if (str != null)
                {
                    return str;
                }
            }
            return "";
        }

        /// <summary>
        /// Decides video purely by extension, ignoring case. Paths ending in .m4v, .mp4, .mov or
        /// .wmv give true; anything else, or null, gives false, so an audio-only .mp4 still counts
        /// as video here.
        /// </summary>
        private static bool IsVideoFile(string FilePath)
        {
            if (FilePath != null && FilePath.EndsWith(".m4v", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (FilePath != null && FilePath.EndsWith(".mp4", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (FilePath != null && FilePath.EndsWith(".mov", StringComparison.InvariantCultureIgnoreCase))
                return true;
            if (FilePath != null && FilePath.EndsWith(".wmv", StringComparison.InvariantCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// A positive MediaTypeInt on the import entity is cast straight to MediaType and takes
        /// precedence over the category node; MediaType.iTunesUGroup is stored as
        /// MediaType.iTunesU. Zero or a negative value hands the choice to the node.
        /// </summary>
        private static void GetMediaType(global::GarviVo.Transfer.Entity.TrackImportEntity entityInfo, ref NewTrack newTrack, ref CommonEnum.Nodes selectNode)
        {
            if (entityInfo.MediaTypeInt > 0)
            {
                newTrack.DBMediaType = (MediaType)entityInfo.MediaTypeInt;
                if (newTrack.DBMediaType == MediaType.iTunesUGroup)
                {
                    newTrack.DBMediaType = MediaType.iTunesU;
                }

            }
            else
            {
                CheckMediaType(ref newTrack, ref selectNode);
            }
        }

        /// <summary>
        /// 确定Media类型 
        /// </summary>
        private static void CheckMediaType(ref NewTrack newTrack)
        {
            // Video or Audio follows IsVideo, and then any path ending in .m4b, in any case,
            // becomes Audiobook whatever IsVideo said. FilePath must not be null.
            newTrack.DBMediaType = newTrack.IsVideo == true ? MediaType.Video : MediaType.Audio;
            if (newTrack.FilePath.EndsWith(".m4b", StringComparison.InvariantCultureIgnoreCase))
            {
                newTrack.DBMediaType = MediaType.Audiobook;
            }
        }

        /// <summary>
        /// 根据节点选择设置对应的媒体类型
        /// </summary>
        /// <param name="nodeType"></param>
        /// <param name="newTrack"></param>
        private static void CheckMediaType(ref NewTrack newTrack, ref CommonEnum.Nodes nodeType)
        {
            // The selected category node fixes the type outright for most categories. Podcast and
            // iTunesU pick their video or audio variant from IsVideo.
            switch (nodeType)
            {
                case CommonEnum.Nodes.Category_Movies:
                    newTrack.DBMediaType = MediaType.Video;
                    break;
                case CommonEnum.Nodes.Category_Music:
                    newTrack.DBMediaType = MediaType.Audio;
                    break;
                case CommonEnum.Nodes.Category_MusicVideo:
                    newTrack.DBMediaType = MediaType.MusicVideo;
                    break;
                case CommonEnum.Nodes.Category_PodCasts:
                    if (newTrack.IsVideo == true)
                        newTrack.DBMediaType = MediaType.VideoPodcast;
                    else
                        newTrack.DBMediaType = MediaType.Podcast;
                    break;
                case CommonEnum.Nodes.Category_Ringtone:
                    newTrack.DBMediaType = MediaType.Ringtone;
                    break;
                case CommonEnum.Nodes.Category_TVShow:
                    newTrack.DBMediaType = MediaType.TVShow;
                    break;
                case CommonEnum.Nodes.Category_Audiobook:
                    newTrack.DBMediaType = MediaType.Audiobook;
                    break;

                case CommonEnum.Nodes.Category_iTunesU:
                    if (newTrack.IsVideo == true)
                        newTrack.DBMediaType = MediaType.iTunesUVideo;
                    else
                        newTrack.DBMediaType = MediaType.iTunesU;
                    break;
                // All Media and any unlisted node fall back to the IsVideo and extension rule.
                case CommonEnum.Nodes.Category_AllMedia:
                    CheckMediaType(ref newTrack);
                    break;
                // The voice memo, file system, application and library nodes leave DBMediaType
                // untouched, so it keeps whatever the NewTrack already held.
                case CommonEnum.Nodes.Category_VoiceMemos:

                case CommonEnum.Nodes.Category_FileSystem:

                case CommonEnum.Nodes.Category_Applications:
                    break;
                case CommonEnum.Nodes.Category_iTunesLib:

                    break;
                default:
                    CheckMediaType(ref newTrack);
                    break;
            }
        }




        /// <summary>
        /// Copies only the first embedded picture, and only when it holds more than 100 bytes, to a
        /// fresh temp file whose path goes into ArtworkFile. With no pictures, or with a first
        /// picture of 100 bytes or fewer, ArtworkFile is left unchanged.
        /// </summary>
        private static void AnalyArtwork(ref TagLib.File mediaFile, ref NewTrack newTrack)
        {
            string tagartworkfile = "";
            if (mediaFile.Tag.Pictures.Length > 0)
            {
                // GetTempFileName creates a unique empty file and returns its path; the picture
                // bytes are written over it below.
                tagartworkfile = System.IO.Path.GetTempFileName();
                if (mediaFile.Tag.Pictures[0].Data.Count > 100)
                {
                    System.IO.File.WriteAllBytes(tagartworkfile, mediaFile.Tag.Pictures[0].Data.Data);
                    newTrack.ArtworkFile = tagartworkfile;
                }
            }
        }

        /// <summary>
        /// Opens the file at localPath with TagLib, writes its first embedded picture to a temp
        /// file and returns that path. It returns an empty string when the file is missing, has no
        /// picture, has a first picture of 100 bytes or fewer, or makes TagLib throw. Exceptions
        /// are logged, not raised.
        /// </summary>
        public static string CreateArtworkFileToTemp(string localPath)
        {
            if (System.IO.File.Exists(localPath))
            {
                try
                {
                    TagLib.File mediaFile = TagLib.File.Create(localPath);
                    if (mediaFile.Tag.Pictures.Length > 0)
                    {
                        string tagartworkfile = System.IO.Path.GetTempFileName();
                        if (mediaFile.Tag.Pictures[0].Data.Count > 100)
                        {
                            System.IO.File.WriteAllBytes(tagartworkfile, mediaFile.Tag.Pictures[0].Data.Data); return tagartworkfile;
                        }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                }

            }

            return "";
        }

        /// <summary>
        /// Returns true only when the file at the path handed back by iTunesAPI.LoadResource exists
        /// and is not empty. CigPath is only composed from the application base directory and
        /// JadCig.dll, and nothing here checks that it exists.
        /// </summary>
        public static bool InitResource(string tempPath, out string IniSourcePath, out string CigPath)
        {
            bool suc = true;
            //释放Config.ini 到当前目录,并判断释放是否成功，释放成功返回DLL.Ini文件路径
            IniSourcePath = iTunesAPI.LoadResource(tempPath, "GarviVo.Lib.Config.ini", "Config.ini");
            //藏匿路径
            CigPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JadCig.dll");
            suc = CheckFileEffective(IniSourcePath);
            return suc;
        }

        /// <summary>
        /// 检测障碍物文件是否有效
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private static bool CheckFileEffective(string filepath)
        {
            // A missing file gives false, and a null path makes the FileInfo constructor throw.
            System.IO.FileInfo file = new System.IO.FileInfo(filepath);
            bool bresult = false;
            if (file.Exists)
            {
                if (file.Length > 0)
                {
                    bresult = true;
                }
                else
                {
                    // A zero-length file is deleted before false is returned, so the next check
                    // sees it as missing rather than empty.
                    file.Delete();
                    bresult = false;
                }
            }
            else
            {
                bresult = false;
            }

            return bresult;
        }

        #region 读取Ini文件值,判定激活

        /// <summary>
        /// 读取Ini配置文件值
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="Section">节</param>
        /// <param name="keyStr">关键</param>
        /// <param name="offset">值</param>
        /// <returns></returns>
        public static bool GetIniValue(string filePath, string Section, string keyStr, out int offset)
        {
            // Reads one key from the INI file through the Win32 GetPrivateProfileString call into
            // a 255-character buffer. It then decrypts the text with CustomDESEncode.DesDecrypt
            // and parses the result as an int into offset.
            bool retu = true;
            offset = 0;
            if (System.IO.File.Exists(filePath))
            {
                var temp = new System.Text.StringBuilder(255);
                // The null default makes a missing key or section read back as an empty string,
                // and values longer than the buffer can hold are cut short.
                ToolsHelper.Tool.Win32API.GetPrivateProfileString(Section, keyStr, null, temp, 255, filePath);
                string value = temp.ToString();
                try
                {
                    //如果value为空，则置retu=false;
                    //如果value不为空，则解密
                    if (string.IsNullOrEmpty(value))
                    {
                        retu = false;
                    }

                    // The decrypt runs even for an empty value, and the result stays false in that
                    // case whatever it yields. offset is overwritten only when the decrypt and the
                    // conversion both succeed; an exception from either leaves offset at 0 and the
                    // result false.
                    offset = Convert.ToInt32(ToolsHelper.Tool.CustomDESEncode.DesDecrypt(value));
                }
                catch
                {
                    retu = false;
                }
            }

            return retu;
        }
        #endregion

        /// <summary>
        /// Shared by every caller for the life of the process; Random is not safe for concurrent
        /// use, so GenerateRandomID locks on it.
        /// </summary>
        private static readonly Random RandomID = new Random();

        /// <summary>
        /// Returns a string of exactly eight digits. Next gives a value below 2147483647: one of
        /// more than eight digits is cut to its first eight, e.g. 1234567890 gives 12345678, and a
        /// shorter one is left-padded with zeros, e.g. 4242 gives 00004242. The ids are random, not
        /// unique, and can repeat.
        /// </summary>
        public static string GenerateRandomID()
        {
            string ID = "";
            // One generator for the process: a new one seeded by the millisecond drew the same id again
            // for each call within that millisecond.
            lock (RandomID)
            {
                ID = RandomID.Next().ToString();
            }
            if (ID.Length > 8)
            {
                ID = ID.Substring(0, 8);
            }
            else
            {
                // Converting back to int lets the D8 format add the leading zeros; the value
                // always fits, because it came from Next.
                ID = String.Format("{0:D8}", Convert.ToInt32(ID));
            }
            return ID;
        }
    }
}

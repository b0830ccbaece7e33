/*
 * Collects the playlists the device needs and writes them, together with every track on the iPod,
 * as a binary file at the device's iTunesSD path. The constructor fixes the playlist order once:
 * the master list, then regular playlists, then podcast playlists, then audiobook playlists. That
 * list and the regular-playlist counter are later read while writing. Generate calls writeSD,
 * which works out both section offsets first. It then writes the 64-byte bdhs header, the track
 * section and the playlist section, in that order. Call Backup before Generate to keep the
 * previous file.
 */
using System;
using System.Linq;
using System.IO;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Databinding;

namespace GarviVo.Parsers.iTunesSD.Shuffle3Gen
{
    /// <summary>
    /// Represents the new iTunesSD file used on the iPod Shuffle 3rd Gen.
    /// </summary>
    internal class NewITunesSD
    {
        private IPod _iPod;
        /// <summary>
        /// Playlists in the order they are written. Its Count goes into the header, and the same
        /// list is passed to PlayListListEntry, so the two always agree.
        /// </summary>
        private DataBoundList<Playlist> _pll = new DataBoundList<Playlist>();
        /// <summary>
        /// The master playlist's tracks that are not audiobooks or podcasts, written by writeBdhs.
        /// </summary>
        private int _normaltrackcnt;
        /// <summary>
        /// Byte offsets from the start of the file. writeSD sets them before the header is written,
        /// because the header stores them.
        /// </summary>
        private int _offsetHths;
        private int _offsetHphs;

        /// <summary>
        /// Initializes a new instance of the <see cref="NewITunesSD"/> class.
        /// </summary>
        /// <param name="iPod">The i pod.</param>
        public NewITunesSD(IPod iPod)
        {
            _iPod = iPod;

            // Lets setup the playlists
            // First off, if master is not empty, we DO have a master list, so lets add it!
            foreach (Playlist pl in _iPod.Playlists)
            {
                // The master list is kept only if at least one of its tracks is not an audiobook,
                // podcast or video podcast. A master list holding only those types is skipped.
                if (pl.IsMaster && pl.Tracks != null)
                {
                    _normaltrackcnt = pl.Tracks.Count(t =>
                        t.MediaType != MediaType.Audiobook &&
                        t.MediaType != MediaType.Podcast &&
                        t.MediaType != MediaType.VideoPodcast);
                    if (_normaltrackcnt > 0)
                        _pll.Add(pl);
                }
            }

            // Ok, now lets add NORMAL playlists (exclude podcast/audiobook playlists that we will add later)
            foreach (Playlist pl in _iPod.Playlists)
            {
                // Regular playlists must pass the same media-type test as the master list.
                if (!pl.IsMaster &&
                    !pl.IsPodcastPlaylist &&
                    !pl.IsAudiobookPlaylist &&
                    pl.Tracks != null)
                {
                    if (pl.Tracks.Count(t =>
                        t.MediaType != MediaType.Audiobook &&
                        t.MediaType != MediaType.Podcast &&
                        t.MediaType != MediaType.VideoPodcast) > 0)
                    {
                        _pll.Add(pl);
                    }
                }
            }

            // Ok, now time for the podcast/video podcast playlists...
            // First, if we are a 4th gen Shuffle, we need to use the ITunesDB playlist to get podcast playlist songs,
            // else we will get all of them
            foreach (Playlist pl in _iPod.Playlists)
            {
                // Only the first podcast playlist found is handled, because every branch below
                // ends by breaking out of this outer loop.
                if (pl.IsPodcastPlaylist && pl.Tracks != null)
                {
                    if (_iPod.DeviceInfo.Family == IPodFamily.iPod_Shuffle_Gen4)
                    {
                        // Shuffle 4th gen needs use the playlists from ITunesDBv2 as these use groupings,
                        // so lets first get that playlists list
                        PlaylistList playlists = _iPod.ITunesDB.DatabaseRoot.GetPlaylistListV2();
                        // A null V2 list breaks the outer loop as well, so no podcast playlists
                        // are added at all.
                        if (playlists == null)
                            break;

                        // Ok, enumerate all the playlists to get podcast ones
                        foreach (Playlist plV2 in playlists)
                        {
                            if (plV2.IsPodcastPlaylist)
                            {
                                // Ok, we need to get all the GROUP playlists first
                                foreach (PlaylistItem item in plV2.Items())
                                {
                                    // Find all the group items
                                    if (item.IsPodcastGroup)
                                    {
                                        // Each podcast group becomes its own playlist. Its members
                                        // are found by rescanning every item of plV2, so the work
                                        // grows with the number of groups times the number of
                                        // items.
                                        Playlist groupPl = new Playlist(_iPod);
                                        groupPl.Id = item.GroupDBId; // 4th gen has id's as 0, they moved them to GroupDBId
                                        groupPl.IsPodcastPlaylist = true;

                                        // Ok, now lets add the tracks from this group to the playlist
                                        foreach (PlaylistItem pItem in plV2.Items())
                                        {
                                            // Items are matched to a group through GroupId, while
                                            // the new playlist's Id takes GroupDBId.
                                            if (pItem.PodcastGroupParentId == item.GroupId)
                                            {
                                                pItem.ResolveTrack(_iPod);
                                                groupPl.AddTrack(pItem.Track);
                                            }
                                        }

                                        // Add it only if there are tracks!
                                        if (groupPl.TrackCount > 0)
                                            _pll.Add(groupPl);
                                    }
                                }

                                break; // We are done, we can get out!
                            }
                        }
                    }
                    else // Else, just add the normal podcast/vpodcast playlist, note any NORMAL playlist for shuffle has all media files
                    {
                        // On other models the podcast playlist is added whole if it holds any
                        // podcast or video podcast track.
                        if (pl.Tracks.Count(t => t.MediaType == MediaType.Podcast || t.MediaType == MediaType.VideoPodcast) > 0)
                            _pll.Add(pl);
                        break;
                    }
                    break;
                }
            }

            // Ok, now AUDIOBOOK playlists...
            foreach (Playlist pl in _iPod.Playlists)
            {
                // Unlike the podcast loop, every audiobook playlist is considered, and each is
                // kept only if it has at least one audiobook track.
                if (pl.IsAudiobookPlaylist && pl.Tracks != null)
                {
                    if (pl.Tracks.Count(t => t.MediaType == MediaType.Audiobook) > 0)
                        _pll.Add(pl);
                }
            }
        }

        /// <summary>
        /// Backs up the existing iTunesSD located in the iPod at the appropriate
        /// location.
        /// </summary>
        public void Backup()
        {
            string iTunesSDPath = _iPod.FileSystem.ITunesSDPath;
            if (_iPod.FileSystem.FileExists(iTunesSDPath))
            {
                // Overwrite is true, so each call replaces the previous .imbackup copy. When no
                // iTunesSD exists yet, nothing is copied.
                File.Copy(iTunesSDPath, iTunesSDPath + ".imbackup", true);
            }
        }

        /// <summary>
        /// Writes a new iTunesSD to the appropriate location
        /// in the iPod.
        /// </summary>
        public  void Generate()
        {
            // FileMode.Create truncates an existing file or creates a new one, so the old contents
            // are lost unless Backup ran first.
            string iTunesSDPath = _iPod.FileSystem.ITunesSDPath;

            // Now let's open an output stream.
            FileStream stream = new FileStream(iTunesSDPath, FileMode.Create,
                FileAccess.Write);
            // BinaryWriter encodes chars as UTF-8 by default, so "bdhs" takes four bytes. Closing
            // the writer also closes the FileStream.
            BinaryWriter writer = new BinaryWriter(stream);

            try
            {
                // Write the new iTunesSD.
                writeSD(writer);

                // Flush the output.
                writer.Flush();
            }
            finally
            {
                // Close the output stream.
                writer.Close();
            }
        }

        /// <summary>
        /// Writes the iTunesSD contents.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void writeSD(BinaryWriter writer)
        {
            // For calculating all of the needed offsets....
            _offsetHths = 64;

            // Let's write the track list entry first. (hths)
            TrackListEntry hths = new TrackListEntry(_iPod.Tracks);
            // 64 is the length of the header writeBdhs emits: 4 ID bytes, 14 ints, 2 single bytes
            // and a short. The offsets are worked out before anything is written because the
            // header comes first yet must hold them. For example, a 100-byte track section puts
            // hphs at 164.
            _offsetHphs = _offsetHths + hths.TotalSize;

            // Write the bdhs header.
            writeBdhs(writer); // bdhs entry. (12 + 52 bytes)

            // Write the HTHS.
            hths.Write(writer);

            // Write the HPHS.
            PlayListListEntry hphs = new PlayListListEntry(_iPod.Tracks, _pll);
            // Built from the same _iPod.Tracks and _pll whose counts the header already recorded.
            hphs.Write(writer);
        }

        /// <summary>
        /// Writes the bdhs iTunesSD header.
        /// </summary>
        /// <param name="writer">The writer.</param>
        private void writeBdhs(BinaryWriter writer)
        {
            // ID.
            writer.Write("bdhs".ToCharArray());

            // Constants.
            writer.Write((int)0x02000003);
            writer.Write((int)0x00000040);

            // iPod version / constant.
            writer.Write((int)(_iPod.Tracks.Count)); // Number of songs TOTAL!
            // Counts every entry of _pll, including the per-show group playlists built for the
            // newest model.
            writer.Write((int)(_pll.Count)); // Number of playlists

            writer.Write((int)0x00); // ? Dunno what this is
            writer.Write((int)0x00); // ? Still dunno what this is

            // More constants. oO
            writer.Write((byte)0x00);
            writer.Write((byte)0x00);
            writer.Write((short)0x0000);

            // Number of PLAYBACKABLE songs (NORMAL playlist songs)
            writer.Write((int)_normaltrackcnt);

            // Some offsets from bytes #28-52ish
            writer.Write((int)_offsetHths);
            // Matches where hphs really starts only if hths.Write emits exactly TotalSize bytes
            // and nothing is written in between.
            writer.Write((int)_offsetHphs);

            // More unknown stuff that i just filled with 0's...
            writer.Write((int)0);
            // These zeros pad the header to the 64 bytes that writeSD assumes when placing hths.
            writer.Write((int)0);
            writer.Write((int)0);
            writer.Write((int)0);
            writer.Write((int)0);
        }
    }
}

/*
 * Reads an iTunes library plist XML file and turns each track entry into a Track. AnalyzeData
 * checks that the file exists and loads it. It then flattens every track dict into an element
 * whose children are named after its keys with spaces removed, and copies the known keys into
 * Track fields. Inside the loop over tracks it also walks every playlist dict in the same
 * document, builds a fresh Playlist list and attaches that whole list to the track, so each Track
 * carries its own copy of all playlists. The returned list follows the document order of the track
 * dicts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using iTunesAnalyze.Entity;
using iTunesAnalyze.Util;

namespace iTunesAnalyze.XmlAnalyze
{
    public class iTunesMusicXmlRead
    {
        private string _xmlpath = "";

        public iTunesMusicXmlRead(string xmlpath)
        {
            _xmlpath = xmlpath;
        }

        public List<Track> AnalyzeData()
        {
            var trackos = new List<Track>();
            // A missing file throws FileNotFoundException before anything is read.
            if (!File.Exists(_xmlpath))
            {                
                throw new FileNotFoundException("Cannot find the iTunes library.", _xmlpath);
            }


            // Whitespace between the plist's elements is dropped, so that the node after each key is its value element.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null, IgnoreWhitespace = true };
            XDocument book;
            // DtdProcessing.Ignore lets the plist's DOCTYPE pass without loading the DTD, and with
            // no resolver no external resource is fetched. The using block closes the file as soon
            // as the document is loaded.
            using (var reader = XmlReader.Create(_xmlpath, settings))
            {
                book = XDocument.Load(reader);
            }

            // Track dicts sit three dict levels below the root: the top-level dict, a nested dict
            // such as Tracks, then one dict per track. Each key becomes an element named after its
            // text without spaces, holding the string value of the next node; for example,
            // <key>Total Time</key><integer>215000</integer> gives <TotalTime>215000</TotalTime>.
            // The query is deferred and runs in the foreach.
            var tracks = from track in book.Root.Elements("dict").Elements("dict").Elements("dict")
                         select new XElement("track",
                             from key in track.Descendants("key")
                             select new XElement(((string)key).Replace(" ", ""), (string)((XElement)key.NextNode)));
            Track trackmodel = null;

            foreach (var item in tracks)
            {
                trackmodel = new Track();
                // Each field is set only when its key is present, so absent keys leave the Track
                // defaults. Convert.ToInt32 throws FormatException on text that is not a number
                // and OverflowException outside the int range.
                if (item.Elements("TrackID").Count() > 0)
                {
                    trackmodel.Trackid = Convert.ToInt32(item.Element("TrackID").Value);
                }
                if (item.Elements("Name").Count() > 0)
                {
                    trackmodel.Name = item.Element("Name").Value;
                }

                if (item.Elements("Artist").Count() > 0)
                {
                    trackmodel.Artist = item.Element("Artist").Value;
                }

                if (item.Elements("Album").Count() > 0)
                {
                    trackmodel.Album = item.Element("Album").Value;
                }
                if (item.Elements("Genre").Count() > 0)
                {
                    trackmodel.Genre = item.Element("Genre").Value;
                }

                if (item.Elements("Kind").Count() > 0)
                {
                    trackmodel.Kind = item.Element("Kind").Value;
                }
                if (item.Elements("Size").Count() > 0)
                {
                    // Size is read as a long and copied only if it fits in an int. For example,
                    // 3000000000 exceeds 2147483647, so Size keeps its default.
                    long size = Convert.ToInt64(item.Element("Size").Value);
                    if (size <= int.MaxValue)
                    {
                        trackmodel.Size = (int)size;
                    }
                }

                if (item.Elements("TotalTime").Count() > 0)
                {
                    trackmodel.Totaltime = Convert.ToInt32(item.Element("TotalTime").Value);
                }

                if (item.Elements("DateModified").Count() > 0)
                {
                    // Dates are kept as the raw text from the plist.
                    trackmodel.Datemodified = item.Element("DateModified").Value;
                }

                if (item.Elements("DateAdded").Count() > 0)
                {
                    trackmodel.Dateadded = item.Element("DateAdded").Value;
                }

                if (item.Elements("BitRate").Count() > 0)
                {
                    trackmodel.Bitrate = Convert.ToInt32(item.Element("BitRate").Value);
                }
                if (item.Elements("SampleRate").Count() > 0)
                {
                    trackmodel.Samplerate = Convert.ToInt32(item.Element("SampleRate").Value);
                }

                if (item.Elements("PersistentID").Count() > 0)
                {
                    trackmodel.Persistentid = item.Element("PersistentID").Value;
                }
                if (item.Elements("TrackType").Count() > 0)
                {
                    trackmodel.Tracktype = item.Element("TrackType").Value;
                }

                if (item.Elements("Location").Count() > 0)
                {
                    trackmodel.Location = item.Element("Location").Value;
                }

                if (item.Elements("FileFolderCount").Count() > 0)
                {
                    trackmodel.Filefoldercount = Convert.ToInt32(item.Element("FileFolderCount").Value);
                }
                if (item.Elements("LibraryFolderCount").Count() > 0)
                {
                    trackmodel.Libraryfoldercount = Convert.ToInt32(item.Element("LibraryFolderCount").Value);
                }


                // Playlist dicts are those inside an array directly under the top-level dict. This
                // query is rebuilt and enumerated again for every track.
                var playlist = from plc in book.Root.Elements("dict").Elements("array").Elements("dict")
                         select plc;
                List<Playlist> playlists = new List<Playlist>();
                Playlist playlistmodel = null;
                foreach (var plst in playlist)
                {
                    string str = plst.ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // Re-parsing the serialized dict makes it the root of its own document, so
                        // Descendants below reaches only this playlist's keys, including the Track
                        // ID keys inside its nested item dicts.
                        var plc = XDocument.Parse(str);
                        var plcs = from key in plc.Root.Descendants("key")
                                   select new { key=key,nnode=(XElement)key.NextNode};
                        // Each key becomes its own one-child playlist element. When the value's
                        // text is empty, as with <true/>, the value element's name is used
                        // instead, so <key>Master</key><true/> yields <Master>true</Master>, which
                        // bool.Parse accepts.
                        var playlc=from a in plcs
                                   select new XElement("playlist",new XElement(((string)a.key).Replace(" ", ""), (string.IsNullOrEmpty((string)a.nnode)?a.nnode.Name.ToString():(string)a.nnode)));

                        playlistmodel = new Playlist();
                        foreach (var pinitem in playlc)
                        {
                            // Each wrapper holds one child, so at most one branch runs per wrapper
                            // and unlisted keys are skipped. Repeated keys overwrite scalar
                            // fields, while every TrackID is appended through AddItem.
                            if (pinitem.Elements("Name").Count() > 0)
                                playlistmodel.Name = pinitem.Element("Name").Value;
                            else if (pinitem.Elements("Master").Count() > 0)
                                playlistmodel.Master = bool.Parse(pinitem.Element("Master").Value);
                            else if (pinitem.Elements("PlaylistID").Count() > 0)
                                playlistmodel.Playlistid = int.Parse(pinitem.Element("PlaylistID").Value);
                            else if (pinitem.Elements("DistinguishedKind").Count() > 0)
                                playlistmodel.Distinguishedkind = int.Parse(pinitem.Element("DistinguishedKind").Value);
                            else if (pinitem.Elements("Music").Count() > 0)
                                playlistmodel.Music = pinitem.Element("Music").Value;
                            else if (pinitem.Elements("PlaylistPersistentID").Count() > 0)
                                playlistmodel.Playlistpersistentid = pinitem.Element("PlaylistPersistentID").Value;
                            else if (pinitem.Elements("TVShows").Count() > 0)
                                playlistmodel.Tvshows = bool.Parse(pinitem.Element("TVShows").Value);
                            else if (pinitem.Elements("Visible").Count() > 0)
                                playlistmodel.Visible = bool.Parse(pinitem.Element("Visible").Value);
                            else if (pinitem.Elements("AllItems").Count() > 0)
                                playlistmodel.Allitems = bool.Parse(pinitem.Element("AllItems").Value);
                            else if (pinitem.Elements("SmartInfo").Count() > 0)
                            {
                                // Line breaks and tabs inside the base64 text are stripped before
                                // decoding.
                                var smartinfo = pinitem.Element("SmartInfo").Value.Replace("\n", "").Replace("\t", "");
                                var smartinfoList = Base64Decode.decode(smartinfo);
                                playlistmodel.Smartinfo = smartinfoList;
                            }
                            else if (pinitem.Elements("SmartCriteria").Count() > 0)
                            {
                                var smartcriteria = pinitem.Element("SmartCriteria").Value.Replace("\n", "").Replace("\t", "");
                                var smartinfoList = Base64Decode.decode(smartcriteria);
                                playlistmodel.Smartcriteria = smartinfoList;
                            }
                            else if (pinitem.Elements("TrackID").Count() > 0)
                                playlistmodel.AddItem(Convert.ToInt32(pinitem.Element("TrackID").Value));
                        }
                        playlists.Add(playlistmodel);
                    }
                }
                // The track gets the full playlist list built in this iteration, not just the
                // playlists that contain it.
                trackmodel.Playlistlist = playlists;
                
                trackos.Add(trackmodel);
            }

            return trackos;
        }
    }
}

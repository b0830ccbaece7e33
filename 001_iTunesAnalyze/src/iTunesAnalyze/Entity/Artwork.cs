/*
 * Artwork entry identified by a persistent id byte array, with title, artist and app title strings
 * that default to empty.
 */
using System;

namespace iTunesAnalyze.Entity
{
    public class Artwork
    {
        private byte[] _persistentid;

        private string _title="";
        private string _artist="";
        private string _apptitle="";

        public Artwork() 
        {
            _persistentid = null;
        }

        public Artwork(byte[] id)
        {
            // The id bytes are copied, so later changes to the caller's array do not affect this
            // Artwork; a null id leaves Persistentid null.
            if (id != null)
            {
                this._persistentid = new byte[id.Length];
                Array.Copy(id, 0, this._persistentid, 0, id.Length);
            }
        }


        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Artist
        {
            get { return _artist; }
            set { _artist = value; }
        }

        public string Apptitle
        {
            get { return _apptitle; }
            set { _apptitle = value; }
        }

        public byte[] Persistentid
        {
            // Returns the stored array itself, so callers share it with this object.
            get { return _persistentid; }
        }
    }
}

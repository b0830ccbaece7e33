/*
 * Writes the shuffle player's track database from a Header built for the given device, and can
 * copy the current database aside first. Backup must run before Generate to keep the old contents,
 * because Generate truncates the file.
 */
using System.IO;

namespace GarviVo.Parsers.iTunesSD
{
    class ITunesSD
    {
        private IPod _iPod;
        private Header _header;

        public ITunesSD(IPod iPod)
        {
            _iPod = iPod;
            _header = new Header(iPod);
        }

        public void Backup()
        {
            string iTunesSDPath = _iPod.FileSystem.ITunesSDPath;

            if (_iPod.FileSystem.FileExists(iTunesSDPath))
            {
                // Any earlier backup is overwritten, and nothing is copied when no database exists
                // yet.
                File.Copy(iTunesSDPath, iTunesSDPath + ".spbackup", true);
            }
        }

        public void Generate()
        {
            string iTunesSDPath = _iPod.FileSystem.ITunesSDPath;

            //overwrite
            FileStream stream = new FileStream(iTunesSDPath, FileMode.Create, FileAccess.Write);
            BinaryWriter w = new BinaryWriter(stream);

            try
            {
                _header.Write(w);
                w.Flush();
            }
            finally
            {
                w.Close();
            }
        }
    }
}

/*
 * Hands out 64-bit persistent ids that no track or playlist of the device uses yet.
 */
using System;
using System.Collections.Generic;

namespace GarviVo.Parsers.iTunesDB
{
    public class IdGenerator
    {
        private readonly HashSet<long> _used = new HashSet<long>();
        private readonly Random _random = new Random(Guid.NewGuid().GetHashCode());

        public IdGenerator(IPod pod)
        {
            MusicDatabase db = pod.ITunesDB;
            if (db == null)
                return;
            if (db.TracksList != null)
                foreach (Track t in db.TracksList)
                    _used.Add(t.DBId);
            if (db.PlaylistsList != null)
                foreach (Playlist p in db.PlaylistsList)
                    _used.Add(p.Id);
        }

        public long GetNewId()
        {
            byte[] buffer = new byte[8];
            long id;
            do
            {
                _random.NextBytes(buffer);
                id = BitConverter.ToInt64(buffer, 0) & long.MaxValue;
            } while (id == 0 || !_used.Add(id));
            return id;
        }
    }
}

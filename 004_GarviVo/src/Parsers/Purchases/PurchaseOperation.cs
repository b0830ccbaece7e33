/*
 * The purchases the device's own music database records: the tracks of its "Purchased" playlists
 * (distinguished kind 19) that its track list does not hold, since those are listed already. IPod
 * adds to them the downloads that Purchases reads from the Purchases folder. LastUpdateTime is
 * the latest time stamp of those playlists; CheckForUpdate is true once the database holds a later
 * one, so reading the same database again keeps the purchases gathered before.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.Purchases
{
    public class PurchaseOperation
    {
        internal const int PurchasedKind = 19;
        private IPod _iPod;

        public PurchaseOperation(IPod pod)
        {
            _iPod = pod;
        }

        private List<Playlist> PurchasedPlaylists()
        {
            MusicDatabase db = _iPod.ITunesDB;
            if (db == null || db.PlaylistsList == null)
                return new List<Playlist>();
            return db.PlaylistsList.Where(p => p.DistinguishedKind == PurchasedKind).ToList();
        }

        private DateTime LastChange()
        {
            List<Playlist> lists = PurchasedPlaylists();
            return lists.Count == 0 ? DateTime.MinValue : Helpers.GetDateTimeFromTimeStamp(lists.Max(p => p.TimeStamp));
        }

        public PurchasesInfo GetPurchases()
        {
            PurchasesInfo info = new PurchasesInfo();
            info.LastUpdateTime = LastChange();
            info.PurchasesTracks = PurchasedPlaylists().SelectMany(p => p.Tracks)
                                     .Where(t => _iPod.ITunesDB.TracksList.FindByDBId(t.DBId) == null).Distinct().ToList();
            info.HasPurchases = info.PurchasesTracks.Count > 0;
            return info;
        }

        public bool CheckForUpdate(DateTime lastUpdateTime)
        {
            return LastChange() > lastUpdateTime;
        }
    }
}

/*
 * The purchases the device's own music database records: the tracks of its "Purchased" playlists
 * (distinguished kind 19). IPod adds to them the downloads that Purchases reads from the Purchases
 * folder. LastUpdateTime is the time the database was read; CheckForUpdate is true once the
 * database has been read again since.
 */
using System;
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

        public PurchasesInfo GetPurchases()
        {
            PurchasesInfo info = new PurchasesInfo();
            MusicDatabase db = _iPod.ITunesDB;
            if (db == null || db.PlaylistsList == null)
                return info;
            info.LastUpdateTime = db.ParsedTime;
            info.PurchasesTracks = db.PlaylistsList.Where(p => p.DistinguishedKind == PurchasedKind)
                                     .SelectMany(p => p.Tracks).Distinct().ToList();
            info.HasPurchases = info.PurchasesTracks.Count > 0;
            return info;
        }

        public bool CheckForUpdate(DateTime lastUpdateTime)
        {
            return _iPod.ITunesDB != null && _iPod.ITunesDB.ParsedTime > lastUpdateTime;
        }
    }
}

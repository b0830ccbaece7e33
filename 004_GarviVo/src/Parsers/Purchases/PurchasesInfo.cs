using System;
using System.Collections.Generic;
using GarviVo.CommonEnum;
using GarviVo.Parsers.iTunesDB;

namespace GarviVo.Parsers.Purchases
{
    public class PurchasesInfo
    {
        private List<Track> _purchasesTracks = new List<Track>();
        private bool _hasPurchases = false;
        private DateTime _lastUpdateTime;

        #region Public members

        public bool HasPurchases
        {
            get { return _hasPurchases; }
            set { _hasPurchases = value; }
        }

        public DateTime LastUpdateTime
        {
            get { return _lastUpdateTime; }
            set { _lastUpdateTime = value; }
        }

        public List<Track> PurchasesTracks
        {
            get { return _purchasesTracks; }
            set { _purchasesTracks = value; }
        }

        public Track FindByDBId(Int64 id)
        {
            return PurchasesTracks.Find(t => t.DBId == id);
        }
        #endregion
    }
}

/*
 * Holds one row that links an item to a container by their two long ids, as plain get and set
 * properties with no checks.
 */
using GarviVo.DataTypes;

namespace GarviVo.ParsesSqlite
{
    class ContainerItem
    {
        #region Properties (2) 

        public long ItemPid
        {
            get { return _itemPid; }
            set { _itemPid = value; }
        }

        public long ContainerPid
        {
            get { return _containerPid; }
            set { _containerPid = value; }
        }

        private long _itemPid;

        private long _containerPid;

        #endregion Properties 

    }
}

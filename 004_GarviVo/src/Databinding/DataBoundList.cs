/*
 * The list the UI binds to: tracks and playlists of a device as a plain list.
 */
using System.Collections.Generic;

namespace GarviVo.Databinding
{
    public class DataBoundList<T> : List<T>
    {
        public DataBoundList() { }

        public DataBoundList(IEnumerable<T> items) : base(items) { }
    }
}

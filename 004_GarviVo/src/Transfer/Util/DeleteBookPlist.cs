/*
 * Removes books from the device's book plist by persistent id. The plist is parsed from the
 * device, matching entries are dropped from its Books list in place, and the whole dictionary is
 * written back.
 */
using System.Collections.Generic;
using IPhoneConnector;

namespace GarviVo.Transfer.Util
{
    public class DeleteBookPlist
    {

        IPod pod;


      

        public DeleteBookPlist(IPod ipod)
        {
            pod = ipod;

        }

        #region 删除Plist文件下对应DB_Id的项
        public  void DeletePlistItem(List<string> DBIdList)
        {
            iBookPlistParse ibPlistParse = new iBookPlistParse();
            Dictionary<string, object> orgplist = ibPlistParse.ParsePlist(pod);

            // The plist is saved whenever it parsed to a non-empty dictionary, even if nothing was
            // removed.
            if (orgplist != null && orgplist.Count > 0)
            {
                object ListObject = orgplist["Books"];
                List<object> list = (List<object>)ListObject;
                if (list != null && list.Count > 0)
                {
                    SearchDictionary(list, DBIdList);
                }
                ibPlistParse.SaveiBookPlist(pod, ref orgplist);
            }


        }

        /// <summary>
        /// Only dictionary entries are tested; entries of any other type are always kept.
        /// </summary>
        private void SearchDictionary(List<object> booklist, List<string> DBIdList)
        {
            if (booklist != null && booklist.Count > 0)
            {
                // Matches are gathered first and removed afterwards, because removing from
                // booklist inside its foreach would make the enumerator throw.
                List<object> removelist = new List<object>();
                foreach (var k in booklist)
                {
                    if (k is Dictionary<string, object>)
                    {
                        Dictionary<string, object> dic = k as Dictionary<string, object>;
                        // A null Persistent ID becomes an empty string, and an empty match counts
                        // as no match, so such books are never removed.
                        object perIdObj;
                        string PerId = dic.TryGetValue("Persistent ID", out perIdObj) && perIdObj != null ? perIdObj.ToString() : "";

                        // Comparison is exact, case-sensitive string equality against each
                        // requested id.
                        string selectstring = DBIdList.Find((d) => { return (d == PerId); });

                        if (!string.IsNullOrEmpty(selectstring))
                        {
                            removelist.Add(k);
                        }

                    }
                }


                if (removelist != null && removelist.Count > 0)
                {
                    foreach (var k in removelist)
                    {
                        booklist.Remove(k);
                    }

                }

            }
        }
        #endregion




    }
}

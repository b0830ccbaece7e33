/*
 * Reads a connected device's contacts by two routes and edits them through one. OpenMobileSync
 * starts a sync session, and QueryAllContact, InsertContact, ModifyContact and DelContract each
 * run a full handshake over it, turning nested dictionaries into property-list messages through
 * SendMessageGetReply. GetContactSqlitePathFileRelay copies the address-book SQLite files to local
 * disk instead, and the SQLite query methods read them into nested dictionaries of the same shape.
 * QueryImilarContact groups sync records that share a name, phone or email, and
 * QueryRedundancyItemInContact finds repeated entries inside each SQLite record. mergerContact
 * combines both results to clear, merge, rewrite and delete contacts on the device, and the four
 * public dictionaries carry results from one call to the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GarviVo.Parsers;
using Ionic;
using System.IO;

namespace GarviVo.MessageManaager
{
    /// <summary>
    /// Holds one device handle and, between calls, the sync session, two SQLite connections and
    /// four result maps, so most methods depend on state left by an earlier call. A merge needs
    /// AllPersionDic filled by QueryImilarContact or QueryAllContact. It also needs the SQLite copy
    /// fetched by GetContactSqlitePathFileRelay, because ClearContact reads RedundancyDic and
    /// QueryRedundancyItemInContact builds that map from the SQLite records.
    /// </summary>
    public class ContactManagercs
    {

        #region domain:Contact
        /// <summary>
        /// Key under which every record dictionary built here stores its DOMAIN_ entity name.
        /// QueryAllContact reads the same key from device records to decide which domain map a
        /// sub-record is filed under.
        /// </summary>
        public const string RECORD_ENTITY_NAME = "com.apple.syncservices.RecordEntityName";

        /// <summary>
        /// The RECORD_ constants are field names inside a contact's DOMAIN_CONTACT dictionary.
        /// QueryContact writes them from ABPerson columns, and QueryImilarContact reads the three
        /// name keys back when grouping contacts.
        /// </summary>
        public const string RECORD_DISPLAY_AS_COMPANY = "display as company";

        public const string RECORD_FIRST_NAME = "first name";

        public const string RECORD_FIRST_NAME_YOMI = "first name yomi";

        public const string RECORD_MIDDLE_NAME = "middle name";

        public const string RECORD_LAST_NAME = "last name";

        public const string RECORD_LAST_NAME_YOMI = "last name yomi";

        public const string RECORD_NICK_NAME = "nickname";

        public const string RECORD_BIRTHDAY = "birthday";

        public const string RECORD_COMPANY_NAME = "company name";

        public const string RECORD_DEPARTMENT = "department";

        public const string RECORD_JOB_NAME = "job title";

        public const string RECORD_SUFFIX = "suffix";

        public const string RECORD_TITLE = "title";

        public const string RECORD_NOTES = "notes";

        /// <summary>
        /// Field that holds the raw blob read from ABFullSizeImage. GetModifyDicContent also tests
        /// domain names for this text and skips merging any domain whose name contains it when the
        /// main contact already has that domain.
        /// </summary>
        public const string RECORD_IMAGE = "image";
        #endregion

        #region domain
        /// <summary>
        /// Entity names, each used as a top-level key in a person record. Every key except
        /// DOMAIN_CONTACT maps entry keys to entry dictionaries; DOMAIN_CONTACT maps to the flat
        /// field dictionary.
        /// </summary>
        public const string DOMAIN_CONTACT = "com.apple.contacts.Contact";

        public const string DOMAIN_DATE = "com.apple.contacts.Date";

        public const string DOMAIN_URL = "com.apple.contacts.URL";

        public const string DOMAIN_STREET_ADDRESS = "com.apple.contacts.Street Address";

        public const string DOMAIN_PHONE_NUMBER = "com.apple.contacts.Phone Number";

        public const string DOMAIN_EMAIL_ADDRESS = "com.apple.contacts.Email Address";

        public const string DOMAIN_RELATED_NAME = "com.apple.contacts.Related Name";

        public const string DOMAIN_IM = "com.apple.contacts.IM";
        #endregion

        #region sence
        /// <summary>
        /// Keys inside one entry dictionary: contact holds a one-item list with the owner's id,
        /// type holds the normalized label, and value holds the main datum. The address and IM keys
        /// hold sub-fields, which the SQLite reader names after rows of ABMultiValueEntryKey once
        /// those rows are normalized.
        /// </summary>
        public const string ITEM_CONTACT_KEY = "contact";
        public const string ITEM_LABEL_KEY = "label";
        public const string ITEM_TYPE_KEY = "type";
        public const string ITEM_VALUE_KEY = "value";
        public const string ITEM_CITY_KEY = "city";
        public const string ITEM_COUNTRY_KEY = "country";
        public const string ITEM_COUNTRY_CODE_KEY = "country code";
        public const string ITEM_POSTAL_CODE_KEY = "postal code";
        public const string ITEM_STATE_KEY = "state";
        public const string ITEM_STREET_KEY = "street";
        public const string ITEM_SERVICE_KEY = "service";
        public const string ITEM_USER_KEY = "user";
        #endregion
        #region private
        /// <summary>
        /// Device handle passed to the constructor. Both OpenMobileSync and GetContactSqlite cast
        /// its FileSystem provider to IPhoneConnector.IPhone without a type check, so the provider
        /// has to be of that type.
        /// </summary>
        private IPod iPod;
        /// <summary>
        /// Set by every OpenMobileSync or GetContactSqlite call. CheckContactValid reads device
        /// values through it.
        /// </summary>
        private IPhoneConnector.IPhone iPhone;
        /// <summary>
        /// The session that SendMessageGetReply sends on; while it is null every send returns null.
        /// CloseMobileSync stops the session but keeps the reference, so a stopped session stays
        /// non-null until the next OpenMobileSync replaces it.
        /// </summary>
        private IPhoneConnector.MobileSyncService mobieSync;
        /// <summary>
        /// Running counter that numbers entries "0", "1", … inside one ProcessChanges message.
        /// Callers set it to 0 before each per-domain post, so numbering restarts for every domain.
        /// </summary>
        private int increNum;
        #endregion
        #region properties
        /// <summary>
        /// Connection on the local copy of AddressBook.sqlitedb, opened by
        /// GetContactSqlitePathFileRelay. Every SQLite query in this class runs on it, so those
        /// methods need that call to have succeeded first.
        /// </summary>
        private System.Data.SQLite.SQLiteConnection _addressBookConnection;
        /// <summary>
        /// Connection on the local copy of AddressBookImages.sqlitedb. It stays null when that file
        /// is absent, and GetContactImage then returns null for every contact.
        /// </summary>
        private System.Data.SQLite.SQLiteConnection _addressBookImagesConnection;
        /// <summary>
        /// Paths of the extracted database files. GetContactSqlitePathFileRelay sets them to null
        /// when fetching or extraction fails, or when a file is in neither expected folder.
        /// </summary>
        private string addressBookFilePath = "";
        private string addressBookImagesFilePath = "";
        /// <summary>
        /// True after OpenMobileSync obtained a sync service, and false after CloseMobileSync. The
        /// merge code checks it to stop a running session before opening a fresh one.
        /// </summary>
        private bool _isValid;
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// Contacts from the sync session, keyed by device record id. Each value maps
        /// DOMAIN_CONTACT to the field dictionary, and any other entity name to an entry map keyed
        /// by record id. QueryAllContact fills this map, and GetModifyDicContent and ClearContact
        /// change its records in place.
        /// </summary>
        private Dictionary<string, object> _allPersionDic = new Dictionary<string, object>();
        public Dictionary<string, object> AllPersionDic
        {
            get { return _allPersionDic; }
            set { _allPersionDic = value; }
        }
        /// <summary>
        /// Contacts read from the SQLite copy, keyed by ABPerson ROWID as text. The entry keys
        /// inside are "property/contact/identifier" strings built by
        /// QueryPersionFromSqliteByContactID.
        /// </summary>
        private Dictionary<string, object> _allPersionDicFromSqlite = new Dictionary<string, object>();
        public Dictionary<string, object> AllPersionDicFromSqlite
        {
            get { return _allPersionDicFromSqlite; }
            set { _allPersionDicFromSqlite = value; }
        }
        /// <summary>
        /// Output of QueryImilarContact: a leading contact key maps to the contact keys matched
        /// with it, and each of those maps the domain that matched to the matching data.
        /// </summary>
        private Dictionary<string, object> _similarDic=new Dictionary<string,object>();
        public Dictionary<string, object> SimilarDic
        {
            get { return _similarDic; }
            set { _similarDic = value; }
        }
        /// <summary>
        /// Output of QueryRedundancyItemInContact: SQLite contact key → domain → entry key → list
        /// of the other entry keys in that domain that hold equal data.
        /// </summary>
        private Dictionary<string, object> _redundancyDic = new Dictionary<string, object>();
        public Dictionary<string, object> RedundancyDic
        {
            get { return _redundancyDic; }
            set { _redundancyDic = value; }
        }
        #endregion
        #region New
        /// <summary>
        /// Only stores the device; no session or file is opened here. Until OpenMobileSync runs,
        /// sends through mobieSync are skipped, and the SQLite queries need
        /// GetContactSqlitePathFileRelay first.
        /// </summary>
        public ContactManagercs(IPod ipod)
        {
            iPod = ipod;



        }
        #region InnerUseSqlite
        #region Close Connection
        //关闭连接
        public void CloseMobileSync()
        {
            // The session is stopped only if one was ever created. When mobieSync is null, IsValid
            // is left as it is, so after a failed open it stays false.
            if (mobieSync != null)
            {
                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }
        /// <summary>
        /// Closes, disposes and nulls both connections. A later SQLite query then needs a new
        /// GetContactSqlitePathFileRelay before it can run.
        /// </summary>
        public void CloseSqliteConnection()
        {
            if (_addressBookConnection != null)
            {
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                _addressBookConnection = null;
            }

            if (_addressBookImagesConnection != null)
            {
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                _addressBookImagesConnection = null;
            }
        }
        #endregion

        #region OpenConnection
        //开启连接
        public void OpenMobileSync()
        {
            // A null provider, or a null result from CreateMobileSync, leaves IsValid false.
            // Callers can therefore test IsValid to learn whether the following sends will reach
            // the device.
            object provider = iPod.FileSystem.GetProvider();
            if (provider != null)
            {
                iPhone = (IPhoneConnector.IPhone)provider;
                mobieSync = iPhone.CreateMobileSync();
                if (mobieSync != null)
                {
                    IsValid = true;

                }
                else
                {
                    IsValid = false;
                }
            }
            else
            {
                IsValid = false;
            }


        }
        #endregion

        #region 检查联系人是否可用
        //联系人同步到iCloud时不可用
        public bool CheckContactValid()
        {
            // Starts as true, so a missing or unparsable data_sync value, or one with no Contacts
            // entry, counts as usable. Only an account name or source listed as iCloud turns the
            // result false.
            bool isContactValid = true;
            string dataSyncValue = "";
            if (mobieSync == null)
            {
                // With no session, one is opened only so that OpenMobileSync assigns iPhone, and
                // it is closed again straight away. With an existing session, the iPhone set
                // earlier is reused.
                this.OpenMobileSync();
                dataSyncValue = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
                this.CloseMobileSync();
            }
            else
            {
                dataSyncValue = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            }
            // The device returns the value as property-list text. It is turned back into UTF-8
            // bytes so the plist reader can parse it into dictionaries and lists.
            byte[] dataSyncBytes = System.Text.Encoding.UTF8.GetBytes(dataSyncValue);
            object dataSyncObj = ToolsHelper.Plist.PListReadWrite.readPlist(dataSyncBytes);
            Dictionary<string, object> dataSyncDic = null;
            if (dataSyncObj != null)
            {
                dataSyncDic = dataSyncObj as Dictionary<string, object>;
            }
            // The casts below assume Contacts is a dictionary and that AccountNames and Sources
            // are arrays. Any other shape throws InvalidCastException.
            if (dataSyncDic != null && dataSyncDic.Keys.Count() > 0 && dataSyncDic.ContainsKey("Contacts"))
            {
                Dictionary<string, object> contactsDic = (Dictionary<string, object>)dataSyncDic["Contacts"];
                if (contactsDic != null)
                {
                    List<object> accountNames = null;
                    if (contactsDic.ContainsKey("AccountNames"))
                    {
                        accountNames = (List<object>)contactsDic["AccountNames"];
                    }
                    // List.Contains compares with Equals, so only an element that is exactly the
                    // string iCloud matches. A different case or extra text does not count.
                    if (accountNames != null && accountNames.Contains("iCloud"))
                    {
                        isContactValid = false;
                    }
                    // Sources is consulted only when AccountNames did not already decide the
                    // result.
                    if (isContactValid && contactsDic.ContainsKey("Sources"))
                    {
                        List<object> sources = (List<object>)contactsDic["Sources"];
                        if (sources != null && sources.Contains("iCloud"))
                        {
                            isContactValid = false;
                        }
                    }
                }
            }
            return isContactValid;
        }
        #endregion

        #region GetConnection
        //获取连接
        public void GetContactSqlitePathFileRelay()
        {
            // Connections into the previous copy are closed before the directory holding that copy
            // is deleted below. Only connections in the Open state are released here.
            if (_addressBookConnection != null && _addressBookConnection.State == System.Data.ConnectionState.Open)
            {
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                _addressBookConnection = null;
            }
            if (_addressBookImagesConnection != null && _addressBookImagesConnection.State == System.Data.ConnectionState.Open)
            {
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                _addressBookImagesConnection = null;
            }

            // Every call starts from an empty FileRelay folder under the application data path.
            // Files from an earlier fetch therefore never mix with the new extraction.
            string userDataBasespath = System.IO.Path.Combine(ToolsHelper.Tool.CommonTools.GetAPPDATAPath(), "FileRelay");
            //先清除目录下的所有文件
            if (System.IO.Directory.Exists(userDataBasespath))
            {
                System.IO.Directory.Delete(userDataBasespath, true);
            }
            System.IO.Directory.CreateDirectory(userDataBasespath);
            // Both paths are reset to null so that, if fetching or extraction fails, they stay
            // null and no connection is opened further down.
            addressBookFilePath = null;
            addressBookImagesFilePath = null;
            //---------------
            string cacheFilePath = System.IO.Path.Combine(userDataBasespath, "UserDataBase.cpio.gz");
            bool isRelayResult = false;
            // Makes up to three attempts. GetContactSqlite reports success only when the archive
            // file exists after the relay finishes.
            for (int tryCount = 3; tryCount > 0; tryCount--)
            {
                isRelayResult = GetContactSqlite(cacheFilePath);
                if (isRelayResult)
                {
                    break;
                }
            }
            //取得数据后解压cpio
            if (isRelayResult)
            {
                ToolsHelper.Tool.Com7zHelpers jzip = ToolsHelper.Tool.Com7zHelpers.getInstence();
                // The DeCompress result replaces isRelayResult, so an archive that arrived but
                // could not be extracted still leaves both paths null. The third argument is
                // passed through as given.
                isRelayResult = jzip.DeCompress(cacheFilePath, userDataBasespath, 2);
                // The archive is deleted whether or not extraction worked, so only the extracted
                // tree remains in the folder.
                if (System.IO.File.Exists(cacheFilePath))
                {
                    //删除cpio
                    System.IO.File.Delete(cacheFilePath);
                }
                //解压成功才有文件
                if (isRelayResult)
                {

                    // Extracted files may sit under var/ or under private/var/. Each database is
                    // looked for in the first folder, then the second, and its path ends null if
                    // it is in neither. Example: if only
                    // private/var/mobile/Library/AddressBook/AddressBook.sqlitedb exists, that
                    // path is kept.
                    addressBookFilePath = System.IO.Path.Combine(userDataBasespath, "var/mobile/Library/AddressBook/AddressBook.sqlitedb");
                    addressBookImagesFilePath = System.IO.Path.Combine(userDataBasespath, "var/mobile/Library/AddressBook/AddressBookImages.sqlitedb");
                    if (!System.IO.File.Exists(addressBookFilePath))
                    {
                        addressBookFilePath = System.IO.Path.Combine(userDataBasespath, "private/var/mobile/Library/AddressBook/AddressBook.sqlitedb");
                        if (!System.IO.File.Exists(addressBookFilePath))
                        {
                            addressBookFilePath = null;
                        }
                    }
                    if (!System.IO.File.Exists(addressBookImagesFilePath))
                    {
                        addressBookImagesFilePath = System.IO.Path.Combine(userDataBasespath, "private/var/mobile/Library/AddressBook/AddressBookImages.sqlitedb");
                        if (!System.IO.File.Exists(addressBookImagesFilePath))
                        {
                            addressBookImagesFilePath = null;
                        }
                    }
                }

            }
            // The database is opened and closed once before real use. When the last connection to
            // a WAL database closes, SQLite copies the pending -wal pages into the main file. Only
            // after that are any leftover -shm and -wal files deleted; deleting -wal first would
            // lose changes not yet written to the main file.
            if (addressBookFilePath != null)
            {
                //这段是为了checkpoint wal
                //避免读取数据的不完整
                _addressBookConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + addressBookFilePath + ";Version=3;");
                _addressBookConnection.Open();
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("pragma journal_mode = WAL", _addressBookConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                _addressBookConnection.Close();
                _addressBookConnection.Dispose();
                //删除-shm和-wal;
                if (System.IO.File.Exists(addressBookFilePath + "-shm"))
                {
                    System.IO.File.Delete(addressBookFilePath + "-shm");
                }
                if (System.IO.File.Exists(addressBookFilePath + "-wal"))
                {
                    System.IO.File.Delete(addressBookFilePath + "-wal");
                }


            }

            // Same checkpoint-and-clean step for the images database. That database is optional:
            // when it was not found, its connection stays null and contacts get no image.
            if (addressBookImagesFilePath != null)
            {
                //这段是为了checkpoint wal
                //避免读取数据的不完整
                _addressBookImagesConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + addressBookImagesFilePath + ";Version=3;");
                _addressBookImagesConnection.Open();
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("pragma journal_mode = WAL", _addressBookImagesConnection))
                {
                    cmd.ExecuteNonQuery();
                }
                _addressBookImagesConnection.Close();
                _addressBookImagesConnection.Dispose();
                //删除-shm和-wal;
                if (System.IO.File.Exists(addressBookImagesFilePath + "-shm"))
                {
                    System.IO.File.Delete(addressBookImagesFilePath + "-shm");
                }
                if (System.IO.File.Exists(addressBookImagesFilePath + "-wal"))
                {
                    System.IO.File.Delete(addressBookImagesFilePath + "-wal");
                }


            }
            // These final connections stay open for the query methods, and CloseSqliteConnection
            // releases them.
            if (addressBookFilePath != null)
            {
                _addressBookConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + addressBookFilePath + ";Version=3;");
                _addressBookConnection.Open();
            }
            if (addressBookImagesFilePath != null)
            {
                _addressBookImagesConnection = new System.Data.SQLite.SQLiteConnection("Data Source=" + addressBookImagesFilePath + ";Version=3;");
                _addressBookImagesConnection.Open();
            }

        }
        #endregion

        #region 直接读取Sqllite的数据
        #region 获取联系人信息
        /// <summary>
        /// Rebuilds AllPersionDicFromSqlite from scratch, with one full record per ABPerson row
        /// keyed by ROWID text; a NULL ROWID would be stored under "0". Each row calls
        /// QueryPersionFromSqliteByContactID, which runs several queries of its own. The cost
        /// therefore grows with the number of contacts times the number of multi-value rows each
        /// one has.
        /// </summary>
        public void QueryAllPersionFromSqlite()
        {
            if (AllPersionDicFromSqlite.Keys.Count > 0)
            {
                AllPersionDicFromSqlite.Clear();
            }
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select ROWID from ABPerson;", _addressBookConnection))
            {
                using (System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int rowid = reader["ROWID"] != DBNull.Value ? Convert.ToInt32(reader["ROWID"]) : 0;
                        AllPersionDicFromSqlite[rowid.ToString()] = QueryPersionFromSqliteByContactID(rowid);

                    }
                }
            }
        }
        /// <summary>
        /// Builds one contact's full record: the DOMAIN_CONTACT map from QueryContact, plus one map
        /// per multi-value domain. Each entry in those maps is keyed
        /// "property/contactID/identifier". Two lookup tables are loaded first, labels from
        /// ABMultiValueLabel and sub-field names from ABMultiValueEntryKey. Both are re-read on
        /// every call, so a full scan reads them once per contact.
        /// </summary>
        public Dictionary<string, object> QueryPersionFromSqliteByContactID(int contactID)
        {
            Dictionary<string, object> contactTotalDic = QueryContact(contactID);
            // Maps a label rowid to the normalized type stored under type. Example:
            // "_$!<HomePage>!$_" loses its marker text, becomes "homepage", then "home page".
            // Labels without the markers are only lowercased, plus the same page/fax split.
            Dictionary<string, object> sonItemType = new Dictionary<string, object>();
            //找出ABMultiValueLable的type
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select rowid,value from ABMultiValueLabel;", this._addressBookConnection))
            {
                using (System.Data.SQLite.SQLiteDataReader sonItemTypeReader = cmd.ExecuteReader())
                {

                    while (sonItemTypeReader.Read())
                    {
                        int typeRowid = sonItemTypeReader["rowid"] == DBNull.Value ? 0 : Convert.ToInt32(sonItemTypeReader["rowid"]);
                        // A NULL or empty label text gets no map entry. Rows that point to that
                        // label fall back to the type "other".
                        string typeValue = sonItemTypeReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : sonItemTypeReader[ITEM_VALUE_KEY].ToString();
                        if (!string.IsNullOrEmpty(typeValue))
                        {
                            typeValue = typeValue.Replace("_$!<", "");
                            typeValue = typeValue.Replace(">!$_", "");
                            typeValue = typeValue.ToLower();
                            if (typeValue.EndsWith("page"))
                            {
                                // IndexOf finds the first "page", so the space goes before the
                                // first occurrence even when the text contains it twice.
                                typeValue = typeValue.Insert(typeValue.IndexOf("page"), " ");
                            }
                            else if (typeValue.EndsWith("fax"))
                            {
                                typeValue = typeValue.Insert(typeValue.IndexOf("fax"), " ");
                            }
                            sonItemType[typeRowid.ToString()] = typeValue;
                        }
                    }
                }
            }
            //找到property对应的type  
            Dictionary<string, object> proptypeItemType = new Dictionary<string, object>();
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select rowid,value from ABMultiValueEntryKey;", this._addressBookConnection))
            {
                using (System.Data.SQLite.SQLiteDataReader propertyTypeReader = cmd.ExecuteReader())
                {
                    while (propertyTypeReader.Read())
                    {
                        int propTypeRowid = propertyTypeReader["rowid"] == DBNull.Value ? 0 : Convert.ToInt32(propertyTypeReader["rowid"]);
                        string propTypeValue = propertyTypeReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : propertyTypeReader[ITEM_VALUE_KEY].ToString();
                        if (!string.IsNullOrEmpty(propTypeValue))
                        {
                            propTypeValue = propTypeValue.ToLower();

                            if (propTypeValue.EndsWith("code"))
                            {
                                propTypeValue = propTypeValue.Insert(propTypeValue.IndexOf("code"), " ");
                            }
                            if (propTypeValue.EndsWith("zip"))
                            {
                                propTypeValue = ITEM_POSTAL_CODE_KEY;
                            }
                            else if (propTypeValue == "username")
                            {
                                propTypeValue = ITEM_USER_KEY;
                            }
                            proptypeItemType[propTypeRowid.ToString()] = propTypeValue;
                        }
                    }

                }
            }
            // Entry-key format shared with GetModifyDicContent and the ProcessChanges id lists:
            // property number, contact rowid, identifier. Example: property 3, contact 12,
            // identifier 0 gives "3/12/0".
            string sonItemKeyFormat = "{0}/{1}/{2}";
            // This query returns one row per stored value. A property with three values therefore
            // reaches the inner query three times, and each pass rebuilds and reassigns the same
            // domain map without changing the result.
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select property from ABMultiValue where record_id=@record_id;", this._addressBookConnection))
            {
                string total_pid;
                cmd.Parameters.AddWithValue("@record_id", contactID); 
                using (System.Data.SQLite.SQLiteDataReader typeMultiValueReader = cmd.ExecuteReader())
                {
                    while (typeMultiValueReader.Read())
                    {

                        // A NULL property is read as 0 and falls to the default case, so it is
                        // ignored.
                        int proprtyType = (typeMultiValueReader["property"] == DBNull.Value) ? 0 : Convert.ToInt32(typeMultiValueReader["property"]);
                        using (System.Data.SQLite.SQLiteCommand multicmd = new System.Data.SQLite.SQLiteCommand("select UID,identifier,label,value from ABMultiValue where record_id=@record_id and property=@property;", this._addressBookConnection))
                        {
                            multicmd.Parameters.AddWithValue("@record_id", contactID);
                            multicmd.Parameters.AddWithValue("@property", proprtyType);
                            using (System.Data.SQLite.SQLiteDataReader multiObjectReader = multicmd.ExecuteReader())
                            {
                                // Each handled property number fills one DOMAIN_ map, and any
                                // number not listed is ignored. Properties 22 and 44 both write
                                // DOMAIN_URL, so for a contact with rows under both, the map from
                                // whichever property is read last is kept.
                                switch (proprtyType)
                                {
                                    //url
                                    case 22:
                                        Dictionary<string, object> urlDic = new Dictionary<string, object>();
                                        Dictionary<string, object> urlItem = null;
                                        int urlIdentifier;
                                        int urlLabel;
                                        string urlvalue;
                                        while (multiObjectReader.Read())
                                        {
                                            urlItem = new Dictionary<string, object>();
                                            urlIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            urlLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            urlvalue = multiObjectReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : multiObjectReader[ITEM_VALUE_KEY].ToString();
                                            // The entry's type comes from the label map. It falls
                                            // back to "other" when the label is NULL (read as 0)
                                            // or has no normalized text.
                                            total_pid = string.Format(sonItemKeyFormat,proprtyType, contactID, urlIdentifier);
                                            urlItem[RECORD_ENTITY_NAME] = DOMAIN_URL;
                                            // contact holds a one-item list with the owner's rowid
                                            // as text. GetModifyDicContent and
                                            // PostAddExtraToContact later replace this list with a
                                            // new owner.
                                            urlItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string urlItemType = null;
                                            if (sonItemType.ContainsKey(urlLabel.ToString()))
                                            {
                                                urlItemType = sonItemType[urlLabel.ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                urlItemType = "other";
                                            }
                                            urlItem[ITEM_TYPE_KEY] = urlItemType;
                                            urlItem[ITEM_VALUE_KEY] = urlvalue;
                                            urlDic[total_pid] = urlItem;
                                        }
                                        contactTotalDic[DOMAIN_URL] = urlDic;
                                        break;
                                    //related name
                                    case 23:
                                        Dictionary<string, object> relateNameDic = new Dictionary<string, object>();
                                        Dictionary<string, object> relateNameItem = null;
                                        int relateNameIdentifier, relateNameLabel;
                                        string relateNamevalue;
                                        while (multiObjectReader.Read())
                                        {
                                            relateNameItem = new Dictionary<string, object>();
                                            relateNameIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            relateNameLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            relateNamevalue = multiObjectReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : multiObjectReader[ITEM_VALUE_KEY].ToString();
                                            total_pid =  string.Format(sonItemKeyFormat,proprtyType, contactID, relateNameIdentifier);
                                            relateNameItem[RECORD_ENTITY_NAME] = DOMAIN_RELATED_NAME;
                                            relateNameItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string relateNameItemType = null;

                                            if (sonItemType.ContainsKey(relateNameLabel.ToString()))
                                            {
                                                relateNameItemType = sonItemType[relateNameLabel.ToString()].ToString().ToLower(); ;
                                            }
                                            else
                                            {
                                                relateNameItemType = "other";
                                            }
                                            relateNameItem[ITEM_TYPE_KEY] = relateNameItemType;
                                            relateNameItem[ITEM_VALUE_KEY] = relateNamevalue;
                                            relateNameDic[total_pid] = relateNameItem;
                                        }
                                        contactTotalDic[DOMAIN_RELATED_NAME] = relateNameDic;
                                        break;
                                    //读取电话信息
                                    case 3:

                                        Dictionary<string, object> phoneNumDic = new Dictionary<string, object>();
                                        Dictionary<string, object> phoneNumItem = null;
                                        int phoneNumIdentifier, phoneNumLabel;
                                        string phoneNumvalue;
                                        while (multiObjectReader.Read())
                                        {
                                            phoneNumItem = new Dictionary<string, object>();
                                            phoneNumIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            phoneNumLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            phoneNumvalue = multiObjectReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : multiObjectReader[ITEM_VALUE_KEY].ToString();
                                            total_pid =  string.Format(sonItemKeyFormat,proprtyType, contactID, phoneNumIdentifier);
                                            phoneNumItem[RECORD_ENTITY_NAME] = DOMAIN_PHONE_NUMBER;
                                            phoneNumItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string phoneNumItemType = "";
                                            if (sonItemType.ContainsKey(phoneNumLabel.ToString()))
                                            {

                                                phoneNumItemType = sonItemType[phoneNumLabel.ToString()].ToString().ToLower();
                                                // A phone label of "iphone" is kept as the display
                                                // label "iPhone", and the type becomes "other". Only
                                                // phone entries get this special case.
                                                if (phoneNumItemType == "iphone")
                                                {
                                                    phoneNumItem[ITEM_LABEL_KEY] = "iPhone";
                                                    phoneNumItemType = "other";
                                                }
                                            }
                                            else
                                            {
                                                phoneNumItemType = "other";
                                            }
                                            phoneNumItem[ITEM_TYPE_KEY] = phoneNumItemType;
                                            phoneNumItem[ITEM_VALUE_KEY] = phoneNumvalue;
                                            phoneNumDic[total_pid] = phoneNumItem;
                                        }
                                        contactTotalDic[DOMAIN_PHONE_NUMBER] = phoneNumDic;
                                        break;
                                    //email
                                    case 4:


                                        Dictionary<string, object> emailDic = new Dictionary<string, object>();
                                        Dictionary<string, object> emailItem = null;
                                        int emailIdentifier, emailLabel;
                                        string emailvalue;
                                        while (multiObjectReader.Read())
                                        {
                                            emailItem = new Dictionary<string, object>();
                                            emailIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            emailLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            emailvalue = multiObjectReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : multiObjectReader[ITEM_VALUE_KEY].ToString();
                                            total_pid = string.Format(sonItemKeyFormat,proprtyType, contactID, emailIdentifier);
                                            emailItem[RECORD_ENTITY_NAME] = DOMAIN_EMAIL_ADDRESS;
                                            emailItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string emailItemType = null;

                                            if (sonItemType.ContainsKey(emailLabel.ToString()))
                                            {
                                                emailItemType = sonItemType[emailLabel.ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                emailItemType = "other";
                                            }
                                            emailItem[ITEM_TYPE_KEY] = emailItemType;
                                            emailItem[ITEM_VALUE_KEY] = emailvalue;
                                            emailDic[total_pid] = emailItem;
                                        }
                                        contactTotalDic[DOMAIN_EMAIL_ADDRESS] = emailDic;
                                        break;
                                    //address
                                    case 5:
                                        Dictionary<string, object> streetAddressDic = new Dictionary<string, object>();
                                        Dictionary<string, object> streetAddressItem = null;
                                        int streetAddressUid, streetAddressIdentifier, streetAddressLabel;

                                        while (multiObjectReader.Read())
                                        {
                                            streetAddressItem = new Dictionary<string, object>();
                                            // Street addresses have no single value. Their parts
                                            // are rows of ABMultiValueEntry whose parent_id is
                                            // this row's UID, and each part is stored under the
                                            // name proptypeItemType gives its key.
                                            streetAddressUid = multiObjectReader["UID"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["UID"]);
                                            streetAddressIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            streetAddressLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            total_pid = string.Format(sonItemKeyFormat,proprtyType, contactID, streetAddressIdentifier);
                                            streetAddressItem[RECORD_ENTITY_NAME] = DOMAIN_STREET_ADDRESS;
                                            streetAddressItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string streetAddressItemType = null;
                                            if (sonItemType.ContainsKey(streetAddressLabel.ToString()))
                                            {
                                                streetAddressItemType = sonItemType[streetAddressLabel.ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                streetAddressItemType = "other";
                                            }
                                            streetAddressItem[ITEM_TYPE_KEY] = streetAddressItemType;
                                            //读取建立街道关系
                                            using (System.Data.SQLite.SQLiteCommand cmdAddress = new System.Data.SQLite.SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                            {
                                                cmdAddress.Parameters.AddWithValue("@parent_id", streetAddressUid);
                                                using (System.Data.SQLite.SQLiteDataReader reader = cmdAddress.ExecuteReader())
                                                {
                                                    while (reader.Read())
                                                    {
                                                        int key = reader["key"] == DBNull.Value ? 0 : Convert.ToInt32(reader["key"]);
                                                        string value = reader[ITEM_VALUE_KEY] == DBNull.Value ? "" : reader[ITEM_VALUE_KEY].ToString();
                                                        // Parts whose key is missing from the entry-key map
                                                        // are dropped, and a later part with the same mapped
                                                        // name overwrites an earlier one.
                                                        if (proptypeItemType.ContainsKey(key.ToString()))
                                                        {
                                                            string address_key = proptypeItemType[key.ToString()].ToString();
                                                            streetAddressItem[address_key] = value;
                                                        }
                                                    }
                                                }
                                            }


                                            streetAddressDic[total_pid] = streetAddressItem;

                                        }
                                        contactTotalDic[DOMAIN_STREET_ADDRESS] = streetAddressDic;
                                        break;
                                    //date
                                    case 12:



                                        Dictionary<string, object> dateDic = new Dictionary<string, object>();
                                        Dictionary<string, object> dateItem = null;
                                        int dateIdentifier, dateLabel;
                                        string datevalue;
                                        while (multiObjectReader.Read())
                                        {
                                            dateItem = new Dictionary<string, object>();
                                            dateIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            dateLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            datevalue = multiObjectReader[ITEM_VALUE_KEY] == DBNull.Value ? "" : multiObjectReader[ITEM_VALUE_KEY].ToString();
                                            total_pid = string.Format(sonItemKeyFormat, proprtyType, contactID, dateIdentifier);
                                            dateItem[RECORD_ENTITY_NAME] = DOMAIN_DATE;
                                            dateItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string dateItemType = null;
                                            if (sonItemType.ContainsKey(dateLabel.ToString()))
                                            {
                                                dateItemType = sonItemType[dateLabel.ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                dateItemType = "other";
                                            }
                                            dateItem[ITEM_TYPE_KEY] = dateItemType;
                                            if (!string.IsNullOrEmpty(datevalue))
                                            {

                                               
                                                double tempvalue=Convert.ToDouble(datevalue);
                                                DateTime tempDate = GarviVo.Parsers.Helpers.GetDateTimeFromTimeStamp(0).AddSeconds(tempvalue);   // a date before the epoch is stored negative
                                                dateItem[ITEM_VALUE_KEY] = tempDate;
                                            }

                                            dateDic[total_pid] = dateItem;
                                        }
                                        contactTotalDic[DOMAIN_DATE] = dateDic;
                                        break;
                                    //im
                                    case 13:
                                        Dictionary<string, object> imDic = new Dictionary<string, object>();
                                        Dictionary<string, object> imItem = null;
                                        int imUid, imIdentifier, imLabel;
                                        while (multiObjectReader.Read())
                                        {

                                            imItem = new Dictionary<string, object>();
                                            imUid = multiObjectReader["UID"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["UID"]);
                                            imIdentifier = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            imLabel = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            total_pid = string.Format(sonItemKeyFormat,  proprtyType, contactID, imIdentifier);
                                            imItem[RECORD_ENTITY_NAME] = DOMAIN_IM;
                                            imItem[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string imItemType = null;
                                            // IM labels are looked up one below the stored label
                                            // id: a label of 5 reads the type stored for rowid 4.
                                            // A NULL label, read as 0, looks up -1 and falls back
                                            // to "other".
                                            if (sonItemType.ContainsKey((imLabel - 1).ToString()))
                                            {
                                                imItemType = sonItemType[(imLabel - 1).ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                imItemType = "other";
                                            }
                                            imItem[ITEM_TYPE_KEY] = imItemType;
                                            // IM entries, like addresses, take their fields from
                                            // ABMultiValueEntry rows under this row's UID, for
                                            // example service and user once the key names are
                                            // normalized.
                                            using (System.Data.SQLite.SQLiteCommand cmdURL = new System.Data.SQLite.SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                            {
                                                cmdURL.Parameters.AddWithValue("@parent_id", imUid);
                                                using (System.Data.SQLite.SQLiteDataReader reader = cmdURL.ExecuteReader())
                                                {
                                                    while (reader.Read())
                                                    {
                                                        int key = reader["key"] == DBNull.Value ? 0 : Convert.ToInt32(reader["key"]);
                                                        string value = reader[ITEM_VALUE_KEY] == DBNull.Value ? "" : reader[ITEM_VALUE_KEY].ToString();
                                                        if (proptypeItemType.ContainsKey(key.ToString()))
                                                        {
                                                            string urlKey =proptypeItemType[key.ToString()].ToString();
                                                            imItem[urlKey] = value;
                                                        }
                                                    }
                                                }
                                            }
                                            imDic[total_pid] = imItem;
                                        }
                                        contactTotalDic[DOMAIN_IM] = imDic;
                                        break;
                                    //url
                                    case 44:
                                        Dictionary<string, object> urlDic2 = new Dictionary<string, object>();
                                        Dictionary<string, object> urlItem2 = null;
                                        int urlUid, urlIdentifier1, urlLabel1;
                                        while (multiObjectReader.Read())
                                        {
                                            urlItem2 = new Dictionary<string, object>();
                                            // This URL variant reads sub-fields from
                                            // ABMultiValueEntry instead of the value column. Its
                                            // entries therefore carry no value key unless a mapped
                                            // sub-field is named value.
                                            urlUid = multiObjectReader["UID"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["UID"]);
                                            urlIdentifier1 = multiObjectReader["identifier"] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader["identifier"]);
                                            urlLabel1 = multiObjectReader[ITEM_LABEL_KEY] == DBNull.Value ? 0 : Convert.ToInt32(multiObjectReader[ITEM_LABEL_KEY]);
                                            total_pid = string.Format(sonItemKeyFormat, proprtyType, contactID, urlIdentifier1);
                                            urlItem2[RECORD_ENTITY_NAME] = DOMAIN_URL;
                                            urlItem2[ITEM_CONTACT_KEY] = new List<object> { contactID.ToString() };
                                            string urlItemType2 = null;
                                            if (sonItemType.ContainsKey(urlLabel1.ToString()))
                                            {
                                                urlItemType2 = sonItemType[urlLabel1.ToString()].ToString().ToLower();
                                            }
                                            else
                                            {
                                                urlItemType2 = "other";
                                            }
                                            urlItem2[ITEM_TYPE_KEY] = urlItemType2;
                                            using (System.Data.SQLite.SQLiteCommand cmdURL = new System.Data.SQLite.SQLiteCommand("select key,value from ABMultiValueEntry where parent_id=@parent_id", _addressBookConnection))
                                            {
                                                cmdURL.Parameters.AddWithValue("@parent_id", urlUid);
                                                using (System.Data.SQLite.SQLiteDataReader reader = cmdURL.ExecuteReader())
                                                {
                                                    while (reader.Read())
                                                    {
                                                        int key = reader["key"] == DBNull.Value ? 0 : Convert.ToInt32(reader["key"]);
                                                        string value = reader[ITEM_VALUE_KEY] == DBNull.Value ? "" : reader[ITEM_VALUE_KEY].ToString();
                                                        if (proptypeItemType.ContainsKey(key.ToString()))
                                                        {
                                                            string urlKey = proptypeItemType[key.ToString()].ToString();
                                                            urlItem2[urlKey] = value;
                                                        }
                                                    }
                                                }
                                            }
                                            urlDic2[total_pid] = urlItem2;
                                        }
                                        contactTotalDic[DOMAIN_URL] = urlDic2;
                                        break;
                                    default: break;
                                }
                            }
                        }
                    }
                }
                // The return sits inside the outer using block and runs after every property has
                // been handled. The command and reader are disposed on the way out.
                return contactTotalDic;
            }

        }


        #endregion
        #region 获取联系人识别信息
        /// <summary>
        /// 读取全部联系人的基本信息
        /// </summary>
        public Dictionary<string, object> QueryAllPersionBaseInfoFromSqlite()
        {
            // Reads only the DOMAIN_CONTACT part of each person, including the image. It adds
            // records to AllPersionDicFromSqlite without clearing the map first, and the returned
            // map shares the same record objects. Once this has run, QueryRedundancyItemInContact
            // finds a non-empty map and skips the full reload. Base records hold nothing it
            // compares, so it then finds no repeats.
            Dictionary<string, object> ContactBaseInfo = new Dictionary<string, object>();
            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select ROWID from ABPerson;", _addressBookConnection))
            {
                using (System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        int rowid = reader.GetInt32(0);
                        AllPersionDicFromSqlite[rowid.ToString()] = QueryContact(rowid);
                        ContactBaseInfo[rowid.ToString()] = AllPersionDicFromSqlite[rowid.ToString()];
                    }
                }
            }
            return ContactBaseInfo;
        }
        #endregion
        #region 读取联系人基本信息
        /// <summary>
        /// Returns {DOMAIN_CONTACT: fields} for one ABPerson row. The map is empty when the row
        /// does not exist or the connection is not open. Only non-empty columns become fields, so a
        /// missing key means the column was NULL or empty text.
        /// </summary>
        private Dictionary<string, object> QueryContact(int contactID)
        {
            Dictionary<string, object> contactInfo = new Dictionary<string, object>();
            if (this._addressBookConnection.State == System.Data.ConnectionState.Open)
            {
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("select ROWID,First,Last,Middle,FirstPhonetic,MiddlePhonetic,LastPhonetic,Organization,Department,Note,Kind,Birthday,JobTitle,Nickname,Prefix,Suffix from ABPerson where ROWID=@rowid;", this._addressBookConnection))
                {
                    cmd.Parameters.AddWithValue("@rowid", contactID);
                    using (System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        Dictionary<string, object> contact =null;
                        while (reader.Read())
                        {
                            contact = new Dictionary<string, object>();
                            contact[RECORD_ENTITY_NAME] = DOMAIN_CONTACT;
                            // Column 1 (First) is stored as first name and column 2 (Last) as last
                            // name, whatever the local variable names suggest. Columns 5
                            // (MiddlePhonetic) and 10 (Kind) are selected but never stored.
                            string display_as_company = reader.IsDBNull(1) ? "" : reader.GetString(1);
                            if (!string.IsNullOrEmpty(display_as_company))
                            {
                                contact[RECORD_FIRST_NAME] = display_as_company;
                            }
                            string first = reader.IsDBNull(2) ? "" : reader.GetString(2);
                            if (!string.IsNullOrEmpty(first))
                            {
                                contact[RECORD_LAST_NAME] = first;
                            }
                            string middle = reader.IsDBNull(3) ? "" : reader.GetString(3);
                            if (!string.IsNullOrEmpty(middle))
                            {
                                contact[RECORD_MIDDLE_NAME] = middle;
                            }
                            string firstPhonetic = reader.IsDBNull(4) ? "" : reader.GetString(4);
                            if (!string.IsNullOrEmpty(firstPhonetic))
                            {
                                contact[RECORD_FIRST_NAME_YOMI] = firstPhonetic;
                            }
                            string lastPhonetic = reader.IsDBNull(6) ? "" : reader.GetString(6);
                            if (!string.IsNullOrEmpty(lastPhonetic))
                            {
                                contact[RECORD_LAST_NAME_YOMI] = lastPhonetic;
                            }
                            string organization = reader.IsDBNull(7) ? "" : reader.GetString(7);
                            if (!string.IsNullOrEmpty(organization))
                            {
                                contact[RECORD_COMPANY_NAME] = organization;
                            }
                            string department = reader.IsDBNull(8) ? "" : reader.GetString(8);
                            if (!string.IsNullOrEmpty(department))
                            {
                                contact[RECORD_DEPARTMENT] = department;
                            }
                            string note = reader.IsDBNull(9) ? "" : reader.GetString(9);
                            if (!string.IsNullOrEmpty(note))
                            {
                                contact[RECORD_NOTES] = note;
                            }
                            // Birthday text is parsed as a number of seconds and added to the
                            // DateTime for timestamp 0. Example: "3600" gives one hour after that
                            // instant.
                            string birthday = reader.IsDBNull(11) ? "" : reader.GetString(11);
                            if (!string.IsNullOrEmpty(birthday))
                            {
                                double tempvalue = Convert.ToDouble(birthday);
                                DateTime tempDate = GarviVo.Parsers.Helpers.GetDateTimeFromTimeStamp(0).AddSeconds(tempvalue);   // a date before the epoch is stored negative
                                contact[RECORD_BIRTHDAY] = tempDate;
                            }
                            string jobTitle = reader.IsDBNull(12) ? "" : reader.GetString(12);
                            if (!string.IsNullOrEmpty(jobTitle))
                            {
                                contact[RECORD_JOB_NAME] = jobTitle;
                            }
                            string nickname = reader.IsDBNull(13) ? "" : reader.GetString(13);
                            if (!string.IsNullOrEmpty(nickname))
                            {
                                contact[RECORD_NICK_NAME] = nickname;
                            }
                            // Column 14 (Prefix) is stored under the title field.
                            string title = reader.IsDBNull(14) ? "" : reader.GetString(14);
                            if (!string.IsNullOrEmpty(title))
                            {
                                contact[RECORD_TITLE] = title;
                            }
                            string suffix = reader.IsDBNull(15) ? "" : reader.GetString(15);
                            if (!string.IsNullOrEmpty(suffix))
                            {
                                contact[RECORD_SUFFIX] = suffix;
                            }

                            contactInfo[DOMAIN_CONTACT] = contact;
                        }
                    }

                }
            }
            // The image is fetched only when a contact row was found and no image field is set
            // yet.
            if (contactInfo != null && contactInfo.ContainsKey(DOMAIN_CONTACT))
            {
                Dictionary<string, object> contactMap = contactInfo[DOMAIN_CONTACT] as Dictionary<string, object>;
                if (contactMap != null)
                {

                    if (!contactMap.ContainsKey(RECORD_IMAGE))
                    {
                        Object imageObj = GetContactImage(contactID);
                        if (imageObj != null)
                        {
                            contactMap.Add(RECORD_IMAGE, imageObj);
                        }
                    }
                }
            }
            return contactInfo;
        }
        #endregion
        #region 读取联系人头像
        /// <summary>
        /// Returns the first data value in ABFullSizeImage for the contact. It returns null when
        /// the images database is missing or not open, and ExecuteScalar also gives null when no
        /// row matches.
        /// </summary>
        private object GetContactImage(int ContactRowID)
        {
            object imageData = null;
            if (_addressBookImagesConnection != null && _addressBookImagesConnection.State == System.Data.ConnectionState.Open)
            {
                using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand("SELECT data FROM ABFullSizeImage WHERE record_id=@record_id", _addressBookImagesConnection))
                {
                    cmd.Parameters.AddWithValue("@record_id", ContactRowID);
                    imageData = cmd.ExecuteScalar();
                }
            }
            return imageData;
        }
        #endregion
        #endregion


        #region 相似联系人
        /// <summary>
        /// Refreshes AllPersionDic over a new sync session, then groups contacts around each
        /// leading contact in three passes: same full name, a shared phone value, and a shared
        /// email value. A matched contact joins usedContact and is never compared again or made a
        /// leader. The leader itself is not added to usedContact, so a later leader can still match
        /// it. Only leaders with at least one match go into SimilarDic.
        /// </summary>
        public void QueryImilarContact()
        {
            if (_similarDic.Keys.Count() > 0)
            {
                _similarDic.Clear();
            }
            // The order matters: QueryAllContact sends through mobieSync, so the session has to be
            // open around it and is closed straight after.
            this.OpenMobileSync();
            this.QueryAllContact();
            this.CloseMobileSync();
            //--第一步 
            //先找出联系人相似项
            //将用过的联系人放入这个列表
            List<string> usedContact = new List<string>();
            if (AllPersionDic != null && AllPersionDic.Keys.Count() > 0)
            {


                foreach (KeyValuePair<string, object> val1 in AllPersionDic)
                {
                    if (!usedContact.Contains(val1.Key))
                    {
                        Dictionary<string, object> val1_value = (Dictionary<string, object>)val1.Value;
                        Dictionary<string, object> sonlist = new Dictionary<string, object>();
                        if (val1_value.ContainsKey(DOMAIN_CONTACT))
                        {
                            Dictionary<string, object> domainContact_val1 = (Dictionary<string, object>)val1_value[DOMAIN_CONTACT];
                            string domainContactFirstName_val1 = null;
                            string domainContactLastName_val1 = null;
                            string domainContactMidName_val1 = null;
                            // A missing name part counts as an empty string. Two contacts with no
                            // first, middle or last name therefore compare as having the same
                            // name.
                            if (domainContact_val1.ContainsKey(RECORD_FIRST_NAME))
                            {
                                domainContactFirstName_val1 = domainContact_val1[RECORD_FIRST_NAME].ToString();
                            }
                            else
                            {
                                domainContactFirstName_val1 = "";
                            }
                            if (domainContact_val1.ContainsKey(RECORD_LAST_NAME))
                            {
                                domainContactLastName_val1 = domainContact_val1[RECORD_LAST_NAME].ToString();
                            }
                            else
                            {
                                domainContactLastName_val1 = "";
                            }
                            if (domainContact_val1.ContainsKey(RECORD_MIDDLE_NAME))
                            {
                                domainContactMidName_val1 = domainContact_val1[RECORD_MIDDLE_NAME].ToString();
                            }
                            else
                            {
                                domainContactMidName_val1 = "";
                            }
                            // The inner loop scans every contact again, so the name pass alone
                            // makes about n×n comparisons for n contacts.
                            foreach (KeyValuePair<string, object> val2 in AllPersionDic)
                            {
                                if (!val2.Key.Equals(val1.Key))
                                {
                                    if (!usedContact.Contains(val2.Key))
                                    {
                                        Dictionary<string, object> val2_value = (Dictionary<string, object>)val2.Value;
                                        if (val2_value.ContainsKey(DOMAIN_CONTACT))
                                        {

                                            Dictionary<string, object> domainContact_val2 = (Dictionary<string, object>)val2_value[DOMAIN_CONTACT];
                                            string domainContactFirstName_val2 = null;
                                            string domainContactLastName_val2 = null;
                                            string domainContactMidName_val2 = null;
                                            if (domainContact_val2.ContainsKey(RECORD_FIRST_NAME))
                                            {
                                                domainContactFirstName_val2 = domainContact_val2[RECORD_FIRST_NAME].ToString();
                                            }
                                            else
                                            {
                                                domainContactFirstName_val2 = "";
                                            }
                                            if (domainContact_val2.ContainsKey(RECORD_LAST_NAME))
                                            {
                                                domainContactLastName_val2 = domainContact_val2[RECORD_LAST_NAME].ToString();
                                            }
                                            else
                                            {
                                                domainContactLastName_val2 = "";
                                            }
                                            if (domainContact_val2.ContainsKey(RECORD_MIDDLE_NAME))
                                            {
                                                domainContactMidName_val2 = domainContact_val2[RECORD_MIDDLE_NAME].ToString();
                                            }
                                            else
                                            {
                                                domainContactMidName_val2 = "";
                                            }
                                            // Exact, case-sensitive match on all three parts.
                                            // Example: "Ann"/""/"Lee" equals "Ann"/""/"Lee" but
                                            // not "ann"/""/"Lee".
                                            if (
                                                domainContactFirstName_val1.Equals(domainContactFirstName_val2) &&
                                                domainContactMidName_val1.Equals(domainContactMidName_val2) &&
                                                    domainContactLastName_val1.Equals(domainContactLastName_val2)
                                                )
                                            {
                                                if (!usedContact.Contains(val2.Key))
                                                {
                                                    usedContact.Add(val2.Key);
                                                }
                                                // sonlist maps each matched contact to the domain
                                                // that linked it. For the name pass, that entry
                                                // holds the three name parts.
                                                if (sonlist.ContainsKey(val2.Key))
                                                {
                                                    Dictionary<string, object> sonitems = (Dictionary<string, object>)sonlist[val2.Key];
                                                    Dictionary<string, object> domainSonContact_val = new Dictionary<string, object>();
                                                    domainSonContact_val[RECORD_FIRST_NAME] = domainContactFirstName_val2;
                                                    domainSonContact_val[RECORD_LAST_NAME] = domainContactLastName_val2;
                                                    domainSonContact_val[RECORD_MIDDLE_NAME] = domainContactMidName_val2;
                                                    sonitems[DOMAIN_CONTACT] = domainSonContact_val;


                                                }
                                                else
                                                {
                                                    Dictionary<string, object> val2item = new Dictionary<string, object>();
                                                    Dictionary<string, object> domainSonContact_val = new Dictionary<string, object>();
                                                    domainSonContact_val[RECORD_FIRST_NAME] = domainContactFirstName_val2;
                                                    domainSonContact_val[RECORD_LAST_NAME] = domainContactLastName_val2;
                                                    domainSonContact_val[RECORD_MIDDLE_NAME] = domainContactMidName_val2;
                                                    val2item[DOMAIN_CONTACT] = domainSonContact_val;
                                                    sonlist[val2.Key] = val2item;
                                                }
                                            }

                                        }
                                    }

                                }
                            }
                        }
                        // Phone pass: every phone value of the leader is compared with every phone
                        // value of each unused contact by exact string equality. For example, "555
                        // 1234" and "5551234" do not match.
                        if (val1_value.ContainsKey(DOMAIN_PHONE_NUMBER))
                        {
                            Dictionary<string, object> domainPhone_val1 = (Dictionary<string, object>)val1_value[DOMAIN_PHONE_NUMBER];
                            foreach (KeyValuePair<string, object> phoneItem_item1 in domainPhone_val1)
                            {
                                Dictionary<string, object> phoneItem_val1 = (Dictionary<string, object>)phoneItem_item1.Value;
                                if (phoneItem_val1.ContainsKey(ITEM_VALUE_KEY))
                                {
                                    string phoneItem_value1 = phoneItem_val1[ITEM_VALUE_KEY].ToString();

                                    foreach (KeyValuePair<string, object> val2 in AllPersionDic)
                                    {
                                        if (!val2.Key.Equals(val1.Key))
                                        {
                                            // Contacts already matched by name are in usedContact
                                            // and are skipped here. Each matched contact therefore
                                            // normally records only the first pass that linked it.
                                            // The ContainsKey branch below is reached only when
                                            // one contact holds the same matching value twice.
                                            if (!usedContact.Contains(val2.Key))
                                            {
                                                Dictionary<string, object> val2_value = (Dictionary<string, object>)val2.Value;
                                                if (val2_value.ContainsKey(DOMAIN_PHONE_NUMBER))
                                                {
                                                    Dictionary<string, object> domainPhone_val2 = (Dictionary<string, object>)val2_value[DOMAIN_PHONE_NUMBER];
                                                    foreach (KeyValuePair<string, object> phonePersionItem_item2 in domainPhone_val2)
                                                    {
                                                        Dictionary<string, object> phoneItem_val2 = (Dictionary<string, object>)phonePersionItem_item2.Value;
                                                        if (phoneItem_val2.ContainsKey(ITEM_VALUE_KEY))
                                                        {

                                                            string phoneItem_value2 = phoneItem_val2[ITEM_VALUE_KEY].ToString();

                                                            if (phoneItem_value1.Equals(phoneItem_value2))
                                                            {
                                                                if (!usedContact.Contains(val2.Key))
                                                                {
                                                                    usedContact.Add(val2.Key);
                                                                }
                                                                if (sonlist.ContainsKey(val2.Key))
                                                                {
                                                                    Dictionary<string, object> sonitems = (Dictionary<string, object>)sonlist[val2.Key];
                                                                    Dictionary<string, object> domainSon = new Dictionary<string, object>();
                                                                    domainSon[ITEM_VALUE_KEY] = phoneItem_value1;
                                                                    sonitems[DOMAIN_PHONE_NUMBER] = domainSon;


                                                                }
                                                                else
                                                                {
                                                                    Dictionary<string, object> val2item = new Dictionary<string, object>();
                                                                    Dictionary<string, object> domainSon = new Dictionary<string, object>();
                                                                    domainSon[ITEM_VALUE_KEY] = phoneItem_value1;
                                                                    val2item[DOMAIN_PHONE_NUMBER] = domainSon;
                                                                    sonlist[val2.Key] = val2item;
                                                                }
                                                            }

                                                        }
                                                    }
                                                }
                                            }

                                        }
                                    }
                                }
                            }

                        }
                        // Email pass, with the same rules as the phone pass: exact equality, and
                        // contacts already used are skipped.
                        if (val1_value.ContainsKey(DOMAIN_EMAIL_ADDRESS))
                        {
                            Dictionary<string, object> domainEmail_val1 = (Dictionary<string, object>)val1_value[DOMAIN_EMAIL_ADDRESS];
                            foreach (KeyValuePair<string, object> domainPersionItem_item1 in domainEmail_val1)
                            {
                                Dictionary<string, object> domainEmailItem_val1 = (Dictionary<string, object>)domainPersionItem_item1.Value;
                                if (domainEmailItem_val1.ContainsKey(ITEM_VALUE_KEY))
                                {
                                    string email_value1 = domainEmailItem_val1[ITEM_VALUE_KEY].ToString();

                                    foreach (KeyValuePair<string, object> val2 in AllPersionDic)
                                    {
                                        if (!val2.Key.Equals(val1.Key))
                                        {
                                            if (!usedContact.Contains(val2.Key))
                                            {

                                                Dictionary<string, object> val2_value = (Dictionary<string, object>)val2.Value;
                                                if (val2_value.ContainsKey(DOMAIN_EMAIL_ADDRESS))
                                                {
                                                    Dictionary<string, object> domainEmail_val2 = (Dictionary<string, object>)val2_value[DOMAIN_EMAIL_ADDRESS];
                                                    foreach (KeyValuePair<string, object> domainPersionItem_item2 in domainEmail_val2)
                                                    {
                                                        Dictionary<string, object> domainEmailItem_val2 = (Dictionary<string, object>)domainPersionItem_item2.Value;
                                                        if (domainEmailItem_val2.ContainsKey(ITEM_VALUE_KEY))
                                                        {
                                                            string email_value2 = domainEmailItem_val2[ITEM_VALUE_KEY].ToString();
                                                            if (email_value1.Equals(email_value2))
                                                            {
                                                                if (!usedContact.Contains(val2.Key))
                                                                {
                                                                    usedContact.Add(val2.Key);
                                                                }
                                                                if (sonlist.ContainsKey(val2.Key))
                                                                {
                                                                    Dictionary<string, object> sonitems = (Dictionary<string, object>)sonlist[val2.Key];
                                                                    Dictionary<string, object> domainSon = new Dictionary<string, object>();
                                                                    domainSon[ITEM_VALUE_KEY] = email_value1;
                                                                    sonitems[DOMAIN_EMAIL_ADDRESS] = domainSon;


                                                                }
                                                                else
                                                                {
                                                                    Dictionary<string, object> val2item = new Dictionary<string, object>();
                                                                    Dictionary<string, object> domainSon = new Dictionary<string, object>();
                                                                    domainSon[ITEM_VALUE_KEY] = email_value1;
                                                                    val2item[DOMAIN_EMAIL_ADDRESS] = domainSon;
                                                                    sonlist[val2.Key] = val2item;
                                                                }

                                                            }
                                                        }

                                                    }

                                                }

                                            }

                                        }
                                    }
                                }
                            }

                        }
                        // A leader with no matches is left out of SimilarDic, so every stored
                        // group has at least one member.
                        if (sonlist != null && sonlist.Keys.Count() > 0)
                        {

                            this.SimilarDic[val1.Key] = sonlist;
                        }
                    }
                }
            }
        }
        #endregion

        #region 重复联系人信息
        /// <summary>
        /// Looks for repeated entries inside each SQLite contact, not across contacts. Within every
        /// domain except DOMAIN_CONTACT, each entry is compared with its siblings by a domain test:
        /// IM service and user, six address parts, URL service, user and value, or otherwise value.
        /// Every entry gets the list of entries equal to it, so a duplicate appears on both sides.
        /// Example: phones A and B both "123" give {A: [B], B: [A]}.
        /// </summary>
        public void QueryRedundancyItemInContact()
        {
            if (RedundancyDic.Keys.Count() > 0)
            {
                RedundancyDic.Clear();
            }
            // The SQLite map is loaded only when it is empty. A map filled earlier, even one
            // holding base info only, is used as it stands.
            if (AllPersionDicFromSqlite.Keys.Count() == 0)
            {
                this.QueryAllPersionFromSqlite();
            }
            if (AllPersionDicFromSqlite != null && AllPersionDicFromSqlite.Keys.Count() > 0)
            {
                foreach (KeyValuePair<string, object> contactPersion in AllPersionDicFromSqlite)
                {
                    //每个人的信息, 包括基本信息,和其余信息
                    Dictionary<string, object> contactTotalInfo = (Dictionary<string, object>)contactPersion.Value;
                    Dictionary<string, object> containerDic = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> contactTotalInfoItem in contactTotalInfo)
                    {
                        // Base contact fields are never checked for repeats.
                        if (contactTotalInfoItem.Key == DOMAIN_CONTACT)
                        {
                            continue;
                        }
                        else if (contactTotalInfoItem.Key == DOMAIN_IM)
                        {
                            //先定义一个存储类
                            Dictionary<string, object> personItem = (Dictionary<string, object>)contactTotalInfoItem.Value;
                            Dictionary<string, object> sameItemContainer = new Dictionary<string, object>();
                            //比较数据
                            foreach (KeyValuePair<string, object> item in personItem)
                            {
                                // CompareIM receives the whole IM map and one key, and returns the
                                // other keys whose service and user are equal to that entry's.
                                List<object> repeatList = CompareIM(item.Key, personItem);
                                if (repeatList != null && repeatList.Count() > 0)
                                {
                                    sameItemContainer[item.Key] = repeatList;
                                }

                            }
                            //如果存储类里有数据则存储下来
                            if (sameItemContainer != null && sameItemContainer.Keys.Count() > 0)
                            {
                                containerDic[contactTotalInfoItem.Key] = sameItemContainer;
                            }
                        }
                        else if (contactTotalInfoItem.Key == DOMAIN_STREET_ADDRESS)
                        {
                            //先定义一个存储类
                            Dictionary<string, object> personItem = (Dictionary<string, object>)contactTotalInfoItem.Value;
                            Dictionary<string, object> sameItemContainer = new Dictionary<string, object>();
                            //比较数据
                            foreach (KeyValuePair<string, object> item in personItem)
                            {
                                List<object> repeatList = CompareStreetAddress(item.Key, personItem);
                                if (repeatList != null && repeatList.Count() > 0)
                                {
                                    sameItemContainer[item.Key] = repeatList;
                                }
                            }
                            //如果存储类里有数据则存储下来
                            if (sameItemContainer != null && sameItemContainer.Keys.Count() > 0)
                            {
                                containerDic[contactTotalInfoItem.Key] = sameItemContainer;
                            }
                        }
                        else if (contactTotalInfoItem.Key == DOMAIN_URL)
                        {
                            //先定义一个存储类
                            Dictionary<string, object> personItem = (Dictionary<string, object>)contactTotalInfoItem.Value;
                            Dictionary<string, object> sameItemContainer = new Dictionary<string, object>();
                            //比较数据
                            foreach (KeyValuePair<string, object> item in personItem)
                            {
                                List<object> repeatList = CompareURL(item.Key, personItem);
                                if (repeatList != null && repeatList.Count() > 0)
                                {
                                    sameItemContainer[item.Key] = repeatList;
                                }
                            }
                            //如果存储类里有数据则存储下来
                            if (sameItemContainer != null && sameItemContainer.Keys.Count() > 0)
                            {
                                containerDic[contactTotalInfoItem.Key] = sameItemContainer;
                            }
                        }
                        else
                        {
                            //先定义一个存储类
                            Dictionary<string, object> personItem = (Dictionary<string, object>)contactTotalInfoItem.Value;
                            Dictionary<string, object> sameItemContainer = new Dictionary<string, object>();
                            //比较数据
                            foreach (KeyValuePair<string, object> item in personItem)
                            {
                                List<object> repeatList = CompareDomain(item.Key, personItem);
                                if (repeatList != null && repeatList.Count() > 0)
                                {
                                    sameItemContainer[item.Key] = repeatList;
                                }
                            }
                            //如果存储类里有数据则存储下来
                            if (sameItemContainer != null && sameItemContainer.Keys.Count() > 0)
                            {
                                containerDic[contactTotalInfoItem.Key] = sameItemContainer;
                            }
                        }
                    }
                    //如果存储类里有数据则存储下来
                    if (containerDic != null && containerDic.Keys.Count() > 0)
                    {
                        RedundancyDic[contactPersion.Key] = containerDic;
                    }
                }
            }

        }
        #endregion
        #region 合并联系人
        /// <summary>
        /// Merges the contacts keyed in imilarContact into mainContactKey on the device. The stages
        /// run in order, and each runs only if the previous one succeeded: clear repeats in every
        /// similar contact, clear the main contact, merge the data into the main record, write it
        /// back, delete the similar contacts. Exceptions are logged and end the merge with false.
        /// Every key in imilarContact is deleted in the last stage, so the map must not include
        /// mainContactKey.
        /// </summary>
        public bool mergerContact(Dictionary<string, object> imilarContact, string mainContactKey)
        {
            bool result = false;
            if (AllPersionDic != null && AllPersionDic.ContainsKey(mainContactKey))
            {
                List<object> usedKeyList = null;
                if (imilarContact != null && imilarContact.Keys.Count() > 0)
                {
                    // The keys are copied once, so the same list drives both the clearing stage
                    // and the final deletion.
                    usedKeyList = imilarContact.Keys.ToList<object>();

                    try
                    {
                        // ClearContact opens and closes its own session for each contact it
                        // rewrites.
                        foreach (string usedId in usedKeyList)
                        {
                            ClearContact(usedId);
                        }
                        result = true;

                    }
                    catch (Exception e)
                    {

                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                        result = false;
                    }
                    if (result)
                    {
                        try
                        {
                            //将mainConatct清理一下
                            ClearContact(mainContactKey);
                            result = true;
                        }
                        catch (Exception e)
                        {

                            ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                            result = false;
                        }
                        if (result)
                        {
                            //为主联人添加数据
                            Dictionary<string, object> modifyPara = new Dictionary<string, object>();
                            // GetModifyDicContent changes the main record inside AllPersionDic and
                            // returns that same object. It is passed as both the new and the
                            // original data, so ModifyContact compares the record with itself.
                            Dictionary<string, object> modifyDicContent = GetModifyDicContent(imilarContact, mainContactKey);
                            modifyPara[mainContactKey] = modifyDicContent;
                            // Any running session is stopped so that ModifyContact performs its
                            // handshake on a fresh one.
                            if (IsValid)
                            {
                                this.CloseMobileSync();
                            }
                            this.OpenMobileSync();
                            try
                            {
                                this.ModifyContact(modifyPara, modifyDicContent);
                                result = true;
                            }
                            catch (Exception e)
                            {

                                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                result = false;
                            }
                            if (IsValid)
                            {
                                this.CloseMobileSync();
                            }
                            if (result)
                            {
                                this.OpenMobileSync();
                                try
                                {
                                    // Deletion also gets a new session. The similar contacts' keys
                                    // are sent as record ids through PostDelData.
                                    this.DelContract(usedKeyList);
                                    result = true;
                                }
                                catch (Exception e)
                                {

                                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", e.StackTrace, e.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                                    result = false;
                                }
                               
                                if (IsValid)
                                {
                                    this.CloseMobileSync();
                                }
                            }



                        }
                    }
                }


            }

            return result;

        }
        #endregion
        #region 清理联系人
        /// <summary>
        /// Removes one contact's repeated entries and rewrites the contact on the device. It looks
        /// the contact up in RedundancyDic under the key it has in AllPersionDic, and nothing is
        /// sent if there is no entry. RedundancyDic is rebuilt here only if the property has been
        /// set to null.
        /// </summary>
        public void ClearContact(string contactKey)
        {
            if (AllPersionDic != null && AllPersionDic.ContainsKey(contactKey))
            {
                //创建一个修改联系人的参数
                Dictionary<string, object> modifyPara = new Dictionary<string, object>();
                Dictionary<string, object> itemRepeatList = null;
                if (this.RedundancyDic == null)
                {
                    this.QueryRedundancyItemInContact();
                }

                if (RedundancyDic != null)
                {
                    List<object> repeatContactList = RedundancyDic.Keys.ToList<object>();
                    if (repeatContactList.Contains(contactKey))
                    {
                        itemRepeatList = (Dictionary<string, object>)this.RedundancyDic[contactKey];
                    }
                }

                if (itemRepeatList != null)
                {
                    // contactInfo is the live record inside AllPersionDic, so the clearing below
                    // changes that record as well.
                    Dictionary<string, object> contactInfo = (Dictionary<string, object>)this.AllPersionDic[contactKey];

                    //删除一样的数据
                    foreach (KeyValuePair<string, object> items in itemRepeatList)
                    {
                        List<object> itemDeleteKey = new List<object>();
                        Dictionary<string, object> repeatContact = (Dictionary<string, object>)items.Value;

                        if (contactInfo.ContainsKey(items.Key))
                        {
                            Dictionary<string, object> targetContact = (Dictionary<string, object>)contactInfo[items.Key];
                            List<object> needDelete = repeatContact.Keys.ToList<object>();
                            foreach (string setKey in needDelete)
                            {
                                if (repeatContact.ContainsKey(setKey))
                                {
                                    List<object> deleteList = (List<object>)repeatContact[setKey];
                                    if (targetContact.ContainsKey(setKey))
                                    {
                                        foreach (string removeItemKey in deleteList)
                                        {
                                            if (!itemDeleteKey.Contains(removeItemKey) && targetContact.ContainsKey(removeItemKey))
                                            {
                                                Dictionary<string, object> removeItem = (Dictionary<string, object>)targetContact[removeItemKey];
                                                // The entry is emptied, not removed.
                                                // PostModifyMessageToDevice later leaves out empty
                                                // entries, so they are dropped from what is sent.
                                                removeItem.Clear();
                                                repeatContact.Remove(removeItemKey);
                                                itemDeleteKey.Add(removeItemKey);
                                            }
                                        }
                                    }
                                }
                            }

                        }

                    }

                    // The record is sent as both the new and the original data, so ModifyContact
                    // resends every remaining field and entry of it.
                    modifyPara[contactKey] = contactInfo;
                    if (IsValid)
                    {
                        this.CloseMobileSync();
                    }
                    this.OpenMobileSync();
                    this.ModifyContact(modifyPara, contactInfo);
                    if (IsValid)
                    {
                        this.CloseMobileSync();
                    }
                }

            }
        }
        #endregion
        #region 获取合并中用到的修改数据
        //modifyDicContent
        public Dictionary<string, object> GetModifyDicContent(Dictionary<string, object> imilarContact, string mainContactKey)
        {

            // Merges every contact in imilarContact into the main record in AllPersionDic,
            // changing that record in place and returning it. Base fields are copied only where
            // the main record lacks the key. Domains the main lacks are copied whole under new
            // keys. For domains both have, only entries that CheckItemInMainDomian does not find
            // in the main are added, with a clashing type renamed "other".
            Dictionary<string, object> MainContactFull = (Dictionary<string, object>)this.AllPersionDic[mainContactKey];


            foreach (KeyValuePair<string, object> item in imilarContact)
            {
                Dictionary<string, object> SonContactFull = (Dictionary<string, object>)this.AllPersionDic[item.Key];
                foreach (KeyValuePair<string, object> sonItem in SonContactFull)
                {
                    //basic domain
                    if (sonItem.Key == DOMAIN_CONTACT)
                    {
                        Dictionary<string, object> mianContactBaseInfo = (Dictionary<string, object>)MainContactFull[sonItem.Key];
                        Dictionary<string, object> sonContactBaseInfo = (Dictionary<string, object>)SonContactFull[sonItem.Key];
                        foreach (string contactBaseInfo_key in sonContactBaseInfo.Keys)
                        {
                            if (!mianContactBaseInfo.ContainsKey(contactBaseInfo_key))
                            {
                                mianContactBaseInfo[contactBaseInfo_key] = sonContactBaseInfo[contactBaseInfo_key];
                            }
                        }

                    }
                    else
                    {
                        //other domain
                        int tag = 0;
                        int maxNum = 0;
                        string sonItemKeyFormat = "{0}/{1}/{2}";
                        if (!MainContactFull.ContainsKey(sonItem.Key))
                        {
                            Dictionary<string, object> domaminItem = new Dictionary<string, object>();
                            Dictionary<string, object> domaminContents = (Dictionary<string, object>)SonContactFull[sonItem.Key];
                            string maxKey = "";
                            foreach (KeyValuePair<string, object> domaminItem1 in domaminContents)
                            {
                                Dictionary<string, object> domaminContent = new Dictionary<string, object>();
                                Dictionary<string, object> domaminContentSon = (Dictionary<string, object>)domaminItem1.Value;

                                // Copying a domain the main contact lacks: keys become
                                // "maxNum/main/tag", counting from tag 0. Example: son phone keys
                                // "3/44/0" and "3/44/1" with main "12" become "3/12/0" and
                                // "3/12/1", with contact set to ["12"]. Empty entries are skipped
                                // and use no number, and a first key that does not split into
                                // three parts leaves maxNum at 0.
                                if (maxNum == 0)
                                {
                                    string[] maxArr = domaminItem1.Key.Split('/');
                                    if (maxArr.Length == 3)
                                    {
                                        maxNum = Convert.ToInt32(maxArr[0]);
                                    }
                                }
                                if (domaminContentSon.Keys.Count() > 0)
                                {
                                    foreach (KeyValuePair<string, object> domaminContentItem in domaminContentSon)
                                    {
                                        if (domaminContentItem.Key != ITEM_CONTACT_KEY)
                                        {
                                            domaminContent[domaminContentItem.Key] = domaminContentItem.Value;
                                        }
                                        else
                                        {
                                            domaminContent[ITEM_CONTACT_KEY] = new List<object> { mainContactKey };
                                        }
                                    }
                                    maxKey = string.Format(sonItemKeyFormat, maxNum, mainContactKey, tag);
                                    domaminItem[maxKey] = domaminContent;
                                    tag++;
                                }
                            }
                            MainContactFull[sonItem.Key] = domaminItem;
                        }
                        else if (!sonItem.Key.Contains(RECORD_IMAGE))
                        {
                            Dictionary<string, object> domaminMain = (Dictionary<string, object>)MainContactFull[sonItem.Key];
                            Dictionary<string, object> domaminSub = (Dictionary<string, object>)SonContactFull[sonItem.Key];
                            List<object> typeList = new List<object>();
                            // tag is always 0 at this point, so the main domain is scanned. The
                            // highest third segment plus one becomes the next identifier, and
                            // every non-empty type is collected. Example: main keys "3/12/0" and
                            // "3/12/2" give tag 3, so a new son entry is stored as "3/12/3". If no
                            // key has three parts, tag becomes 1 and maxNum stays 0.
                            if (tag == 0)
                            {
                                int tempValue = 0;
                                foreach (KeyValuePair<string, object> domain in domaminMain)
                                {

                                    string[] arr = domain.Key.Split('/');
                                    if (arr.Length == 3)
                                    {
                                        if (maxNum == 0)
                                        {
                                            maxNum = Convert.ToInt32(arr[0]);
                                        }
                                        tag = Convert.ToInt32(arr[2]);
                                        if (tempValue < tag)
                                        {
                                            tempValue = tag;
                                        }
                                    }
                                    Dictionary<string, object> Keymap = (Dictionary<string, object>)domaminMain[domain.Key];

                                    if (Keymap.ContainsKey(ITEM_TYPE_KEY))
                                    {
                                        string Type = Keymap[ITEM_TYPE_KEY].ToString();
                                        if (!string.IsNullOrEmpty(Type))
                                        {
                                            typeList.Add(Type);
                                        }
                                    }
                                }
                                tag = tempValue + 1;
                            }
                            string maxKey = "";
                            foreach (string domaminSubKey in domaminSub.Keys)
                            {

                                Dictionary<string, object> domaminSubItem = (Dictionary<string, object>)domaminSub[domaminSubKey];
                                // An entry that the domain's test already finds in the main
                                // contact is skipped. The test is exact, case-sensitive equality.
                                bool isExist = CheckItemInMainDomian(domaminSubItem, domaminMain, sonItem.Key);
                                if (!isExist)
                                {
                                    Dictionary<string, object> tttt = new Dictionary<string, object>();
                                    foreach (KeyValuePair<string, object> domaminSubItemItem in domaminSubItem)
                                    {
                                        if (domaminSubItemItem.Key == ITEM_CONTACT_KEY)
                                        {
                                            tttt[ITEM_CONTACT_KEY] = new List<object> { mainContactKey };
                                        }
                                        else if (domaminSubItemItem.Key == ITEM_TYPE_KEY)
                                        {
                                            string tempType = domaminSubItemItem.Value.ToString();
                                            // Type clash example: the main contact has a phone
                                            // typed "mobile", and a son phone typed "mobile" has
                                            // another number, so it is added typed "other".
                                            // typeList is not updated as entries are added, so two
                                            // son entries of a new type both keep that type.
                                            if (typeList.Contains(tempType))
                                            {
                                                tttt[domaminSubItemItem.Key] = "other";
                                            }
                                            else
                                            {
                                                tttt[domaminSubItemItem.Key] = tempType;
                                            }
                                        }
                                        else
                                        {
                                            tttt[domaminSubItemItem.Key] = domaminSubItemItem.Value;
                                        }

                                    }
                                    maxKey = string.Format(sonItemKeyFormat, maxNum, mainContactKey, tag);
                                    domaminMain[maxKey] = tttt;

                                    tag++;
                                }

                            }
                        }
                    }

                }
            }
            return MainContactFull;
        }
        #endregion
        #region Private Function
        #region 获取set返回数据
        /// <summary>
        /// Sends one XML plist message over the session and parses the reply. It returns null when
        /// there is no session or no reply bytes, and waitingReply is passed to the session as
        /// given. The reply has to parse to an array, since it is cast to List&lt;object&gt;.
        /// </summary>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> replyDic = null;
            byte[] bytes = null;
            if (mobieSync != null)
            {
                bytes = mobieSync.SendReciveMessage(SendMsg, waitingReply);
                if (bytes != null)
                {
                    replyDic = (List<object>)ToolsHelper.Plist.PListReadWrite.readPlist(bytes);
                }
            }

            return replyDic;
        }

        #endregion
        #region 获取全部联系人
        /// <summary>
        /// Returns the last dictionary element of a reply list, or null when the list is null or
        /// holds no dictionary. Example: [text, dict1, true, dict2] gives dict2. Every element must
        /// be non-null, because GetType is called on each one.
        /// </summary>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> replyDictionary = null;
            if (replyMessage != null)
            {
                foreach (object item in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(item.GetType()))
                    {
                        replyDictionary = (Dictionary<string, object>)item;

                    }
                }
            }

            return replyDictionary;

        }
        /// <summary>
        /// Asks the device's file relay for the UserDatabases set and writes it to cacheFilePath as
        /// an archive. Success is judged only by the file existing afterwards. A null provider
        /// returns false without any request.
        /// </summary>
        private bool GetContactSqlite(string cacheFilePath)
        {
            bool result = false;
            object provider = iPod.FileSystem.GetProvider();
            if (provider != null)
            {
                iPhone = (IPhoneConnector.IPhone)provider;
                IPhoneConnector.FileRelayService relayService = iPhone.CreateFileRelay();
                relayService.GetFiles("UserDatabases", cacheFilePath);
                relayService.StopFileRelayService();
                if (System.IO.File.Exists(cacheFilePath))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
        #endregion
        #endregion
        #region 相似联系人比较
        #region 街道
        /// <summary>
        /// Returns the keys of the other addresses in the same map whose six parts (country, city,
        /// country code, state, postal code, street) all equal this one's; a missing part counts as
        /// "". The entry itself is excluded, so an address with no duplicates gives an empty list.
        /// </summary>
        private List<object> CompareStreetAddress(string streetAddressDicKey, Dictionary<string, object> allStreetAddressDic)
        {
            List<object> result = new List<object>();
            Dictionary<string, object> finalItem = (Dictionary<string, object>)allStreetAddressDic[streetAddressDicKey];
            string country, city, countrycode, state, postalcode, street;
            if (finalItem.ContainsKey(ITEM_COUNTRY_KEY))
            {
                country = finalItem[ITEM_COUNTRY_KEY].ToString();
            }
            else
            {
                country = "";
            }
            if (finalItem.ContainsKey(ITEM_CITY_KEY))
            {
                city = finalItem[ITEM_CITY_KEY].ToString();
            }
            else
            {
                city = "";
            }
            if (finalItem.ContainsKey(ITEM_COUNTRY_CODE_KEY))
            {
                countrycode = finalItem[ITEM_COUNTRY_CODE_KEY].ToString();
            }
            else
            {
                countrycode = "";
            }
            if (finalItem.ContainsKey(ITEM_STATE_KEY))
            {
                state = finalItem[ITEM_STATE_KEY].ToString();
            }
            else
            {
                state = "";
            }
            if (finalItem.ContainsKey(ITEM_POSTAL_CODE_KEY))
            {
                postalcode = finalItem[ITEM_POSTAL_CODE_KEY].ToString();
            }
            else
            {
                postalcode = "";
            }
            if (finalItem.ContainsKey(ITEM_STREET_KEY))
            {
                street = finalItem[ITEM_STREET_KEY].ToString();
            }
            else
            {
                street = "";
            }
            foreach (KeyValuePair<string, object> StreetAddressitem in allStreetAddressDic)
            {
                string country_son=null;
                string city_son=null;
                string countrycode_son=null;
                string state_son=null;
                string postalcode_son = null;
                string street_son = null;
                Dictionary<string, object>  StreetAddresssItem = (Dictionary<string, object>)StreetAddressitem.Value;
                if (StreetAddresssItem.ContainsKey(ITEM_COUNTRY_KEY))
                {
                    country_son = StreetAddresssItem[ITEM_COUNTRY_KEY].ToString();
                }
                else
                {
                    country_son = "";
                }
                if (StreetAddresssItem.ContainsKey(ITEM_CITY_KEY))
                {
                    city_son = StreetAddresssItem[ITEM_CITY_KEY].ToString();
                }
                else
                {
                    city_son = "";
                }
                if (StreetAddresssItem.ContainsKey(ITEM_COUNTRY_CODE_KEY))
                {
                    countrycode_son = StreetAddresssItem[ITEM_COUNTRY_CODE_KEY].ToString();
                }
                else
                {
                    countrycode_son = "";
                }
                if (StreetAddresssItem.ContainsKey(ITEM_STATE_KEY))
                {
                    state_son = StreetAddresssItem[ITEM_STATE_KEY].ToString();
                }
                else
                {
                    state_son = "";
                }
                if (StreetAddresssItem.ContainsKey(ITEM_POSTAL_CODE_KEY))
                {
                    postalcode_son = StreetAddresssItem[ITEM_POSTAL_CODE_KEY].ToString();
                }
                else
                {
                    postalcode_son = "";
                }
                if (StreetAddresssItem.ContainsKey(ITEM_STREET_KEY))
                {
                    street_son = StreetAddresssItem[ITEM_STREET_KEY].ToString();
                }
                else
                {
                    street_son = "";
                }
                if (country.Equals(country_son) &&
                    city.Equals(city_son) &&
                    countrycode.Equals(countrycode_son) &&
                    state.Equals(state_son) &&
                    postalcode.Equals(postalcode_son) &&
                    street.Equals(street_son) &&
                    !StreetAddressitem.Key.Equals(streetAddressDicKey))
                {
                    result.Add(StreetAddressitem.Key);
                }

            }
            return result;
        }
        #endregion
        #region IM
        /// <summary>
        /// IM entries count as equal when service and user match exactly. A missing field counts as
        /// "", so two entries that lack both fields match each other.
        /// </summary>
        private List<object> CompareIM(string imDicKey, Dictionary<string, object> allIMDic)
        {
            List<object> result = new List<object>();
            Dictionary<string, object> finalItem = (Dictionary<string, object>)allIMDic[imDicKey];
            string service, user;
            if (finalItem.ContainsKey(ITEM_SERVICE_KEY))
            {
                service = finalItem[ITEM_SERVICE_KEY].ToString();
            }
            else
            {
                service = "";
            }
            if (finalItem.ContainsKey(ITEM_USER_KEY))
            {
                user = finalItem[ITEM_USER_KEY].ToString();
            }
            else
            {
                user = "";
            }
            foreach (KeyValuePair<string, object> IMitem in allIMDic)
            {
                string service_son;
                string user_son;
                Dictionary<string, object> IMsItem = (Dictionary<string, object>)IMitem.Value;
                if (IMsItem.ContainsKey(ITEM_SERVICE_KEY))
                {
                    service_son = IMsItem[ITEM_SERVICE_KEY].ToString();
                }
                else
                {
                    service_son = "";
                }
                if (IMsItem.ContainsKey(ITEM_USER_KEY))
                {
                    user_son = IMsItem[ITEM_USER_KEY].ToString();
                }
                else
                {
                    user_son = "";
                }
                if (service.Equals(service_son) && user.Equals(user_son) && !IMitem.Key.Equals(imDicKey))
                {
                    result.Add(IMitem.Key);
                }
            }
            return result;
        }
        #endregion
        #region URL
        /// <summary>
        /// URL entries must match on service, user and value. Entries read from the value column
        /// carry no service or user, so for them the value alone decides.
        /// </summary>
        private List<object> CompareURL(string urlDicKey, Dictionary<string, object> allURLDic)
        {
            List<object> result = new List<object>();
            Dictionary<string, object> finalItem = (Dictionary<string, object>)allURLDic[urlDicKey];
            string service, user;
            if (finalItem.ContainsKey(ITEM_SERVICE_KEY))
            {
                service = finalItem[ITEM_SERVICE_KEY].ToString();
            }
            else
            {
                service = "";
            }
            if (finalItem.ContainsKey(ITEM_USER_KEY))
            {
                user = finalItem[ITEM_USER_KEY].ToString();
            }
            else
            {
                user = "";
            }
            foreach (KeyValuePair<string, object> urlItem in allURLDic)
            {
                string service_son;
                string user_son;
                Dictionary<string, object> urlItem_son = (Dictionary<string, object>)urlItem.Value;
                if (urlItem_son.ContainsKey(ITEM_SERVICE_KEY))
                {
                    service_son = urlItem_son[ITEM_SERVICE_KEY].ToString();
                }
                else
                {
                    service_son = "";
                }
                if (urlItem_son.ContainsKey(ITEM_USER_KEY))
                {
                    user_son = urlItem_son[ITEM_USER_KEY].ToString();
                }
                else
                {
                    user_son = "";
                }
                if (service.Equals(service_son) &&
                    user.Equals(user_son) &&
                    GetItemValue(finalItem).Equals(GetItemValue(urlItem_son)) && !urlItem.Key.Equals(urlDicKey))
                {
                    result.Add(urlItem.Key);
                }
            }
            return result;
        }
        /// <summary>
        /// Reads value as text and gives "" when it is absent or null, so a missing value equals an
        /// empty one.
        /// </summary>
        private string GetItemValue(Dictionary<string, object> item)
        {
            return item.ContainsKey(ITEM_VALUE_KEY) && item[ITEM_VALUE_KEY] != null ? item[ITEM_VALUE_KEY].ToString() : "";
        }
        #endregion
        #region 其余
        /// <summary>
        /// Default test for phone, email, date and related-name entries: the value text must be
        /// equal. Dates compare by DateTime.ToString, which gives the same text for equal dates
        /// within one run.
        /// </summary>
        private List<object> CompareDomain(string checkKey, Dictionary<string, object> allDomainDic)
        {
            List<object> result = new List<object>();
            Dictionary<string, object> finalItem = (Dictionary<string, object>)allDomainDic[checkKey];
            string value;
            if (finalItem.ContainsKey(ITEM_VALUE_KEY))
            {
                value = finalItem[ITEM_VALUE_KEY].ToString();
            }
            else
            {
                value = "";
            }
            foreach (KeyValuePair<string, object> item in allDomainDic)
            {
                string value_son;
                Dictionary<string, object> domainItem_son = (Dictionary<string, object>)item.Value;
                if (domainItem_son.ContainsKey(ITEM_VALUE_KEY))
                {
                    value_son = domainItem_son[ITEM_VALUE_KEY].ToString();
                }
                else
                {
                    value_son = "";
                }
                if (value_son.Equals(value) && !item.Key.Equals(checkKey))
                {
                    result.Add(item.Key);
                }
            }
            return result;
        }
        #endregion
        #region 判断项是否存在
        /// <summary>
        /// Tells GetModifyDicContent whether the main domain already holds an entry equal to item.
        /// It uses the same fields as the Compare methods: six address parts, IM service and user,
        /// URL service, user and value, and otherwise value. A null main domain gives false.
        /// </summary>
        private bool CheckItemInMainDomian(Dictionary<string, object> item, Dictionary<string, object> mainDomain, string domainName)
        {
            bool result = false;
            if (mainDomain != null)
            {

                if (domainName == DOMAIN_STREET_ADDRESS)
                {
                    string itemCountry, itemCity, itemCountryCode, itemState, itemPostalCode, itemStreet;
                    if (item.ContainsKey(ITEM_COUNTRY_KEY))
                    {
                        itemCountry = item[ITEM_COUNTRY_KEY].ToString();
                    }
                    else
                    {
                        itemCountry = "";
                    }
                    if (item.ContainsKey(ITEM_CITY_KEY))
                    {
                        itemCity = item[ITEM_CITY_KEY].ToString();
                    }
                    else
                    {
                        itemCity = "";
                    }
                    if (item.ContainsKey(ITEM_COUNTRY_CODE_KEY))
                    {
                        itemCountryCode = item[ITEM_COUNTRY_CODE_KEY].ToString();
                    }
                    else
                    {
                        itemCountryCode = "";
                    }
                    if (item.ContainsKey(ITEM_STATE_KEY))
                    {
                        itemState = item[ITEM_STATE_KEY].ToString();
                    }
                    else
                    {
                        itemState = "";
                    }
                    if (item.ContainsKey(ITEM_POSTAL_CODE_KEY))
                    {
                        itemPostalCode = item[ITEM_POSTAL_CODE_KEY].ToString();
                    }
                    else
                    {
                        itemPostalCode = "";
                    }
                    if (item.ContainsKey(ITEM_STREET_KEY))
                    {
                        itemStreet = item[ITEM_STREET_KEY].ToString();
                    }
                    else
                    {
                        itemStreet = "";
                    }
                    foreach (KeyValuePair<string, object> domaminStreetItem in mainDomain)
                    {
                        string mainDomianCountry = null;
                        string mainDomianCity = null;
                        string mainDomainCountryCode = null;
                        string mainDomianState = null;
                        string mainDomainPostalCode = null;
                        string mainDomainStreet = null;
                        Dictionary<string, object> mainDomain_son =
                            (Dictionary<string, object>)domaminStreetItem.Value;

                        if (mainDomain_son.ContainsKey(ITEM_COUNTRY_KEY))
                        {
                            mainDomianCountry = mainDomain_son[ITEM_COUNTRY_KEY].ToString();
                        }
                        else
                        {
                            mainDomianCountry = "";
                        }
                        if (mainDomain_son.ContainsKey(ITEM_CITY_KEY))
                        {
                            mainDomianCity = mainDomain_son[ITEM_CITY_KEY].ToString();
                        }
                        else
                        {
                            mainDomianCity = "";
                        }
                        if (mainDomain_son.ContainsKey(ITEM_COUNTRY_CODE_KEY))
                        {
                            mainDomainCountryCode = mainDomain_son[ITEM_COUNTRY_CODE_KEY].ToString();
                        }
                        else
                        {
                            mainDomainCountryCode = "";
                        }
                        if (mainDomain_son.ContainsKey(ITEM_STATE_KEY))
                        {
                            mainDomianState = mainDomain_son[ITEM_STATE_KEY].ToString();
                        }
                        else
                        {
                            mainDomianState = "";
                        }
                        if (mainDomain_son.ContainsKey(ITEM_POSTAL_CODE_KEY))
                        {
                            mainDomainPostalCode = mainDomain_son[ITEM_POSTAL_CODE_KEY].ToString();
                        }
                        else
                        {
                            mainDomainPostalCode = "";
                        }
                        if (mainDomain_son.ContainsKey(ITEM_STREET_KEY))
                        {
                            mainDomainStreet = mainDomain_son[ITEM_STREET_KEY].ToString();
                        }
                        else
                        {
                            mainDomainStreet = "";
                        }
                        if (itemCountry.Equals(mainDomianCountry) &&
                            itemCity.Equals(mainDomianCity) &&
                            itemCountryCode.Equals(mainDomainCountryCode) &&
                            itemState.Equals(mainDomianState) &&
                            itemPostalCode.Equals(mainDomainPostalCode) &&
                             itemStreet.Equals(mainDomainStreet))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                else if (domainName == DOMAIN_IM)
                {
                    string itemService, itemUser;
                    if (item.ContainsKey(ITEM_SERVICE_KEY))
                    {
                        itemService = item[ITEM_SERVICE_KEY].ToString();
                    }
                    else
                    {
                        itemService = "";
                    }
                    if (item.ContainsKey(ITEM_USER_KEY))
                    {
                        itemUser = item[ITEM_USER_KEY].ToString();
                    }
                    else
                    {
                        itemUser = "";
                    }
                    foreach (KeyValuePair<string, object> domaminIMItem in mainDomain)
                    {
                        string mainDomianService = null;
                        string mainDomianUser = null;
                        Dictionary<string, object> domainIMItem = (Dictionary<string, object>)domaminIMItem.Value;
                        if (domainIMItem.ContainsKey(ITEM_SERVICE_KEY))
                        {
                            mainDomianService = domainIMItem[ITEM_SERVICE_KEY].ToString();
                        }
                        else
                        {
                            mainDomianService = "";
                        }
                        if (domainIMItem.ContainsKey(ITEM_USER_KEY))
                        {
                            mainDomianUser = domainIMItem[ITEM_USER_KEY].ToString();
                        }
                        else
                        {
                            mainDomianUser = "";
                        }
                        // On strings, == compares the text, the same as the Equals calls used in
                        // CompareIM.
                        if (itemService == mainDomianService && itemUser == mainDomianUser)
                        {
                            result = true;
                            break;
                        }
                    }
                }
                else if (domainName == DOMAIN_URL)
                {
                    string itemService, itemUser;
                    if (item.ContainsKey(ITEM_SERVICE_KEY))
                    {
                        itemService = item[ITEM_SERVICE_KEY].ToString();
                    }
                    else
                    {
                        itemService = "";
                    }
                    if (item.ContainsKey(ITEM_USER_KEY))
                    {
                        itemUser = item[ITEM_USER_KEY].ToString();
                    }
                    else
                    {
                        itemUser = "";
                    }
                    foreach (KeyValuePair<string, object> domaminIMItem in mainDomain)
                    {
                        string mainDomianService = null;
                        string mainDomianUser = null;
                        Dictionary<string, object> domainIMItem = (Dictionary<string, object>)domaminIMItem.Value;
                        if (domainIMItem.ContainsKey(ITEM_SERVICE_KEY))
                        {
                            mainDomianService = domainIMItem[ITEM_SERVICE_KEY].ToString();
                        }
                        else
                        {
                            mainDomianService = "";
                        }
                        if (domainIMItem.ContainsKey(ITEM_USER_KEY))
                        {
                            mainDomianUser = domainIMItem[ITEM_USER_KEY].ToString();
                        }
                        else
                        {
                            mainDomianUser = "";
                        }
                        if (itemService == mainDomianService && itemUser == mainDomianUser && GetItemValue(item) == GetItemValue(domainIMItem))
                        {
                            result = true;
                            break;
                        }
                    }
                }
                else
                {
                    string itemValue;
                    if (item.ContainsKey(ITEM_VALUE_KEY))
                    {
                        itemValue = item[ITEM_VALUE_KEY].ToString();
                    }
                    else
                    {
                        itemValue = "";
                    }
                    foreach (KeyValuePair<string, object> domaminIMItem in mainDomain)
                    {
                        string mainDomianValue = null;

                        Dictionary<string, object> domainIMItem = (Dictionary<string, object>)domaminIMItem.Value;
                        if (domainIMItem.ContainsKey(ITEM_VALUE_KEY))
                        {
                            mainDomianValue = domainIMItem[ITEM_VALUE_KEY].ToString();
                        }
                        else
                        {
                            mainDomianValue = "";
                        }

                        if (itemValue == mainDomianValue)
                        {
                            result = true;
                            break;
                        }
                    }
                }

            }
            return result;
        }
        #endregion
        #endregion

        #endregion
        #region newMessage

        #region 获取所有联系人
        /// <summary>
        /// Downloads every contact over the open session into AllPersionDic. It exchanges versions,
        /// starts a contacts sync, asks for all records and acknowledges, and the reply to that
        /// acknowledgement holds the contact records. It then resends the acknowledgement and files
        /// each batch of sub-records under their owners. This repeats until the device answers
        /// SDMessageDeviceReadyToReceiveChanges or sends no reply, and then the session is closed.
        /// OpenMobileSync has to run first.
        /// </summary>
        public void QueryAllContact()
        {
            if (AllPersionDic.Keys.Count > 0)
            {
                AllPersionDic.Clear();
            }
            List<object> sendMsg = null;
            List<object> reply = null;
            string sendMessage = "";
            sendMsg = new List<object>();
            // The numbers in these handshake messages are passed through as given.
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //建立连接
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Contacts");
            // This session sends a fixed anchor string, while the insert, modify and delete
            // sessions send "Contacts-Device-Anchor". The timestamp is the local time of the call.
            sendMsg.Add("---");
            sendMsg.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = SendMessageGetReply(sendMessage, true);
            //获取变化信息
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetAllRecordsFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            // Only the last dictionary in the reply is used. Each of its keys is a device record
            // id, and its value is that contact's field map.
            Dictionary<string, object> replyMessage = this.GetDictionaryFromReply(reply);
            if (replyMessage != null)
            {

                if (replyMessage != null && replyMessage.Keys.Count() > 0)
                {
                    foreach (KeyValuePair<string, object> item in replyMessage)
                    {
                        //when all is normal
                        Dictionary<string, object> insertMap = new Dictionary<string, object>();
                        insertMap[DOMAIN_CONTACT] = replyMessage[item.Key];
                        AllPersionDic[item.Key] = insertMap;

                    }
                }

            }
            // Sub-records are fetched only when contacts arrived, since each one must be filed
            // under an owner that is already in AllPersionDic.
            if (AllPersionDic != null && AllPersionDic.Count > 0)
            {
                do
                {
                    //读取合作伙伴想要的数据
                    reply = this.SendMessageGetReply(sendMessage, true);
                    if (reply == null || reply[0].ToString().Trim() == "SDMessageDeviceReadyToReceiveChanges")
                    {
                        break;
                    }
                    else
                    {
                        replyMessage = this.GetDictionaryFromReply(reply);
                        if (replyMessage != null && replyMessage.Keys.Count() > 0)
                        {
                            foreach (KeyValuePair<string, object> item in replyMessage)
                            {
                                Dictionary<string, object> temp = (Dictionary<string, object>)replyMessage[item.Key];
                                //通过这个增加项目
                                string itemKey = null;
                                if (temp.ContainsKey(RECORD_ENTITY_NAME))
                                {
                                    itemKey = (string)temp[RECORD_ENTITY_NAME];
                                }
                                List<object> contactList = null;
                                if (temp.ContainsKey(ITEM_CONTACT_KEY))
                                {
                                    contactList = (List<object>)temp[ITEM_CONTACT_KEY];
                                }
                                // Each sub-record lists its owners under contact. It is stored at
                                // AllPersionDic[owner][entity name][record id], and the entity map
                                // is created on first use. An owner id that is not in
                                // AllPersionDic raises KeyNotFoundException.
                                foreach (object contactItem in contactList)
                                {
                                    Dictionary<string, object> PersionItem = (Dictionary<string, object>)AllPersionDic[contactItem.ToString()];
                                    Dictionary<string, object> domainDic = null;
                                    if (PersionItem.ContainsKey(itemKey))
                                    {
                                        domainDic = (Dictionary<string, object>)PersionItem[itemKey];
                                    }
                                    else
                                    {
                                        domainDic = new Dictionary<string, object>();
                                        PersionItem[itemKey] = domainDic;
                                    }
                                    domainDic[item.Key] = replyMessage[item.Key];
                                }
                            }
                        }
                    }
                    // A 100 ms pause between batches. The loop has no count limit and ends only
                    // through the reply test above.
                    System.Threading.Thread.Sleep(100);
                } while (true);
            }

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);


            //완료 확인
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);

            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The disconnect message is sent with waitingReply false, and its result is ignored.
            this.SendMessageGetReply(sendMessage, false);
        }
        #endregion
        #region 增加联系人信息

        
        /// <summary>
        /// Adds new contacts. addContent maps a caller's temporary key to a record holding
        /// DOMAIN_CONTACT and optional domain maps. After the handshake, PostAddContact sends the
        /// base fields, and the reply maps each temporary key to the device's new id. Each other
        /// domain is then posted against that id. Returns that key-to-id map, or null when no reply
        /// or no mapping came back; an open session is needed.
        /// </summary>
        public Dictionary<string, object> InsertContact(Dictionary<string, object> addContent)
        {
            Dictionary<string, object> result = null;
            List<object> sendMsg = null;
            List<object> reply = null;
            string sendMessage = "";
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //建立连接
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMsg.Add("Contacts-Device-Anchor");
            sendMsg.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = SendMessageGetReply(sendMessage, true);
            //获取变化信息
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            // The acknowledgement is resent until a reply contains a false boolean or no reply
            // comes. A reply without any boolean keeps the loop running.
            bool isContinue = false;
            while (!isContinue)
            {
                reply = this.SendMessageGetReply(sendMessage, true);
                if (reply != null)
                {
                    foreach (object item in reply)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if (!(bool)item)
                            {
                                isContinue = true;
                            }
                        }
                    }
                }
                else
                {
                    isContinue = true;
                }

            }
            sendMsg = new List<object>();
            // A ping is sent before changes are pushed; its reply is not used.
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            reply = this.PostAddContact(addContent);
            if (reply != null)
            {
                result = GetDictionaryFromReply(reply);
                Dictionary<string, object> sonContact = null;
                if (result != null && result.Keys.Count() > 0)
                {
                    foreach (KeyValuePair<string, object> contactItem in result)
                    {
                        // pid is the device id of this new contact. The entries posted next are
                        // keyed by it and owned by it.
                        string pid = result[contactItem.Key].ToString();
                        sonContact = (Dictionary<string, object>)addContent[contactItem.Key];
                        if (sonContact != null && sonContact.Keys.Count() > 0)
                        {
                            foreach (KeyValuePair<string, object> domainItem in sonContact)
                            {
                                if (domainItem.Key != DOMAIN_CONTACT)
                                {
                                    // increNum restarts at 0 for each domain, because each domain
                                    // goes out as its own message numbered from 0.
                                    this.increNum = 0;
                                    // Only this contact's record is passed, wrapped in a one-entry
                                    // map, which PostAddExtraToContact relies on.
                                    this.PostAddExtraToContact(domainItem.Key, new Dictionary<string, object> { { contactItem.Key, sonContact } }, pid);
                                }
                            }
                        }
                    }
                }
                else
                {
                    result = null;
                }
            }

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);


            //완료 확인
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);

            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            this.SendMessageGetReply(sendMessage, false);
            




            return result;
        }
        #endregion
        #region 增加联系人信息请求
        /// <summary>
        /// Sends one SDMessageProcessChanges carrying a map from key to base field dictionary for
        /// every entry of addContent, and returns the parsed reply. Every entry must contain
        /// DOMAIN_CONTACT, or the lookup throws KeyNotFoundException. The options map lists the
        /// contact and group entity names.
        /// </summary>
        private List<object> PostAddContact(Dictionary<string, object> addContent)
        {
            List<object> reply = null;
            string sendMessage = null;
            List<object> outerMessage = new List<object>();
            outerMessage.Add("SDMessageProcessChanges");
            outerMessage.Add("com.apple.Contacts");
            Dictionary<string, object> postMessage = new Dictionary<string, object>();
            Dictionary<string, object> itemMap = null;
            Dictionary<string, object> contactMap;
            foreach (KeyValuePair<string, object> item in addContent)
            {
                itemMap = (Dictionary<string, object>)addContent[item.Key];
                contactMap = (Dictionary<string, object>)itemMap[DOMAIN_CONTACT];
                postMessage[item.Key] = contactMap;
            }
            outerMessage.Add(postMessage);
            outerMessage.Add(true);
            Dictionary<string, object> innerMap = new Dictionary<string, object>();
            innerMap["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entitys = new List<object>();
            entitys.Add(DOMAIN_CONTACT);
            entitys.Add("com.apple.contacts.Group");
            innerMap["SyncDeviceLinkEntityNamesKey"] = entitys;
            outerMessage.Add(innerMap);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage);
            reply = this.SendMessageGetReply(sendMessage, true);

            return reply;
        }
        #endregion
        #region 增加联系人详细信息
        /// <summary>
        /// Posts one domain's entries for a newly created contact as two messages. The first
        /// carries a hundred ids of the form "property/newPid/n", for n from 0 to 99, each mapped
        /// to itself. The second carries the entries keyed "0", "1", … from increNum. The property
        /// numbers are email 4, phone 3, address 5, related name 23, IM 13, date 12 and URL 22, and
        /// the date messages carry false instead of true.
        /// </summary>
        private void PostAddExtraToContact(string domain, Dictionary<string, object> addContent, string newPidKey)
        {
            string sendMessage = null;
            List<object> outerMessage = new List<object>();
            outerMessage.Add("SDMessageProcessChanges");
            outerMessage.Add("com.apple.Contacts");

            List<object> outerMessage2 = new List<object>();
            outerMessage2.Add("SDMessageProcessChanges");
            outerMessage2.Add("com.apple.Contacts");

            Dictionary<string, object> postInsertMessage = new Dictionary<string, object>();
            Dictionary<string, object> postObjIDMessage = new Dictionary<string, object>();
            string objFormat = null;
            bool bool_true = true;
            // A domain outside these seven leaves objFormat null, and string.Format then throws
            // ArgumentNullException.
            switch (domain)
            {
                case DOMAIN_EMAIL_ADDRESS:
                    objFormat = "4/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_PHONE_NUMBER:
                    objFormat = "3/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_STREET_ADDRESS:
                    objFormat = "5/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_RELATED_NAME:
                    objFormat = "23/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_IM:
                    objFormat = "13/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_DATE:
                    objFormat = "12/{0}/{1}";
                    bool_true = false;
                    break;
                case DOMAIN_URL:
                    objFormat = "22/{0}/{1}";
                    bool_true = true;
                    break;
            }
            Dictionary<string, object> itemMap = null;
            foreach (KeyValuePair<string, object> item in addContent)
            {
                itemMap = (Dictionary<string, object>)addContent[item.Key];
                Dictionary<string, object> domainMap = (Dictionary<string, object>)itemMap[domain];
                string post_pid = null;
                // Example for a phone with newPid "87": ids "3/87/0" to "3/87/99". Dictionary.Add
                // throws on a repeated key, so addContent must hold exactly one contact, as
                // InsertContact arranges.
                for (int tempNum = 0; tempNum < 100; tempNum++)
                {
                    post_pid = string.Format(objFormat, newPidKey, tempNum);
                    postObjIDMessage.Add(post_pid, post_pid);
                }
                // An empty domain map makes the method return before anything is sent.
                if (domainMap != null && domainMap.Keys.Count == 0)
                {
                    return;
                }
                string domainString;
                foreach (KeyValuePair<string, object> domainItem in domainMap)
                {
                    Dictionary<string, object> domainMapItem = (Dictionary<string, object>)domainMap[domainItem.Key];
                    Dictionary<string, object> setDomaimMapItem = new Dictionary<string, object>();
                    foreach (KeyValuePair<string, object> itemInDomain in domainMapItem)
                    {

                        // Each entry's owner list is replaced by the new id, and null fields are
                        // dropped. Example: {contact:["tmp"], type:"home", value:"x"} becomes
                        // {contact:["87"], type:"home", value:"x"} under key "0".
                        if (itemInDomain.Key == ITEM_CONTACT_KEY)
                        {
                            List<object> parentList = new List<object>();
                            parentList.Add(newPidKey);
                            setDomaimMapItem[itemInDomain.Key] = parentList;
                        }
                        else
                        {
                            object oneItemInDomain = itemInDomain.Value;
                            if (oneItemInDomain != null)
                            {
                                setDomaimMapItem[itemInDomain.Key] = oneItemInDomain;
                            }
                        }
                    }
                    domainString = string.Format("{0}", this.increNum);
                    this.increNum++;
                    postInsertMessage[domainString] = setDomaimMapItem;
                }
            }
            outerMessage.Add(postObjIDMessage);
            outerMessage2.Add(postInsertMessage);
            outerMessage.Add(bool_true);
            outerMessage2.Add(bool_true);
            Dictionary<string, object> innerMap = new Dictionary<string, object>();
            innerMap["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entitys = new List<object>();
            entitys.Add(domain);
            innerMap["SyncDeviceLinkEntityNamesKey"] = entitys;
            outerMessage. Add(innerMap);
            outerMessage2.Add(innerMap);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage);
            this.SendMessageGetReply(sendMessage, true);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage2);
            this.SendMessageGetReply(sendMessage, true);
        }
        #endregion


        #region 修改替代
        #region 수정 보내기
        /// <summary>
        /// Rewrites contacts on the device. modifyContent maps a contact key to its new record, and
        /// orgPersionDic is that contact's current record. After the same handshake as
        /// InsertContact, PostContact sends the base fields and PostModifyMessageToDevice sends
        /// each other domain, merging new values over old. Returns true once it finishes. Callers
        /// in this class pass a one-entry modifyContent, since orgPersionDic describes one person.
        /// </summary>
        public bool ModifyContact(Dictionary<string, object> modifyContent, Dictionary<string, object> orgPersionDic)
        {
            List<object> sendMsg = null;
            List<object> reply = null;
            string sendMessage = "";
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //建立连接
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMsg.Add("Contacts-Device-Anchor");
            sendMsg.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //获取变化信息
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            bool isContinue = false;
            while (!isContinue)
            {
                reply = this.SendMessageGetReply(sendMessage, true);
                if (reply != null)
                {
                    foreach (object item in reply)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if (!(bool)item)
                            {
                                isContinue = true;
                            }
                        }
                    }
                }
                else
                {
                    isContinue = true;
                }

            }
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            if (modifyContent != null)
            {
                foreach (KeyValuePair<string, object> contactItem in modifyContent)
                {
                    Dictionary<string, object> contactContent = contactItem.Value as Dictionary<string, object>;
                    if (contactContent.ContainsKey(DOMAIN_CONTACT))
                    {
                        // PostContact covers all of modifyContent on its own, so it is called once
                        // for each entry that has base fields.
                        PostContact(modifyContent, orgPersionDic);
                    }
                }
            }
            foreach (KeyValuePair<string, object> item in modifyContent)
            {

                Dictionary<string, object> sonContact = (Dictionary<string, object>)modifyContent[item.Key];
                if (sonContact != null && sonContact.Keys.Count() > 0)
                {
                    foreach (KeyValuePair<string, object> domainItem in sonContact)
                    {
                        // Every domain present in the new record is posted. A domain that exists
                        // only in orgPersionDic is not sent.
                        if (domainItem.Key != DOMAIN_CONTACT)
                        {
                            this.increNum = 0;
                            this.PostModifyMessageToDevice(domainItem.Key, modifyContent, orgPersionDic);
                        }
                    }
                }
            }

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);


            //완료 확인
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            this.SendMessageGetReply(sendMessage, false);
            return true;
        }
        #endregion
        #region 增加联系人信息请求
        /// <summary>
        /// Builds each posted base record from the original and new fields. For every original key
        /// the new value wins, a null new value drops the key, and an absent one keeps the
        /// original; keys only in the new map are added. Example: original {first name:"A",
        /// notes:"x"} and new {first name:"B", nickname:"C"} give {first name:"B", notes:"x",
        /// nickname:"C"}. Keys that are taken over are removed from the caller's new map.
        /// </summary>
        private void PostContact(Dictionary<string, object> modifyContent, Dictionary<string, object> orgPersionDic)
        {
            string sendMessage = null;
            List<object> outerMessage = new List<object>();
            outerMessage.Add("SDMessageProcessChanges");
            outerMessage.Add("com.apple.Contacts");
            Dictionary<string, object> postMessage = new Dictionary<string, object>();
            Dictionary<string, object> itemMap = null;
            foreach (KeyValuePair<string, object> item in modifyContent)
            {
                itemMap = (Dictionary<string, object>)modifyContent[item.Key];
                Dictionary<string, object> insertMap = new Dictionary<string, object>();
                Dictionary<string, object> orgcontactMap = (Dictionary<string, object>)orgPersionDic[DOMAIN_CONTACT];
                Dictionary<string, object> contactMap = (Dictionary<string, object>)itemMap[DOMAIN_CONTACT];

                // orgPersionDic must have a DOMAIN_CONTACT key, or the lookup above throws. A null
                // value under that key means the new fields are sent alone, without their null
                // values.
                if (orgcontactMap == null)
                {
                    if (contactMap != null)
                    {
                        List<string> keylistString = contactMap.Keys.ToList();
                        foreach (string keyString in keylistString)
                        {
                            object tempitem = contactMap[keyString];
                            if (tempitem != null)
                            {
                                insertMap[keyString] = tempitem;
                            }
                            contactMap.Remove(keyString);
                        }
                    }
                }
                else
                {
                    foreach (KeyValuePair<string, object> orgitem in orgcontactMap)
                    {
                        if (contactMap.ContainsKey(orgitem.Key))
                        {
                            object tempitem = contactMap[orgitem.Key];
                            if (tempitem != null)
                            {
                                insertMap[orgitem.Key] = tempitem;
                            }
                            contactMap.Remove(orgitem.Key);
                        }
                        else
                        {
                            insertMap[orgitem.Key] = orgcontactMap[orgitem.Key];
                        }
                    }
                    if (contactMap.Keys.Count() > 0)
                    {
                        foreach (KeyValuePair<string, object> orgitem in contactMap)
                        {
                            insertMap[orgitem.Key] = contactMap[orgitem.Key];
                        }


                    }
                }


                postMessage[item.Key] = insertMap;
            }
            outerMessage.Add(postMessage);
            outerMessage.Add(true);
            Dictionary<string, object> innerMap = new Dictionary<string, object>();
            innerMap["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entitys = new List<object>();
            entitys.Add(DOMAIN_CONTACT);
            entitys.Add("com.apple.contacts.Group");
            innerMap["SyncDeviceLinkEntityNamesKey"] = entitys;
            outerMessage.Add(innerMap);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage);
            this.SendMessageGetReply(sendMessage, true);
        }
        #endregion
        #region 增加联系人详细信息
        /// <summary>
        /// Posts the merged entries of one domain as two ProcessChanges messages, like
        /// PostAddExtraToContact, except that the ids use the contact key. For each original entry:
        /// a new version with fields keeps the original's field names, taking new values where
        /// present. An empty new version is not sent, and an original with no new version is sent
        /// unchanged. Entries found only in the new map are added, and increNum skips entries that
        /// are not sent.
        /// </summary>
        private void PostModifyMessageToDevice(string domain, Dictionary<string, object> modifyContent, Dictionary<string, object> orgPersionDic)
        {
            string sendMessage = null;
            List<object> outerMessage = new List<object>();
            outerMessage.Add("SDMessageProcessChanges");
            outerMessage.Add("com.apple.Contacts");

            List<object> outerMessage2 = new List<object>();
            outerMessage2.Add("SDMessageProcessChanges");
            outerMessage2.Add("com.apple.Contacts");

            Dictionary<string, object> postInsertMessage = new Dictionary<string, object>();
            Dictionary<string, object> postObjIDMessage = new Dictionary<string, object>();
            string objFormat = null;
            bool bool_true = true;
            switch (domain)
            {
                case DOMAIN_EMAIL_ADDRESS:
                    objFormat = "4/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_PHONE_NUMBER:
                    objFormat = "3/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_STREET_ADDRESS:
                    objFormat = "5/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_RELATED_NAME:
                    objFormat = "23/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_IM:
                    objFormat = "13/{0}/{1}";
                    bool_true = true;
                    break;
                case DOMAIN_DATE:
                    objFormat = "12/{0}/{1}";
                    bool_true = false;
                    break;
                case DOMAIN_URL:
                    objFormat = "22/{0}/{1}";
                    bool_true = true;
                    break;
            }
            Dictionary<string, object> itemMap = null;
            foreach (KeyValuePair<string, object> item in modifyContent)
            {
                itemMap = (Dictionary<string, object>)modifyContent[item.Key];
                 
                // orgPersionDic must hold this domain, or the lookup throws KeyNotFoundException.
                // When both arguments are the same object, as from ClearContact and mergerContact,
                // it always does.
                Dictionary<string, object> orgDomainMap = (Dictionary<string, object>)orgPersionDic[domain];
                Dictionary<string, object> modifyDomainMap = (Dictionary<string, object>)itemMap[domain];
               
                string post_pid = null;
                for (int tempNum = 0; tempNum < 100; tempNum++)
                {
                    post_pid = string.Format(objFormat, item.Key, tempNum);
                    postObjIDMessage.Add(post_pid, post_pid);
                }
                List<string> orgkeyList = orgDomainMap.Keys.ToList();
                foreach (string orgDomainMapItem in orgkeyList)
                {
                    string domainString = string.Format("{0}", this.increNum);
                    // Example: original {p1:{value:"111"}, p2:{value:"222"}} and new
                    // {p1:{value:"333"}, p2:{}, p3:{value:"444"}} post {"0":{value:"333"},
                    // "1":{value:"444"}}; p2 is dropped.
                    if (modifyDomainMap.ContainsKey(orgDomainMapItem))
                    {
                        //两方都有标志
                        //变更
                        Dictionary<string, object> orgDomainMap2 = (Dictionary<string, object>)orgDomainMap[orgDomainMapItem];
                        Dictionary<string, object> modifyDomainMap2 = (Dictionary<string, object>)modifyDomainMap[orgDomainMapItem];
                        if (modifyDomainMap2 != null && modifyDomainMap2.Keys.Count() > 0)
                        {
                            Dictionary<string, object> domainMapItemChange = new Dictionary<string, object>();
                            if (orgDomainMap2 != null)
                            {

                                List<string> orgDomainKeyList = orgDomainMap2.Keys.ToList<string>();
                                // Only the original entry's field names are visited, so a field
                                // present only in the new entry is left out of the posted item.
                                // Every visited name is removed from the new entry.
                                foreach (string orgDomainKeyItem in orgDomainKeyList)
                                {
                                    if (modifyDomainMap2.ContainsKey(orgDomainKeyItem))
                                    {
                                        object tempItem = modifyDomainMap2[orgDomainKeyItem];
                                        if (tempItem != null)
                                        {
                                            domainMapItemChange[orgDomainKeyItem] = tempItem;
                                        }
                                        modifyDomainMap2.Remove(orgDomainKeyItem);
                                    }
                                    else
                                    {
                                        domainMapItemChange[orgDomainKeyItem] = orgDomainMap2[orgDomainKeyItem];
                                        modifyDomainMap2.Remove(orgDomainKeyItem);
                                    }
                                }
                                postInsertMessage[domainString] = domainMapItemChange;
                                this.increNum++;
                            }
                        }
                        else
                        {
                            if (modifyDomainMap2.Keys.Count() > 0)
                            {
                                postInsertMessage[domainString] = modifyDomainMap2;
                                this.increNum++;
                            }
                        }

                    }
                    else
                    {
                        //mod没有，org有，保留原数据
                        Dictionary<string, object> orgDomainMap2 = (Dictionary<string, object>)orgDomainMap[orgDomainMapItem];
                        if (orgDomainMap2 != null && orgDomainMap2.Keys.Count() > 0)
                        {
                            Dictionary<string, object> postInsertMessage2 = orgDomainMap2;
                            postInsertMessage[domainString] = postInsertMessage2;
                            this.increNum++;
                        }
                    }
                    // Removing handled keys from the new map leaves only the new entries for the
                    // loop below. When both arguments are the same dictionary, these removals
                    // empty the caller's maps as well. Each entry is copied into
                    // domainMapItemChange before removal, so the post still carries it.
                    modifyDomainMap.Remove(orgDomainMapItem);

                }
                if(modifyDomainMap!=null&&modifyDomainMap.Keys.Count()>0)
                {
                 foreach(KeyValuePair<string,object> insertItem in modifyDomainMap)
                 {
                     string domainString2 = string.Format("{0}", this.increNum);
                     this.increNum++;
                     // Entries added here are posted as given, with their contact lists unchanged.
                     postInsertMessage[domainString2] = modifyDomainMap[insertItem.Key];
                 }
                }
            }
            outerMessage.Add(postObjIDMessage);
            outerMessage2.Add(postInsertMessage);
            outerMessage.Add(bool_true);
            outerMessage2.Add(bool_true);
            Dictionary<string, object> innerMap = new Dictionary<string, object>();
            innerMap["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entitys = new List<object>();
            entitys.Add(domain);
            innerMap["SyncDeviceLinkEntityNamesKey"] = entitys;
            outerMessage.Add(innerMap);
            outerMessage2.Add(innerMap);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage);
            this.SendMessageGetReply(sendMessage, true);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage2);
            this.SendMessageGetReply(sendMessage, true);
        }
        #endregion
        #endregion

        #region 삭제 
        /// <summary>
        /// Deletes the contacts whose ids are in delContent over one full session, using the same
        /// handshake and acknowledgement loop as ModifyContact. PostDelData is called only when the
        /// list is non-empty. Returns true once it finishes.
        /// </summary>
        public bool DelContract(List<object> delContent)
        {
            List<object> sendMsg = null;
            List<object> reply = null;
            string sendMessage = "";
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //建立连接
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMsg.Add("Contacts-Device-Anchor");
            sendMsg.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add("___EmptyParameterString___");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            //获取变化信息
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);

            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            bool isContinue = false;
            while (!isContinue)
            {
                reply = this.SendMessageGetReply(sendMessage, true);
                if (reply != null)
                {
                    foreach (object item in reply)
                    {
                        if (typeof(bool).IsAssignableFrom(item.GetType()))
                        {
                            if (!(bool)item)
                            {
                                isContinue = true;
                            }
                        }
                    }
                }
                else
                {
                    isContinue = true;
                }

            }
            sendMsg = new List<object>();
            sendMsg.Add("DLMessagePing");
            sendMsg.Add("Preparing to get changes for device");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            if (delContent != null && delContent.Count() > 0)
            {
                PostDelData(delContent);
            }


            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);


            //완료 확인
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Contacts");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            reply = this.SendMessageGetReply(sendMessage, true);
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(sendMsg);
            this.SendMessageGetReply(sendMessage, false);
            return true;
        }
        #endregion

        #region delete
        /// <summary>
        /// Marks each id for removal by mapping it to the empty-parameter string in one
        /// ProcessChanges message for the contact and group entities. The send passes waitingReply
        /// false. Ids are turned into text with ToString, so the number 12 and the string "12" give
        /// the same key.
        /// </summary>
        private void PostDelData(List<object> ContactIDList)
        {
            string sendMessage = null;
            List<object> outerMessage = new List<object>();
            outerMessage.Add("SDMessageProcessChanges");
            outerMessage.Add("com.apple.Contacts");
            Dictionary<string, object> postMessage = new Dictionary<string, object>();
            foreach (object contactItem in ContactIDList)
            {
                postMessage[contactItem.ToString()] = "___EmptyParameterString___";
            }
            outerMessage.Add(postMessage);
            outerMessage.Add(true);
            Dictionary<string, object> innerMap = new Dictionary<string, object>();
            innerMap["SyncDeviceLinkAllRecordsOfPulledEntityTypeSentKey"] = true;
            List<object> entitys = new List<object>();
            entitys.Add(DOMAIN_CONTACT);
            entitys.Add("com.apple.contacts.Group");
            innerMap["SyncDeviceLinkEntityNamesKey"] = entitys;
            outerMessage.Add(innerMap);
            sendMessage = ToolsHelper.Plist.PListReadWrite.writeXml(outerMessage);
            this.SendMessageGetReply(sendMessage, false);

        }
        #endregion
        #endregion


    }
    #endregion
}

/*
 * Drives one photo sync session with the device through callbacks raised by the IPod object.
 * StartSyncPhotoData subscribes the handlers and may send the opening sync request. The device
 * then calls OnSendMetadataSyncEvent, which creates or reads a local PhotoLibrary.plist, appends
 * one album entry, copies the file to /Photos/Sync on the device and sends the metadata reply.
 * OnTransferMediaFileEvent answers each requested asset with a file error, raises
 * SyncFinishedEvent and stops. Progress is tracked both in SyncStep here and in the IPod's
 * SyncHandleStep, and StopIOS5Sync or OnSyncCompleteEvent remove the handlers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using System.Data.SQLite;


using ToolsHelper;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using GarviVo.Transfer.Entity;
namespace GarviVo.Transfer.MediaTrans
{
    /// <summary>
    /// 照片同步类，用来支持IOS5及以上IPOD照片同步
    /// </summary>
    public class PhotoSync
    {
        /// <summary>
        /// 同步完成委托
        /// </summary>
        public delegate void SyncFinishedHandler();

        /// <summary>
        /// IPOD实例
        /// </summary>
        private IPod _ipod = null;

        /// <summary>
        /// 与IPOD交互信息
        /// </summary>
        protected AthServiceEntity athEntity;

        /// <summary>
        /// 照片数据库连接实例
        /// </summary>
        private SQLiteConnection _photoDBConnection;

        /// <summary>
        /// 同步步骤
        /// </summary>
        private int _syncStep;
        /// <summary>
        /// Records which callback last ran: 0 after construction, 1 in OnSendSyncRequestEvent, 2 in
        /// OnSendMetadataSyncEvent and 3 in OnTransferMediaFileEvent. Each handler sets it on
        /// entry, before it knows whether it will succeed.
        /// </summary>
        public int SyncStep
        {
            get { return _syncStep; }
            set { _syncStep = value; }
        }

        /// <summary>
        /// Local path of PhotoLibrary.plist, which is created when missing, rewritten with the new
        /// album and copied to the device. GetPhotoLibraryUUID derives the CurrentLibraryUUID.plist
        /// path by replacing that file name in this string.
        /// </summary>
        private string _cachePath = "";

        /// <summary>
        /// Directory that contains a PhotoData folder with Photos.sqlite. The database and its -shm
        /// and -wal files are copied up into this directory before they are read.
        /// </summary>
        private string _targetPath = "";

        /// <summary>
        /// Serialises OnTransferMediaFileEvent, so that two transfer callbacks on this instance
        /// report their errors and finish the sync one after the other.
        /// </summary>
        protected object locker = new object();

        /// <summary>
        /// Backing delegate for SyncFinishedEvent. The explicit accessors let
        /// OnTransferMediaFileEvent test it for null and invoke it directly.
        /// </summary>
        private SyncFinishedHandler _syncFinishedHandler;
        /// <summary>
        /// 同步结束时触发的事件
        /// </summary>
        public event SyncFinishedHandler SyncFinishedEvent
        {
            // Delegate.Combine appends the handler, and combining with a null field yields just
            // the new handler.
            add { _syncFinishedHandler = (SyncFinishedHandler)Delegate.Combine(_syncFinishedHandler, value); }
            // Delegate.Remove drops the last matching entry and leaves the field unchanged when
            // the handler was never added. Removing the only handler sets the field back to null.
            remove { _syncFinishedHandler = (SyncFinishedHandler)Delegate.Remove(_syncFinishedHandler, value); }
        }

        /// <summary>
        /// 照片同步构造方法
        /// </summary>
        /// <param name="ipod">IPOD实例</param>
        /// <param name="cachePath">Plist文件写入路径</param>
        /// <param name="targetPath">创建PhotoData所需资源的目录</param>
        public PhotoSync(IPod ipod, string cachePath, string targetPath)
        {
            // Nothing is sent to the device here; the session starts only when StartSyncPhotoData
            // is called.
            this.SyncStep = 0;
            this._ipod = ipod;
            this._cachePath = cachePath;
            this._targetPath = targetPath;
        }

        /// <summary>
        ///  开始同步IOS5以下多媒体中同步照片
        /// </summary>
        public void StartSyncPhotoData()
        {
            this._ipod.SyncHandleStep = 0;
            if (this._ipod != null)
            {
                athEntity = this._ipod.AthServiceInfo;
                bool resultValue = true;
                //设备IOS<5
                if (this._ipod.AthServiceInfo == null)
                {
                    //获取创建IOS5Sync对象所需的信息
                    resultValue = this._ipod.CreateIOS5Service();
                    // Read again because the value taken above was null. Every later handler sends
                    // through athEntity.ThreadValue.
                    athEntity = this._ipod.AthServiceInfo;
                }
                else
                {
                    //设备IOS>=5
                    resultValue = true;
                }

                //IOS5Sync对象创建成功
                if (resultValue)
                {
                    //添加回调事件
                    this._ipod.SendSyncRequestEvent += new IPod.SendSyncRequestHandler(OnSendSyncRequestEvent);
                    // Repeated calls add duplicate subscriptions, and each later removal takes out
                    // only one copy of each handler.
                    this._ipod.SendMetadataSyncEvent += new IPod.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
                    this._ipod.TransferMediaFileEvent += new IPod.TransferMediaFileHandler(OnTransferMediaFileEvent);
                    this._ipod.TransferMediaFileErrorEvent += new IPod.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
                    this._ipod.SyncCompleteEvent += new IPod.SyncCompleteHandler(OnSyncCompleteEvent);


                    // When AllowAthSync is false, nothing is sent here and the method returns with
                    // the handlers still subscribed. The device's SyncAllowed, read while the
                    // connection opened, may already have sent the request.
                    if (this._ipod.AllowAthSync && this.SyncStep == 0)
                    {
                        OnSendSyncRequestEvent();
                    }



                }
            }
        }

        /// <summary>
        /// 初始化，发起请求IOS5设备同步请求
        /// </summary>
        /// <returns>请求成功，返回默认的同步信息,失败返回null</returns>
        protected unsafe bool OnSendSyncRequestEvent()
        {
            // Builds three CoreFoundation objects for ATHostConnectionSendSyncRequest: the
            // dataclass array (Photo, Keybag), an anchor dictionary mapping Photo to "0", and the
            // host info dictionary. A failure sets SyncHandleStep to 4 and calls StopIOS5Sync;
            // success sets it to 1.
            SyncStep = 1;
            LogMessager.WriteInfo("[----------------------------Begin To Sync---------------------------------]");
            bool resultValue = true;
            // CoreFoundation.dll is loaded only to look up the exported kCFTypeArrayCallBacks
            // symbol, whose address is passed when both mutable arrays are created below. A zero
            // handle skips all sending and goes straight to the failure path.
            int hmod = DLLWrapper.LoadLibrary("CoreFoundation.dll");
            if (hmod == 0)
            {
                resultValue = false;
            }

            if (resultValue)
            {

                IntPtr intPtr = DLLWrapper.GetFunctionAddress(hmod, "kCFTypeArrayCallBacks");
                DLLWrapper.FreeLibrary(hmod);

                int result;

                //kCFBooleanTrue, This enables the device to stay connected while the sync session is active
                void* cFBoolean = (void*)((int)(*(int*)((void*)athEntity.CFBoolean)));
                // The value stored at athEntity.CFBoolean is read as a 32-bit integer and passed
                // as the boolean reference. A nonzero result skips the whole request and counts as
                // failure.
                result = iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, cFBoolean);
                if (result == 0)
                {
                    //int sync information dictionary ref
                    void* syncInfoDictRef = iTunesAPI.CFDictionaryCreateMutable(
                        0, 0,
                        athEntity.kCFTypeDictionaryKeyCallBacks,
                        athEntity.kCFTypeDictionaryValueCallBacks);

                    //LibraryID, ComputerName
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, iTunesAPI.StringToCFString("LibraryID").ToPointer(),
                        iTunesAPI.StringToCFString(athEntity.iTunesLibID).ToPointer());
                    // LibraryID and SyncHostName identify this host to the device in the sync info
                    // dictionary.
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, iTunesAPI.StringToCFString("SyncHostName").ToPointer(),
                        iTunesAPI.StringToCFString(athEntity.ComputerName).ToPointer());

                    //CFArrayRef, now sync have "Data" pare only
                    IntPtr syncedDataArrayRef = iTunesAPI.CFArrayCreateMutable(
                        0, 0,
                        (void*)intPtr);
                    iTunesAPI.CFArrayAppendValue(syncedDataArrayRef.ToPointer(), iTunesAPI.StringToCFString("Data").ToPointer());
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef,
                        iTunesAPI.StringToCFString("SyncedDataclasses")
                        .ToPointer(), syncedDataArrayRef.ToPointer());

                    //sync version
                    iTunesAPI.CFDictionarySetValue(syncInfoDictRef, iTunesAPI.StringToCFString("Version").ToPointer(),
                        iTunesAPI.StringToCFString(athEntity.iTunesVer).ToPointer());


                    //request to sync photo
                    void* supportArrayRef;
                    // Second dictionary carries the anchors sent with the request. Photo is "0" on
                    // every request, and the device's real anchor is read back later in
                    // OnSendMetadataSyncEvent.
                    void* syncPhotoDictRef = iTunesAPI.CFDictionaryCreateMutable(
                        0, 0,
                        athEntity.kCFTypeDictionaryKeyCallBacks,
                        athEntity.kCFTypeDictionaryValueCallBacks);

                    //DataclassAnchors 每次都要更新
                    iTunesAPI.CFDictionaryAddValue(syncPhotoDictRef, iTunesAPI.StringToCFString("Photo").ToPointer(), iTunesAPI.StringToCFString("0").ToPointer());

                    // Dataclasses requested: Photo plus Keybag, in an array created with the same
                    // callbacks as the Data array.
                    supportArrayRef = iTunesAPI.CFArrayCreateMutable(
                        0, 0,
                        (void*)intPtr).ToPointer();

                    iTunesAPI.CFArrayAppendValue(supportArrayRef, iTunesAPI.StringToCFString("Photo").ToPointer());
                    iTunesAPI.CFArrayAppendValue(supportArrayRef, iTunesAPI.StringToCFString("Keybag").ToPointer());


                    LogMessager.WriteInfo("Begin To ATHost Connection Send SyncRequest");
                    // Argument order is the dataclass array, then the anchor dictionary, then the
                    // host info dictionary. Only a zero return counts as success.
                    result = iTunesAPI.ATHostConnectionSendSyncRequest(athEntity.ThreadValue, supportArrayRef, syncPhotoDictRef, syncInfoDictRef);
                    if (result == 0)
                    {
                        resultValue = true;
                    }
                    else
                    {
                        resultValue = false;
                    }
                    LogMessager.WriteInfo("ATHost Connection Send SyncRequest End. val:" + result);
                }
                else
                {
                    resultValue = false;
                }

            }

            // SyncHandleStep 1 marks the request as sent. The value 4 is used on every failure
            // path and inside StopIOS5Sync.
            if (resultValue)
            {
                this._ipod.SyncHandleStep = 1;
            }
            else
            {
                this._ipod.SyncHandleStep = 4;
                StopIOS5Sync();
            }
            return resultValue;
        }

        /// <summary>
        /// 准备媒体资源
        /// </summary>
        /// <returns>成功返回元数据，失败返回null</returns>
        protected unsafe bool OnSendMetadataSyncEvent(int msgid)
        {
            // Answers the device's metadata request. It reads the device's last Photo anchor,
            // updates and uploads PhotoLibrary.plist, then replies with
            // ATHostConnectionSendMetadataSyncFinished. Any failing step leads to SyncHandleStep 4
            // and StopIOS5Sync; success sets it to 2.
            SyncStep = 2;
            bool resultValue = true;
            // Stays empty when the message has no Photo anchor and becomes "0" when conversion
            // throws. Whatever value results is echoed back unchanged in the reply.
            string remoteLastAnchor = "";

            IntPtr dataclassAnchors = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString("DataclassAnchors"));

            IntPtr remoteLastAnchorValue = iTunesAPI.CFDictionaryGetValue(dataclassAnchors.ToPointer(), iTunesAPI.StringToCFString("Photo"));
            if (!remoteLastAnchorValue.Equals(IntPtr.Zero))
            {
                try
                {
                    remoteLastAnchor = iTunesAPI.CFStringRefToString(remoteLastAnchorValue);
                }
                catch
                {
                    remoteLastAnchor = "0";
                }
            }
            //写入PhotoLibrary.plist;
            string writePath = "/Photos/Sync/PhotoLibrary.plist";
            // A fresh plist is created only when no cache file exists. Otherwise the existing file
            // is reused, including albums appended by earlier runs, so each sync adds one more
            // album entry.
            if (!File.Exists(_cachePath))
            {
                CreateNewPlist();
            }
            // ReadPhotoLibraryPlist also writes the updated file back. It returns false for an
            // empty plist or one without updates, and that ends the sync before anything is
            // written to the device.
            if (ReadPhotoLibraryPlist(_cachePath))
            {
                //写入Plist文件
                if (!_ipod.FileSystem.DirectoryExists("/Photos"))
                {
                    _ipod.FileSystem.CreateDirectory("/Photos");
                }
                if (!_ipod.FileSystem.DirectoryExists("/Photos/Sync"))
                {
                    _ipod.FileSystem.CreateDirectory("/Photos/Sync");
                }
                // The cache file itself is uploaded, so the device receives exactly the file
                // ReadPhotoLibraryPlist just rewrote.
                _ipod.FileSystem.CopyFileToDevice(_cachePath, writePath);
                // Same power assertion as in the sync request, sent again before the reply.
                void* cFBoolean = (void*)((int)(*(int*)((void*)athEntity.CFBoolean)));
                int result = iTunesAPI.ATHostConnectionSendPowerAssertion(athEntity.ThreadValue, cFBoolean);
                if (result == 0)
                {

                    void* removeDict = iTunesAPI.CFDictionaryCreateMutable(
                        0, 0,
                        athEntity.kCFTypeDictionaryKeyCallBacks,
                        athEntity.kCFTypeDictionaryValueCallBacks);
                    #region removeDict
                    // remove value kSyncStatusPhoto 0
                    int photoRemoveInt = 1;
                    // The int is boxed and pinned so that its address stays fixed while
                    // CFNumberCreate reads it. The Keybag and Photo entries are both created from
                    // this same pinned value of 1.
                    System.Runtime.InteropServices.GCHandle photoSyncRemoveHanlde = System.Runtime.InteropServices.GCHandle.Alloc(photoRemoveInt, System.Runtime.InteropServices.GCHandleType.Pinned);
                    void* photoSyncRemoveKeyPtr = (void*)photoSyncRemoveHanlde.AddrOfPinnedObject();

                    // SetValue and AddValue behave alike here because removeDict is new and its
                    // two keys differ.
                    iTunesAPI.CFDictionarySetValue(removeDict, iTunesAPI.StringToCFString("Keybag").ToPointer(),
                       iTunesAPI.CFNumberCreate(0, 3, photoSyncRemoveKeyPtr));


                    iTunesAPI.CFDictionaryAddValue(removeDict, iTunesAPI.StringToCFString("Photo").ToPointer(),
                       iTunesAPI.CFNumberCreate(0, 3, photoSyncRemoveKeyPtr));
                    photoSyncRemoveHanlde.Free();

                    #endregion
                    //Anchor info
                    void* updateAchorDicRef = iTunesAPI.CFDictionaryCreateMutable(
                        0, 0,
                        athEntity.kCFTypeDictionaryKeyCallBacks,
                        athEntity.kCFTypeDictionaryValueCallBacks);

                    // Anchor reply: Photo maps to the anchor the device sent. For example, "5" is
                    // returned as "5", or "" is returned when none was found.
                    iTunesAPI.CFDictionaryAddValue(updateAchorDicRef, iTunesAPI.StringToCFString("Photo").ToPointer(),
                       iTunesAPI.StringToCFString(remoteLastAnchor).ToPointer());

                    LogMessager.WriteInfo("Begin To ATHost Connection Send Metadata Sync Finished!");
                    // Arguments are the connection, the Keybag/Photo number dictionary, and then
                    // the anchor dictionary. A zero result means success.
                    result = iTunesAPI.ATHostConnectionSendMetadataSyncFinished(
                        athEntity.ThreadValue,
                        removeDict,
                        updateAchorDicRef);
                    LogMessager.WriteInfo("ATHost Connection Send Metadata Sync Finished End! val: " + result);
                    if (result == 0)
                    {
                        resultValue = true;
                    }
                    else
                    {
                        resultValue = false;
                    }

                }
                else
                {
                    resultValue = false;
                }
            }
            else
            {
                resultValue = false;
            }

            if (resultValue)
            {
                this._ipod.SyncHandleStep = 2;
            }
            else
            {
                this._ipod.SyncHandleStep = 4;
                StopIOS5Sync();
            }
            return resultValue;

        }

        /// <summary>
        /// 错误传递
        /// </summary>
        protected unsafe void OnTransferMediaFileErrorEvent(int msgid)
        {
            // GetAssetEntity always returns a list, so the loop does nothing when no photo assets
            // are listed. Each listed asset is reported with FileTransferErrorETunesDBError;
            // unlike OnTransferMediaFileEvent, this handler neither locks nor ends the sync.
            List<ParamsAssetEntity> assetIDList = GetAssetEntity(msgid);

            foreach (ParamsAssetEntity pae in assetIDList)
            {
                void* cfErrorNumber = (void*)(iTunesAPI.StringToCFString(pae.AssetID));
                void* cfErrorMediaType = (void*)(iTunesAPI.StringToCFString(pae.MediaTypeStr));
                iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, cfErrorNumber, cfErrorMediaType, (int)SendFileErrorType.FileTransferErrorETunesDBError);

            }
        }

        /// <summary>
        /// 传输媒体资源文件
        /// </summary>
        /// <returns>成功返回元数据，失败返回null</returns>
        protected unsafe bool OnTransferMediaFileEvent(int msgid)
        {
            // The whole handler runs under locker, so concurrent transfer callbacks report their
            // errors and finish one after another.
            lock (locker)
            {
                bool resultValue = true;
                this.SyncStep = 3;

                List<ParamsAssetEntity> assetIDList = GetAssetEntity(msgid);

                #region 错误回调
                // Every asset the device asks for is answered with a
                // FileTransferErrorETunesDBError file error, so no photo file is sent from this
                // handler.
                if (assetIDList != null && assetIDList.Count() > 0)
                {
                    foreach (ParamsAssetEntity pae in assetIDList)
                    {

                        void* cfErrorNumber = (void*)(iTunesAPI.StringToCFString(pae.AssetID));
                        void* cfErrorMediaType = (void*)(iTunesAPI.StringToCFString(pae.MediaTypeStr));
                        iTunesAPI.ATHostConnectionSendFileError(athEntity.ThreadValue, cfErrorNumber, cfErrorMediaType, (int)SendFileErrorType.FileTransferErrorETunesDBError);

                    }
                }
                #endregion

                #region 同步完成--停止同步
                LogMessager.WriteInfo("[----------------------------Sync End---------------------------------]");
                // Finishing depends on having a subscriber: with none attached, neither the event
                // nor StopIOS5Sync runs and the handlers stay subscribed.
                if (_syncFinishedHandler != null)
                {
                    _syncFinishedHandler();

                    //同步结束后停止ios5的同步
                    StopIOS5Sync();
                }
                #endregion

                // Always true; the result does not reflect the file-error calls made above.
                return resultValue;
            }
        }

        /// <summary>
        /// Builds the asset list from the message's AssetManifest dictionary, reading only its
        /// Photo entry. The list is empty, never null, when the manifest is absent.
        /// </summary>
        private List<ParamsAssetEntity> GetAssetEntity(int msgid)
        {
            List<ParamsAssetEntity> assetIDList = new List<ParamsAssetEntity>();

            IntPtr mediaAssetParamRef = iTunesAPI.ATCFMessageGetParam(msgid, iTunesAPI.StringToCFString("AssetManifest"));
            if (mediaAssetParamRef != IntPtr.Zero)
            {
                GetEachAssetEntity(assetIDList, mediaAssetParamRef, "Photo");
            }

            return assetIDList;
        }

        /// <summary>
        /// Expects paramValue to map MediaTypeStr to an array of dictionaries, each holding an
        /// AssetID string. Entries without AssetID are skipped, so three items with one lacking the
        /// key yield two entities. Every entity is tagged with MediaTypeStr.
        /// </summary>
        private static unsafe void GetEachAssetEntity(List<ParamsAssetEntity> AssetIDList, IntPtr paramValue, string MediaTypeStr)
        {
            int retUcs2Length = 0;
            IntPtr photoAssetParamArrayRef = IntPtr.Zero;
            photoAssetParamArrayRef = iTunesAPI.CFDictionaryGetValue(paramValue.ToPointer(), iTunesAPI.StringToCFString(MediaTypeStr));
            if (photoAssetParamArrayRef != IntPtr.Zero)
            {
                retUcs2Length = iTunesAPI.CFArrayGetCount(photoAssetParamArrayRef);
                for (int i = 0; i < retUcs2Length; i++)
                {
                    void* photoAssetDictRef = iTunesAPI.CFArrayGetValueAtIndex(photoAssetParamArrayRef.ToPointer(), i);
                    IntPtr assetIDValue = iTunesAPI.CFDictionaryGetValue(
                        photoAssetDictRef,
                        iTunesAPI.StringToCFString("AssetID"));
                    if (!assetIDValue.Equals(IntPtr.Zero))
                    {
                        string AssetID = iTunesAPI.CFStringRefToString(assetIDValue);
                        AssetIDList.Add(new ParamsAssetEntity() { AssetID = AssetID, MediaTypeStr = MediaTypeStr });
                    }
                }
            }
        }




        /// <summary>
        /// 结束同步
        /// </summary>
        protected bool OnSyncCompleteEvent()
        {
            // Runs when the device reports the session complete. It removes the same five handlers
            // StartSyncPhotoData added, then ends the device sync, and it always returns true.
            bool resultValue = true;
            //移除回调
            this._ipod.SendSyncRequestEvent -= new IPod.SendSyncRequestHandler(OnSendSyncRequestEvent);
            // Removing a new delegate instance works because delegates compare equal when they
            // share the same target and method.
            this._ipod.SendMetadataSyncEvent -= new IPod.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            this._ipod.TransferMediaFileEvent -= new IPod.TransferMediaFileHandler(OnTransferMediaFileEvent);
            this._ipod.TransferMediaFileErrorEvent -= new IPod.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
            this._ipod.SyncCompleteEvent -= new IPod.SyncCompleteHandler(OnSyncCompleteEvent);

            this._ipod.EndSync();

            return resultValue;
        }

        /// <summary>
        /// 停止照片同步
        /// </summary>
        public bool StopIOS5Sync()
        {
            // Sets the IPod step to 4 first, then unsubscribes the five handlers, so no further
            // device callbacks reach this instance.
            this._ipod.SyncHandleStep = 4;
            this._ipod.SendSyncRequestEvent -= new IPod.SendSyncRequestHandler(OnSendSyncRequestEvent);
            this._ipod.SendMetadataSyncEvent -= new IPod.SendMetadataSyncHandler(OnSendMetadataSyncEvent);
            this._ipod.TransferMediaFileEvent -= new IPod.TransferMediaFileHandler(OnTransferMediaFileEvent);
            this._ipod.TransferMediaFileErrorEvent -= new IPod.TransferMediaFileErrorHandler(OnTransferMediaFileErrorEvent);
            this._ipod.SyncCompleteEvent -= new IPod.SyncCompleteHandler(OnSyncCompleteEvent);

            // A sync-failed message with the NotEnoughSpace code is sent only when the connection
            // value is positive. The method returns true in every case.
            if (athEntity.ThreadValue > 0)
            {
                iTunesAPI.ATHostConnectionSendSyncFailed(athEntity.ThreadValue, (int)SendSyncFaildErrorType.NotEnoughSpace);
            }

            return true;
        }


        /// <summary>
        /// 向PhotoLibrary.plist写入信息
        /// </summary>
        /// <param name="readPath"></param>
        /// <returns></returns>
        private bool ReadPhotoLibraryPlist(string readPath)
        {
            // Both reads and rewrites the plist: it loads the root dictionary, appends one new
            // album to its updates list, then deletes the file and writes it again in binary form.
            // It returns false when the root is empty, when the updates key is missing or the list
            // is empty, or when writing throws.
            bool resultValue = true;
            // The cast throws if the plist root is not a dictionary, and that exception is not
            // caught in this method.
            Dictionary<string, Object> libMediaDict = (Dictionary<String, Object>)PListReadWrite.readPlist(readPath);
            if (libMediaDict != null && libMediaDict.Count > 0)
            {
                if (libMediaDict.ContainsKey("updates"))
                {
                    LogMessager.WriteInfo("Get Plist updates!");
                    List<object> updates = libMediaDict["updates"] as List<object>;
                    if (updates != null && updates.Count > 0)
                    {
                        LogMessager.WriteInfo("Begin To Plist AddFile Or NewAlbumAddFile!");
                        List<string> uuidList = new List<string>();
                        Dictionary<string, object> updatesObj = null;
                        foreach (object updatesAlbum in updates)
                        {
                            updatesObj = updatesAlbum as Dictionary<string, object>;
                            if (updatesObj.ContainsKey("uuid"))
                            {
                                // A null uuid value is collected as an empty string.
                                string uuid = updatesObj["uuid"] != null ? updatesObj["uuid"].ToString() : "";
                                uuidList.Add(uuid);
                            }
                        }
                        string formatUUID = "";
                        if (uuidList.Count > 0)
                        {
                            // Max picks the greatest uuid by default string comparison, not by
                            // numeric value.
                            formatUUID = uuidList.Max();
                        }
                        if (!string.IsNullOrEmpty(formatUUID))
                        {
                            // Example: "00000000-0000-0000-0000-000000000064" loses its dashes,
                            // and GetNumberAssetID strips the leading zeros to "64". Hex 64 is
                            // 100; adding one gives 101, or "65", and CreatePhotoUUID pads that
                            // back to "00000000-0000-0000-0000-000000000065". If stripping yields
                            // an empty string, formatUUID keeps the largest existing uuid.
                            string stringUUID = GetNumberAssetID(formatUUID.Replace("-", ""));
                            if (!string.IsNullOrEmpty(stringUUID))
                            {
                                // A base-16 conversion into Int32 accepts at most eight hex
                                // digits.
                                int intAssetID = Convert.ToInt32(stringUUID, 16);
                                intAssetID++;
                                formatUUID = CreatePhotoUUID(intAssetID.ToString("X"));
                            }
                        }
                        //添加文件添加期望信息
                        Dictionary<string, object> newAlbumInfo = CreateAlbumInfo(formatUUID);
                        // The album is appended to the same list object held inside libMediaDict,
                        // so writing libMediaDict below includes it.
                        updates.Add(newAlbumInfo);
                        LogMessager.WriteInfo("Plist AddFile Or NewAlbumAddFile End!");
                        try
                        {
                            LogMessager.WriteInfo("Begin To WriteBinary Sync Photo Plist!");
                            // The old file is deleted first, so the binary output replaces it
                            // entirely.
                            if (File.Exists(readPath))
                            {
                                File.Delete(readPath);
                            }
                            PListReadWrite.writeBinary(libMediaDict, readPath);
                            LogMessager.WriteInfo("WriteBinary Sync Photo Plist End!");

                            resultValue = true;

                        }
                        catch (Exception ex)
                        {
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);

                            resultValue = false;
                        }

                    }
                    else
                    {
                        resultValue = false;
                    }

                }
                else
                {
                    resultValue = false;
                }
            }
            else
            {
                resultValue = false;
            }

            return resultValue;
        }

        /// <summary>
        /// 创建Album所需的最小数据集
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> CreateAlbumInfo(string deviceUUID)
        {
            // Minimal album entry: name New Album, itemType Album, subclass 1, albumKey 0 and the
            // given uuid. An empty uuid falls back to the fixed value below.
            Dictionary<string, object> albumMinInfo = new Dictionary<string, object>();
            albumMinInfo.Add("albumName", "New Album");
            albumMinInfo.Add("itemType", "Album");
            albumMinInfo.Add("subclass", 1);
            if (string.IsNullOrEmpty(deviceUUID))
            {
                deviceUUID = "00000000-0000-0000-0000-000000000067";
            }
            albumMinInfo.Add("uuid", deviceUUID);
            albumMinInfo.Add("albumKey", 0);
            return albumMinInfo;
        }

        /// <summary>
        /// 检测是否为数字字符串
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        private bool IsCheckNumber(string inString)
        {
            // True only when every character satisfies char.IsNumber, which also accepts non-ASCII
            // digits and other numeric symbols. An empty string returns true because the loop
            // never runs.
            bool isCheckResult = true;
            for (int i = 0; i < inString.Length; i++)
            {
                if (!char.IsNumber(inString[i]))
                {
                    isCheckResult = false;
                }
            }
            return isCheckResult;
        }

        /// <summary>
        /// 创建UUID播放列表ID
        /// </summary>
        /// <param name="MaxUUID"></param>
        /// <returns></returns>
        private string CreatePhotoUUID(string MaxUUID)
        {
            // Right-aligns MaxUUID inside a 36-character all-zero uuid template by cutting as many
            // characters from the template's end as MaxUUID has. "65" gives
            // "00000000-0000-0000-0000-000000000065", and a full 36-character input replaces the
            // template entirely. Input longer than 36 characters makes Substring throw.
            string createUUID = "00000000-0000-0000-0000-000000000000";
            createUUID = createUUID.Substring(0, createUUID.Length - MaxUUID.Length);
            createUUID = createUUID + MaxUUID;
            return createUUID;
        }


        /// <summary>
        /// 去掉左边的0
        /// </summary>
        /// <param name="FormatString"></param>
        /// <returns></returns>
        private string GetNumberAssetID(string FormatString)
        {
            // Returns the text from the first character that is not '0', so "000064" gives "64".
            // When the first character is already nonzero, or the string is empty or all zeros,
            // the index stays 0 and the result is empty.
            string NumberAssetID = "";
            if (!string.IsNullOrEmpty(FormatString))
            {
                int iFirstIndex = 0;
                for (int j = 0; j < FormatString.Length; j++)
                {
                    if (FormatString[j].ToString() != "0")
                    {
                        iFirstIndex = j;
                        break;
                    }
                }
                if (iFirstIndex != 0)
                {
                    NumberAssetID = FormatString.Substring(iFirstIndex, FormatString.Length - iFirstIndex);
                }
            }
            return NumberAssetID;
        }


        /// <summary>
        /// 创建新的UIID
        /// </summary>
        /// <param name="MaxUUID"></param>
        /// <returns></returns>
        private string CreateNewUUID(string MaxUUID)
        {
            // Parses MaxUUID as hexadecimal, adds one and prints the result back in uppercase hex:
            // "FF" is 255, becomes 256 and prints as "100".
            int newAlbumID = Convert.ToInt32(MaxUUID, 16);
            newAlbumID++;
            return newAlbumID.ToString("X");
        }

        private void CreateNewPlist()
        {
            // Seed plist written when none is cached: libraryKind Folder, the library uuid from
            // GetPhotoLibraryUUID, and an updates list holding only the My Pictures album. Nothing
            // is written when _cachePath is empty.
            Dictionary<string, object> plist = new Dictionary<string, object>();
            plist.Add("libraryKind", "Folder");

            string libraryUUID = GetPhotoLibraryUUID();
            plist.Add("libraryUUID", libraryUUID);
            Dictionary<string, object> albumInfo = CreateNullPhotoLibrary();
            plist.Add("updates", new List<object> { albumInfo });
            if (!string.IsNullOrEmpty(_cachePath))
            {
                PListReadWrite.writeBinary(plist, _cachePath);
            }
        }

        /// <summary>
        /// 创建照片同步所需素材库
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, object> CreateNullPhotoLibrary()
        {
            // Default album: My Pictures, subclass 5. A full 36-character string passed to
            // CreatePhotoUUID comes back unchanged, so the uuid is exactly that literal.
            Dictionary<string, object> albumMinInfo = new Dictionary<string, object>();
            albumMinInfo.Add("albumName", "My Pictures");
            albumMinInfo.Add("itemType", "Album");
            albumMinInfo.Add("subclass", 5);
            string uuid = CreatePhotoUUID("00000000-0000-0000-0000-000000000064");
            albumMinInfo.Add("uuid", uuid);
            albumMinInfo.Add("albumKey", 0);
            return albumMinInfo;
        }


        /// <summary>
        /// 获取已同步信息
        /// </summary>
        /// <returns></returns>
        private string GetPhotoLibraryUUID()
        {
            // Sources are tried in order: the device's CurrentLibraryUUID.plist when it exists and
            // a cache path is set, otherwise the Z_UUID from the local Photos.sqlite copy. If the
            // chosen source yields nothing, a new Guid is used. The result is empty only when
            // _ipod is null.
            string photoLibraryUUID = "";
            if (_ipod != null)
            {
                string savePath = "/Photos/Sync/CurrentLibraryUUID.plist";
                if (_ipod.FileSystem.FileExists(savePath) && !string.IsNullOrEmpty(_cachePath))
                {
                    // The local copy is placed next to the cached PhotoLibrary.plist, under the
                    // name CurrentLibraryUUID.plist.
                    string localSavePath = _cachePath.Replace("PhotoLibrary.plist", "CurrentLibraryUUID.plist");
                    // Any earlier local copy is removed first, so the File.Exists check after the
                    // download sees only a freshly copied file.
                    if (File.Exists(localSavePath))
                    {
                        File.Delete(localSavePath);
                    }
                    _ipod.FileSystem.CopyFileFromDevice(savePath, localSavePath);

                    if (File.Exists(localSavePath))
                    {
                        try
                        {
                            object plistObj = PListReadWrite.readPlist(localSavePath);
                            if (plistObj != null)
                            {
                                Dictionary<string, object> plist = plistObj as Dictionary<string, object>;
                                if (plist != null && plist.Count > 0)
                                {
                                    if (plist.ContainsKey("libraryUUID"))
                                    {
                                        photoLibraryUUID = plist["libraryUUID"] != null ? plist["libraryUUID"].ToString() : "";
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Read or parse errors are logged and leave the uuid empty, which
                            // leads to a new Guid below.
                            LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                        }
                    }
                }
                else
                {
                    photoLibraryUUID = GetSQliteLibraryUUID();
                }
                if (string.IsNullOrEmpty(photoLibraryUUID))
                {
                    photoLibraryUUID = System.Guid.NewGuid().ToString();
                }
            }
            return photoLibraryUUID;
        }

        private string GetSQLiteDBPath()
        {
            //拷贝照片及视频数据库文件

            string returnPath = "";

            // Copies Photos.sqlite from _targetPath\PhotoData up into _targetPath, replacing any
            // earlier copy, and returns the copy's path, or empty when the source database is
            // missing. The -shm and -wal files are copied alongside because SQLite looks for them
            // next to the database file under the same base name.
            if (!string.IsNullOrEmpty(_targetPath))
            {
                string photoDataDir = Path.Combine(_targetPath, "PhotoData");

                string sqlitePath = Path.Combine(photoDataDir, "Photos.sqlite");
                if (!string.IsNullOrEmpty(sqlitePath) && File.Exists(sqlitePath))
                {
                    returnPath = Path.Combine(_targetPath, "Photos.sqlite");
                    if (File.Exists(returnPath))
                    {
                        File.Delete(returnPath);
                    }
                    File.Copy(sqlitePath, returnPath);
                }

                // These side files are copied even when the main database is absent, and their
                // paths are not returned.
                string shmPath = "";
                string shmSourcePath = Path.Combine(photoDataDir, "Photos.sqlite-shm");
                if (!string.IsNullOrEmpty(shmSourcePath) && File.Exists(shmSourcePath))
                {
                    shmPath = Path.Combine(_targetPath, "Photos.sqlite-shm");
                    if (File.Exists(shmPath))
                    {
                        File.Delete(shmPath);
                    }
                    File.Copy(shmSourcePath, shmPath);
                }

                string walPath = "";
                string walSourcePath = Path.Combine(photoDataDir, "Photos.sqlite-wal");
                if (!string.IsNullOrEmpty(walSourcePath) && File.Exists(walSourcePath))
                {
                    walPath = Path.Combine(_targetPath, "Photos.sqlite-wal");
                    if (File.Exists(walPath))
                    {
                        File.Delete(walPath);
                    }
                    File.Copy(walSourcePath, walPath);
                }


            }



            return returnPath;
        }

        /// <summary>
        /// 连接源数据库获取最大值UUID
        /// </summary>
        /// <returns></returns>
        private bool ConnectionDB(string DataBasePath)
        {
            bool iConnection = false;
            try
            {
                // Opens the connection into _photoDBConnection, which GetSQliteLibraryUUID queries
                // and CloseDB releases. It returns true when Open succeeds on the first try or on the retry.
                if (!string.IsNullOrEmpty(DataBasePath))
                {
                    _photoDBConnection = new SQLiteConnection("Data Source=" + DataBasePath + ";Version=3;");
                    _photoDBConnection.Open();
                    iConnection = true;
                }
                else
                {
                    iConnection = false;
                }
            }
            catch (Exception ex)
            {
                iConnection = false;
                try
                {
                    _photoDBConnection.Dispose();
                    _photoDBConnection = new SQLiteConnection("Data Source=" + DataBasePath + ";Version=3;");
                    _photoDBConnection.Open();
                    iConnection = true;
                }
                catch (Exception retryEx)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", retryEx.StackTrace, retryEx.Message), LogMessager.LogMessageType.Error);
                }
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return iConnection;
        }

        /// <summary>
        /// 关闭数据库连接
        /// </summary>
        private void CloseDB()
        {
            // The null check covers the case where ConnectionDB never created a connection.
            if (_photoDBConnection != null)
            {
                _photoDBConnection.Close();
                _photoDBConnection.Dispose();
            }
        }

        private string GetSQliteLibraryUUID()
        {
            string photoLibraryUUID = "";
            string sqliteDBPath = GetSQLiteDBPath();
            // The query runs only when a local copy of the database exists and its connection
            // opened.
            if (!string.IsNullOrEmpty(sqliteDBPath) && File.Exists(sqliteDBPath) && ConnectionDB(sqliteDBPath))
            {
                StringBuilder sqlString = new StringBuilder();
                // Z_METADATA is read for its Z_UUID column. Only the first row is used, and a NULL
                // value gives an empty string.
                sqlString.Append("SELECT Z_UUID FROM Z_METADATA");
                string sql = sqlString.ToString();
                using (SQLiteCommand command = new SQLiteCommand(sql, _photoDBConnection))
                {
                    using (SQLiteDataReader sqliteReader = command.ExecuteReader())
                    {
                        if (sqliteReader.HasRows)
                        {
                            if (sqliteReader.Read())
                            {
                                photoLibraryUUID = sqliteReader["Z_UUID"] != DBNull.Value ? sqliteReader["Z_UUID"].ToString() : "";
                            }
                        }
                    }
                }
                // Closed right after the single read, so each call copies and opens the database
                // anew.
                CloseDB();
            }
            return photoLibraryUUID;
        }

    }
}

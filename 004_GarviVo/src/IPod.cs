using System;
using System.Collections.Generic;
using System.IO;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using ToolsHelper.SysLog;
using GarviVo.Parsers;
using GarviVo.Parsers.Artwork;
using GarviVo.Parsers.iTunesDB;
using GarviVo.Parsers.PlayCounts;
using GarviVo.Parsers.Recordings;
using GarviVo.Transfer.MediaTrans;
using GarviVo.Parsers.Purchases;
using GarviVo.Transfer.Entity;
using GarviVo.Transfer;
using GarviVo.Parsers.Photo;
using GarviVo.Util;

namespace GarviVo
{
    public class IPod
    {
        // Fields
        internal MusicDatabase _musicDatabase;
        private ArtworkDB _artworkDB;
        private PhotoDB _photoDB;
        List<SupportedArtworkFormat> _supportedArtworkFormats = new List<SupportedArtworkFormat>();
        private DeviceFileSystem _fileSystem;
        private DeviceFileSystem _jailbreakFileSystem;
        private IDeviceInfo _deviceInfo;
        private IdGenerator _idGenerator;
        private bool isMisicDBLoading = false;
        AutoResetEvent musicDBEvent = new AutoResetEvent(false);
        private bool _mediaDamage = false;
        private bool _uIDislay = true;
        private bool _isJailbreaked = false;
        private IPhoneConnector.ConnetTypeEnum _podConnectType;
        private RecordingFile recording;
        private AthServiceEntity _athServiceInfo;
        private PurchasesInfo _purchases;
        private AirSync airSync;
        private byte[] grappaData;
        private uint _reBindListValue= uint.MaxValue;
        internal bool listenState = false;
        internal double SyncHandleStep = 0;
        private MessageDispatchHandle messageDispatchHandler;
        private SendSyncRequestHandler sendSyncRequestHandler;
        private SendMetadataSyncHandler sendMetadataSyncHandler;
        private TransferMediaFileHandler transferMediaFileHandler;
        private TransferMediaFileErrorHandler transferMediaFileErrorHandler;
        private SyncCompleteHandler syncCompleteHandler;
        private SyncFailedHandler syncFailedHandler;
        private SyncAssetMetricsHandler syncAssetMetricsHandler;
        public byte[] GrappaData
        {
            get { return grappaData; }
            set { grappaData = value; }
        }
        // Constructors
        internal IPod(DeviceFileSystem fileSystem, IPodLoadAction loadAction)
        {
            _fileSystem = fileSystem;
            _fileSystem.IPod=this;
            IPhoneConnector.IPhone phone=GetPhone();
            LogMessager.WriteDebug("Create IPod  GetPhone() in structure.");
            if (phone!=null)
            {
                _podConnectType = phone.ConnectType;
                if (phone.JailbreakIPhone!=null)
                {
                    LogMessager.WriteDebug("Device is Jailbreak device in structure.");
                    IPhoneFileSystem iPhoneFileSystem = ((IPhoneFileSystem)fileSystem).Clone();
                    iPhoneFileSystem.Phone = phone.JailbreakIPhone;
                    _jailbreakFileSystem = iPhoneFileSystem;
                    _isJailbreaked = true;
                }
            }
            else
            {
                _podConnectType = IPhoneConnector.ConnetTypeEnum.USBConnect;
            }
            LogMessager.WriteDebug("Excute Refresh() in structure start.");
            Refresh();
            LogMessager.WriteDebug("Excute Refresh() in structure start.");
            LogMessager.WriteDebug("Excute new Session in structure start.");
            Session = new Session(this);
             LogMessager.WriteDebug("Excutenew Session in structure start.");
            LogMessager.WriteDebug("Create IPod structure is finished.");
        }
        public unsafe bool CreateIOS5Service(){
            bool isSuccess = false;
            try
            {
                if (AthServiceInfo == null)
                {
                    if (this._deviceInfo.IsAirSync)
                    {
                        this._athServiceInfo = new AthServiceEntity();
                        string iTunesVersion = GlobalTools.GetiTunesVersion();
                        _athServiceInfo.iTunesVer = string.IsNullOrEmpty(iTunesVersion) ? "11.1.5.5" : iTunesVersion;
                        _athServiceInfo.iTunesLibID = string.IsNullOrEmpty(iTunesVersion) ? "11.1.5.5" : iTunesVersion;
                        if (!(string.IsNullOrEmpty(AthServiceInfo.iTunesVer) || string.IsNullOrEmpty(AthServiceInfo.iTunesLibID)))
                        {
                            this._athServiceInfo.ThreadValue = iTunesAPI.ATHostConnectionCreateWithLibrary((void*)iTunesAPI.StringToCFString(AthServiceInfo.iTunesLibID), (void*)iTunesAPI.StringToCFString(this.FileSystem.GetProvider().DeviceId), 0);
                            int handle = DLLWrapper.LoadLibrary("CoreFoundation.dll");
                            if (handle != 0)
                            {
                                this._athServiceInfo.CFBoolean = DLLWrapper.GetFunctionAddress(handle, "kCFBooleanTrue");
                                this._athServiceInfo.kCFTypeDictionaryKeyCallBacks = DLLWrapper.GetFunctionAddress(handle, "kCFTypeDictionaryKeyCallBacks");
                                this._athServiceInfo.kCFTypeDictionaryValueCallBacks = DLLWrapper.GetFunctionAddress(handle, "kCFTypeDictionaryValueCallBacks");
                                DLLWrapper.FreeLibrary(handle);
                                int status = 0;
                                IntPtr hObject = (IntPtr)Marshal.ReadInt32(this._athServiceInfo.CFBoolean);
                                status = iTunesAPI.ATHostConnectionSendPowerAssertion(this._athServiceInfo.ThreadValue, (void*)hObject);
                                if (status == 0)
                                {
                                    status = iTunesAPI.ATHostConnectionRetain(this._athServiceInfo.ThreadValue);
                                    if (status == 0)
                                    {
                                        void* mem = iTunesAPI.CFDictionaryCreateMutable(0, 0, this._athServiceInfo.kCFTypeDictionaryKeyCallBacks, this._athServiceInfo.kCFTypeDictionaryValueCallBacks);
                                        this._athServiceInfo.ComputerName = Environment.MachineName;
                                        iTunesAPI.CFDictionarySetValue(mem, (void*)iTunesAPI.StringToCFString("LibraryID"), (void*)iTunesAPI.StringToCFString(this._athServiceInfo.iTunesLibID));
                                        iTunesAPI.CFDictionarySetValue(mem, (void*)iTunesAPI.StringToCFString("SyncHostName"), (void*)iTunesAPI.StringToCFString(this._athServiceInfo.ComputerName));
                                        IntPtr value = iTunesAPI.CFArrayCreateMutable(0, 0, null);
                                        iTunesAPI.CFDictionarySetValue(mem, (void*)iTunesAPI.StringToCFString("SyncedDataclasses"), (void*)value);
                                        iTunesAPI.CFDictionarySetValue(mem, (void*)iTunesAPI.StringToCFString("Version"), (void*)iTunesAPI.StringToCFString(this._athServiceInfo.iTunesVer));
                                        status = iTunesAPI.ATHostConnectionSendHostInfo(this._athServiceInfo.ThreadValue, mem);
                                        if (status == 0)
                                        {
                                            isSuccess = true;
                                        }
                                    }
                                }
                            }
                        }

                    }
                   
                    if (isSuccess == false)
                    {
                        this._athServiceInfo = null;
                        GC.Collect();
                    }
                    else
                    {
                        this.StartAthListenMessage();
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return isSuccess;
        }
        public bool StartAthListenMessage()
        {
            this.listenState = true;
            try
            {
                while (this.messageDispatchHandler != null)
                {
                    this.MessageDispatchEvent -= OnMessageDispatchEvent;
                    this.messageDispatchHandler = null;
                }
                this.MessageDispatchEvent += new MessageDispatchHandle(this.OnMessageDispatchEvent);
                this.ListenAthThread=new Thread(ReadMessage);
                this.ListenAthThread.Name = "Listen Ath Message Thread";
                this.ListenAthThread.Start();
            }
            catch
            {
            }
            if ((this.ListenAthThread != null) && (this.ListenAthThread.ThreadState != ThreadState.Running))
            {
                return true;
            }
            return false;
        }

        public delegate void MessageDispatchHandle(string messageName, int msgid);

        public delegate bool SendMetadataSyncHandler(int msgid);

        public delegate bool SendSyncRequestHandler();

        public delegate void SyncAssetMetricsHandler(object AssetMetricesData);

        public delegate bool SyncCompleteHandler();

        public delegate void SyncFailedHandler();

        public delegate void TransferMediaFileErrorHandler(int msgid);

        public delegate bool TransferMediaFileHandler(int msgid);

        public event MessageDispatchHandle MessageDispatchEvent
        {
            add
            {
                MessageDispatchHandle messageDispatchEvent;
                MessageDispatchHandle comparand;
                do
                {
                    messageDispatchEvent = this.messageDispatchHandler;
                    comparand = messageDispatchEvent;
                    MessageDispatchHandle combined = (MessageDispatchHandle)Delegate.Combine(comparand, value);
                    messageDispatchEvent = Interlocked.CompareExchange<MessageDispatchHandle>(ref this.messageDispatchHandler, combined, comparand);
                }
                while (messageDispatchEvent != comparand);
            }
            remove
            {
                MessageDispatchHandle messageDispatchEvent;
                MessageDispatchHandle source;
                do
                {
                    messageDispatchEvent = this.messageDispatchHandler;
                    source = messageDispatchEvent;
                    MessageDispatchHandle remaining = (MessageDispatchHandle)Delegate.Remove(source, value);
                    messageDispatchEvent = Interlocked.CompareExchange<MessageDispatchHandle>(ref this.messageDispatchHandler, remaining, source);
                }
                while (messageDispatchEvent != source);
            }
        }

        public event SendSyncRequestHandler SendSyncRequestEvent
        {
            add
            {
                SendSyncRequestHandler sendSyncRequestEvent;
                SendSyncRequestHandler comparand;
                do
                {
                    sendSyncRequestEvent = this.sendSyncRequestHandler;
                    comparand = sendSyncRequestEvent;
                    SendSyncRequestHandler combined = (SendSyncRequestHandler)Delegate.Combine(comparand, value);
                    sendSyncRequestEvent = Interlocked.CompareExchange<SendSyncRequestHandler>(ref this.sendSyncRequestHandler, combined, comparand);
                }
                while (sendSyncRequestEvent != comparand);
            }
            remove
            {
                SendSyncRequestHandler sendSyncRequestEvent;
                SendSyncRequestHandler source;
                do
                {
                    sendSyncRequestEvent = this.sendSyncRequestHandler;
                    source = sendSyncRequestEvent;
                    SendSyncRequestHandler remaining = (SendSyncRequestHandler)Delegate.Remove(source, value);
                    sendSyncRequestEvent = Interlocked.CompareExchange<SendSyncRequestHandler>(ref this.sendSyncRequestHandler, remaining, source);
                }
                while (sendSyncRequestEvent != source);
            }
        }

        public event SendMetadataSyncHandler SendMetadataSyncEvent
        {
            add
            {
                SendMetadataSyncHandler sendMetadataSyncEvent;
                SendMetadataSyncHandler comparand;
                do
                {
                    sendMetadataSyncEvent = this.sendMetadataSyncHandler;
                    comparand = sendMetadataSyncEvent;
                    SendMetadataSyncHandler combined = (SendMetadataSyncHandler)Delegate.Combine(comparand, value);
                    sendMetadataSyncEvent = Interlocked.CompareExchange<SendMetadataSyncHandler>(ref this.sendMetadataSyncHandler, combined, comparand);
                }
                while (sendMetadataSyncEvent != comparand);
            }
            remove
            {
                SendMetadataSyncHandler sendMetadataSyncEvent;
                SendMetadataSyncHandler source;
                do
                {
                    sendMetadataSyncEvent = this.sendMetadataSyncHandler;
                    source = sendMetadataSyncEvent;
                    SendMetadataSyncHandler remaining = (SendMetadataSyncHandler)Delegate.Remove(source, value);
                    sendMetadataSyncEvent = Interlocked.CompareExchange<SendMetadataSyncHandler>(ref this.sendMetadataSyncHandler, remaining, source);
                }
                while (sendMetadataSyncEvent != source);
            }
        }

        public event TransferMediaFileHandler TransferMediaFileEvent
        {
            add
            {
                TransferMediaFileHandler transferMediaFileEvent;
                TransferMediaFileHandler comparand;
                do
                {
                    transferMediaFileEvent = this.transferMediaFileHandler;
                    comparand = transferMediaFileEvent;
                    TransferMediaFileHandler combined = (TransferMediaFileHandler)Delegate.Combine(comparand, value);
                    transferMediaFileEvent = Interlocked.CompareExchange<TransferMediaFileHandler>(ref this.transferMediaFileHandler, combined, comparand);
                }
                while (transferMediaFileEvent != comparand);
            }
            remove
            {
                TransferMediaFileHandler transferMediaFileEvent;
                TransferMediaFileHandler source;
                do
                {
                    transferMediaFileEvent = this.transferMediaFileHandler;
                    source = transferMediaFileEvent;
                    TransferMediaFileHandler remaining = (TransferMediaFileHandler)Delegate.Remove(source, value);
                    transferMediaFileEvent = Interlocked.CompareExchange<TransferMediaFileHandler>(ref this.transferMediaFileHandler, remaining, source);
                }
                while (transferMediaFileEvent != source);
            }
        }

        public event TransferMediaFileErrorHandler TransferMediaFileErrorEvent
        {
            add
            {
                TransferMediaFileErrorHandler transferMediaFileErrorEvent;
                TransferMediaFileErrorHandler comparand;
                do
                {
                    transferMediaFileErrorEvent = this.transferMediaFileErrorHandler;
                    comparand = transferMediaFileErrorEvent;
                    TransferMediaFileErrorHandler combined = (TransferMediaFileErrorHandler)Delegate.Combine(comparand, value);
                    transferMediaFileErrorEvent = Interlocked.CompareExchange<TransferMediaFileErrorHandler>(ref this.transferMediaFileErrorHandler, combined, comparand);
                }
                while (transferMediaFileErrorEvent != comparand);
            }
            remove
            {
                TransferMediaFileErrorHandler transferMediaFileErrorEvent;
                TransferMediaFileErrorHandler source;
                do
                {
                    transferMediaFileErrorEvent = this.transferMediaFileErrorHandler;
                    source = transferMediaFileErrorEvent;
                    TransferMediaFileErrorHandler remaining = (TransferMediaFileErrorHandler)Delegate.Remove(source, value);
                    transferMediaFileErrorEvent = Interlocked.CompareExchange<TransferMediaFileErrorHandler>(ref this.transferMediaFileErrorHandler, remaining, source);
                }
                while (transferMediaFileErrorEvent != source);
            }
        }

        public event SyncCompleteHandler SyncCompleteEvent
        {
            add
            {
                SyncCompleteHandler syncCompleteEvent;
                SyncCompleteHandler comparand;
                do
                {
                    syncCompleteEvent = this.syncCompleteHandler;
                    comparand = syncCompleteEvent;
                    SyncCompleteHandler combined = (SyncCompleteHandler)Delegate.Combine(comparand, value);
                    syncCompleteEvent = Interlocked.CompareExchange<SyncCompleteHandler>(ref this.syncCompleteHandler, combined, comparand);
                }
                while (syncCompleteEvent != comparand);
            }
            remove
            {
                SyncCompleteHandler syncCompleteEvent;
                SyncCompleteHandler source;
                do
                {
                    syncCompleteEvent = this.syncCompleteHandler;
                    source = syncCompleteEvent;
                    SyncCompleteHandler remaining = (SyncCompleteHandler)Delegate.Remove(source, value);
                    syncCompleteEvent = Interlocked.CompareExchange<SyncCompleteHandler>(ref this.syncCompleteHandler, remaining, source);
                }
                while (syncCompleteEvent != source);
            }
        }

        public event SyncFailedHandler SyncFailedEvent
        {
            add
            {
                SyncFailedHandler syncFailedEvent;
                SyncFailedHandler comparand;
                do
                {
                    syncFailedEvent = this.syncFailedHandler;
                    comparand = syncFailedEvent;
                    SyncFailedHandler combined = (SyncFailedHandler)Delegate.Combine(comparand, value);
                    syncFailedEvent = Interlocked.CompareExchange<SyncFailedHandler>(ref this.syncFailedHandler, combined, comparand);
                }
                while (syncFailedEvent != comparand);
            }
            remove
            {
                SyncFailedHandler syncFailedEvent;
                SyncFailedHandler source;
                do
                {
                    syncFailedEvent = this.syncFailedHandler;
                    source = syncFailedEvent;
                    SyncFailedHandler remaining = (SyncFailedHandler)Delegate.Remove(source, value);
                    syncFailedEvent = Interlocked.CompareExchange<SyncFailedHandler>(ref this.syncFailedHandler, remaining, source);
                }
                while (syncFailedEvent != source);
            }
        }

        public event SyncAssetMetricsHandler SyncAssetMetricsEvent
        {
            add
            {
                SyncAssetMetricsHandler syncAssetMetricsEvent;
                SyncAssetMetricsHandler comparand;
                do
                {
                    syncAssetMetricsEvent = this.syncAssetMetricsHandler;
                    comparand = syncAssetMetricsEvent;
                    SyncAssetMetricsHandler combined = (SyncAssetMetricsHandler)Delegate.Combine(comparand, value);
                    syncAssetMetricsEvent = Interlocked.CompareExchange<SyncAssetMetricsHandler>(ref this.syncAssetMetricsHandler, combined, comparand);
                }
                while (syncAssetMetricsEvent != comparand);
            }
            remove
            {
                SyncAssetMetricsHandler syncAssetMetricsEvent;
                SyncAssetMetricsHandler source;
                do
                {
                    syncAssetMetricsEvent = this.syncAssetMetricsHandler;
                    source = syncAssetMetricsEvent;
                    SyncAssetMetricsHandler remaining = (SyncAssetMetricsHandler)Delegate.Remove(source, value);
                    syncAssetMetricsEvent = Interlocked.CompareExchange<SyncAssetMetricsHandler>(ref this.syncAssetMetricsHandler, remaining, source);
                }
                while (syncAssetMetricsEvent != source);
            }
        }
        public void ReadMessage()
        {
            string messageName = "";
            if (AthServiceInfo != null)
            {
                int msgCount = 0;
                while (AthServiceInfo != null && AthServiceInfo.ThreadValue != 0)
                {
                    if (!listenState)
                        break;
                    int msgid = iTunesAPI.ATHostConnectionReadMessage(AthServiceInfo.ThreadValue);
                    if (msgid != 0)
                    {
                        messageName = MessageGetName(msgid);

                        if (messageDispatchHandler != null)
                        {
                            if ("ReadyForSync".Equals(messageName))
                            {
                                byte[] data = GetGrappaData(msgid);
                                this.GrappaData = data;
                            }
                            messageDispatchHandler(messageName, msgid);
                        }
                        LogMessager.WriteDebug(messageName);
                        msgCount++;

                    }
                    Thread.Sleep(100);
                }
            }
        }

        private void OnMessageDispatchEvent(string messageName, int msgid)
        {            
            LogMessager.WriteDebug(string.Format("Message is {0}", messageName));
            switch (messageName)
            {
                case "SyncAllowed":
                    {
                        if (!AllowAthSync)
                            AllowAthSync = true;
                        if (SyncHandleStep == 0)
                        {
                            Thread startSyncThread = new Thread(delegate()
                            {
                                if (this.sendSyncRequestHandler != null)
                                {
                                    this.sendSyncRequestHandler();
                                }
                            });
                            startSyncThread.Start();
                        }
                        break;
                    }
                case "ReadyForSync":
                    {                        
                        if (SyncHandleStep == 1)
                        {
                            Thread metaDataSyncThread = new Thread(delegate()
                            {
                                if (this.sendMetadataSyncHandler != null)
                                {
                                    this.sendMetadataSyncHandler(msgid);
                                }
                            });
                            metaDataSyncThread.Start();
                        }
                        break;
                    }
                case "AssetManifest":
                    {
                        if (SyncHandleStep != 4)
                        {
                            Thread transferMediaFileThread = new Thread(delegate()
                            {
                                if (this.transferMediaFileHandler != null)
                                {
                                    this.transferMediaFileHandler(msgid);
                                }
                            });
                            transferMediaFileThread.Start();
                        }
                        break;
                    }
                case "SyncFinished":
                    {
                        Thread syncCompleteThread = new Thread(delegate()
                        {
                            if (this.syncCompleteHandler != null)
                            {
                                this.syncCompleteHandler();
                            }
                        });
                        syncCompleteThread.Start();
                        break;
                    }
                case "SyncFailed":
                    {
                        Thread syncFailedThread = new Thread(delegate()
                        {
                            if (this.syncFailedHandler != null)
                            {
                                this.syncFailedHandler();
                            }
                        });
                        syncFailedThread.Start();
                        break;
                    }
                case "ConnectionInvalid":
                    {
                        CloseSync();
                        break;
                    }
            }
        }
        private unsafe string MessageGetName(int msgid)
        {
            string messageName = "";
            if (iTunesAPI.CFDictionaryContainsKey((IntPtr)msgid, (void*)iTunesAPI.StringToCFString("Command")))
            {
                IntPtr MsgNamePtr = iTunesAPI.ATCFMessageGetName(msgid);
                messageName = iTunesAPI.CFStringRefToString(MsgNamePtr);
            }
            return messageName;

        }
        public bool ManualStopIOS5Service()
        {
            return CloseSync();
        }

        internal bool CloseSync()
        {
            bool isSuccess = false;
            this.listenState = false;
            AllowAthSync = false;
            if (AthServiceInfo != null)
            {
                if (AthServiceInfo.ThreadValue > 0)
                {
                    try
                    {
                        iTunesAPI.ATHostConnectionInvalidate(AthServiceInfo.ThreadValue);
                        iTunesAPI.ATHostConnectionRelease(AthServiceInfo.ThreadValue);
                        isSuccess = true;
                    }
                    catch
                    {
                    }
                }

                _athServiceInfo = null;
            }
            return isSuccess;
        }

        public Thread ListenAthThread
        {
            get { return _listenAthThread; }
            set { _listenAthThread = value; }
        }

        private Thread _listenAthThread;
        public bool AllowAthSync
        {
            get { return _allowAthSync; }
            set { _allowAthSync = value; }
        }
        private bool _allowAthSync = false;
        // Methods
        public void Refresh()
        {
            LogMessager.WriteDebug("Excute Refresh method start in IPod.");
            _deviceInfo = _fileSystem.QueryDeviceInfo(this);
            LogMessager.WriteDebug("Excute Refresh method end in IPod.");
            LogMessager.WriteInfo("===============================================");
            LogMessager.WriteInfo(string.Format("DeviceName: {0}", _deviceInfo.DeviceName));
            LogMessager.WriteInfo(string.Format("Family: {0}", _deviceInfo.Family));
            LogMessager.WriteInfo(string.Format("Serial Number: {0}", _deviceInfo.SerialNumber));
            LogMessager.WriteInfo(string.Format("UUID: {0}", _deviceInfo.SerialNumberForHashing));
            LogMessager.WriteInfo(string.Format("Version: {0}", _deviceInfo.Version));
            LogMessager.WriteInfo(string.Format("WifiConnection: {0}", _deviceInfo.IsWifiConnection));
            LogMessager.WriteInfo(string.Format("Jailbreaked: {0}", IsJailbreaked));
            LogMessager.WriteInfo("===============================================");
        }

        public void RefreshArtWork()
        {
            _artworkDB = new ArtworkDB(this);
            _artworkDB.Parse();
        }
        public void RefreshMusicWithAirSync()
        {
            RefreshMusic();
        }
        public void StartAirSyncForSyncPlaylistAndPlaycount()
        {
            if (this.DeviceInfo.IsAirSync && !this.DeviceInfo.IsWifiConnection)
            {
                 airSync = new AirSync(this, SyncCtrType.Refresh);
                airSync.SyncFinishedEvent += new AirSync.SyncFinishedHandler(airSync_SyncFinishedEvent);
                airSync.StartSync();
            }
        }

        void airSync_SyncFinishedEvent()
        {
            if (airSync != null)
            {
                airSync.SyncFinishedEvent -= new AirSync.SyncFinishedHandler(airSync_SyncFinishedEvent);
            }
        }

        public void ParseCDB()
        {
            try
            {
                _musicDatabase = new MusicDatabase(this);
                _musicDatabase.Parse();
            }
            catch (Exception ex)
            {
                _mediaDamage = true;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }

        }
        public void RefreshMusic()
        {
            try
            {
                while (isMisicDBLoading)
                {
                    musicDBEvent.WaitOne();
                    musicDBEvent.Set();
                    return;
                }
                isMisicDBLoading = true;
                _musicDatabase = new MusicDatabase(this);
                _musicDatabase.Parse();
                try
                {
                    _artworkDB = new ArtworkDB(this);
                    _artworkDB.Parse();
                }
                catch
                {
                }
                if (_musicDatabase != null)
                {
                    try
                    {
                        PlayCounts playcount = new PlayCounts(_musicDatabase);
                        playcount.MergeChanges();
                        SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.WriteInfo(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message));
                    }
                }
                if (_musicDatabase != null && DeviceInfo.IsIosDevice)
                {
                    try
                    {
                        Parsers.SyncPlaylist.ISyncPlaylistToCDB syncInstance = Parsers.SyncPlaylist.SyncPlaylistFactory.GetSyncInstance(this);
                        syncInstance.StartSync();
                        if (_musicDatabase.IsDirty)
                        {
                            SaveChanges();
                        }
                        syncInstance.CleanUp();
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
                try
                {
                    if (_purchases != null)
                    {
                        PurchaseOperation purchaseOperation = new PurchaseOperation(this);
                        if (purchaseOperation.CheckForUpdate(_purchases.LastUpdateTime))
                        {
                            _purchases = purchaseOperation.GetPurchases();
                        }
                        Parsers.Purchases.Purchases purchases = new Parsers.Purchases.Purchases(this);
                        if (purchases.CheckForUpdate(_purchases.LastUpdateTime))
                        {
                            PurchasesInfo purchaseInfo = purchases.GetPurchases();
                            if (_purchases != null)
                            {
                                _purchases.PurchasesTracks.AddRange(purchaseInfo.PurchasesTracks);
                            }
                            else { _purchases = purchaseInfo; }
                        }
                    }
                    else
                    {
                        PurchaseOperation purchaseOperation = new PurchaseOperation(this);
                        _purchases = purchaseOperation.GetPurchases();
                        Parsers.Purchases.Purchases purchases = new Parsers.Purchases.Purchases(this);
                        PurchasesInfo purchaseInfo = purchases.GetPurchases();
                        if (_purchases != null)
                        {
                            _purchases.PurchasesTracks.AddRange(purchaseInfo.PurchasesTracks);
                        }
                        else { _purchases = purchaseInfo; }
                    }
                }
                catch (Exception ex)
                {
                    ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }

                _idGenerator = new IdGenerator(this);
                _mediaDamage = false;
            }
            catch (OutOfDiskSpaceException outOfSpace)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", outOfSpace.StackTrace, outOfSpace.Message), LogMessager.LogMessageType.Error);
                throw new OutOfDiskSpaceException(outOfSpace.MessageId, outOfSpace.MsgParas);
            }
            catch (InvalidIPodDriveException notFound)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", notFound.StackTrace, notFound.Message), LogMessager.LogMessageType.Error);
                throw new BaseCalrivioTransLibException("MSG_COM_Device_Database_Not_Exist", new string[] { DeviceInfo.DeviceName });
            }
            catch (Exception ex)
            {
                _mediaDamage = true;
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            finally
            {
                LogMessager.WriteInfo("RefreshMusic finally");
                isMisicDBLoading = false;
                musicDBEvent.Set();

            }
        }
        public void WaitForMusicDBReady()
        {
            while (isMisicDBLoading)
            {
                musicDBEvent.WaitOne();
            }
            musicDBEvent.Set();
            if (_musicDatabase == null)
            {
                RefreshMusic();
            }
        }
        public void RefreshDeviceInfo()
        {
            LogMessager.WriteDebug("Excute RefreshDeviceInfo method start in IPod.");
            _deviceInfo = _fileSystem.QueryDeviceInfo(this);
            LogMessager.WriteDebug("Excute RefreshDeviceInfo method end in IPod.");
        }

        public long RefreshTotalDataAvailable()
        {
            RefreshDeviceInfo();
            if (_deviceInfo != null)
            {
                return _deviceInfo.TotalDataAvailable;
            }
            return 0;
        }

        public void RefreshAppUsage()
        {
            IPhoneConnector.IPhone phone = this.GetPhone();
            if (phone != null)
            {
                phone.RefreshAppUsage();
                try
                {
                    if (phone._dic.ContainsKey("MobileApplicationUsage"))
                    {
                        this.DeviceInfo.MobileApplicationUsage = long.Parse(phone._dic["MobileApplicationUsage"]);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void AcquireLock()
        {
            _fileSystem.AcquireLock();
        }

        public void ReleaseLock()
        {
            _fileSystem.ReleaseLock();
        }

        public void SaveChanges()
        {
            try
            {
                if (_musicDatabase.IsDirty)
                {
                    _fileSystem.StartSync();

                    _musicDatabase.Save();

                    this.Session.Clear();
                    if (_deviceInfo.Family == IPodFamily.iPod_Shuffle_Gen1
                        || _deviceInfo.Family == IPodFamily.iPod_Shuffle_Gen2)
                    {
                        Parsers.iTunesSD.ITunesSD itunesSD = new Parsers.iTunesSD.ITunesSD(this);
                        itunesSD.Backup();
                        itunesSD.Generate();

                    }
                    else if (_deviceInfo.Family == IPodFamily.iPod_Shuffle_Gen3
                        || _deviceInfo.Family == IPodFamily.iPod_Shuffle_Gen4)
                    {
                        Parsers.iTunesSD.Shuffle3Gen.NewITunesSD newItunesSD = new Parsers.iTunesSD.Shuffle3Gen.NewITunesSD(this);
                        newItunesSD.Backup();
                        newItunesSD.Generate();
                    }
                }

                if (_artworkDB.IsDirty)
                {
                    _fileSystem.StartSync();
                    _artworkDB.Save();
                }
            }
            catch (System.Data.SQLite.SQLiteException sex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", sex.StackTrace, sex.Message), LogMessager.LogMessageType.Error);
                throw new SQLiteOperationException("MSG_Sqlite_Error");
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        public void AssertIsWritable()
        {
            _musicDatabase.AssertIsWritable();
        }

        public void Eject()
        {
            ReleaseLock();
            _fileSystem.Eject();
        }

        public void StartSync()
        {
            _fileSystem.StartSync();
        }

        public void EndSync()
        {
            _fileSystem.EndSync();
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", _deviceInfo.Family.ToString(), _fileSystem.DriveLetter);
        }

        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            if (DeviceInfo.DeviceType.Equals(DeviceTypeEnum.iPod))
            {
                return null;
            }

            string remote_cdb_dir = "PhotoData/";
            string photoSqlite = "Photos.sqlite";
            string photoSqliteWal = "Photos.sqlite-wal";
            string photoSqliteShm = "Photos.sqlite-shm";
            String localSqlitePath = Path.Combine(Session.TempFilesPath, photoSqlite);
            File.Delete(localSqlitePath);
            File.Delete(Path.Combine(Session.TempFilesPath, photoSqliteWal));
            File.Delete(Path.Combine(Session.TempFilesPath, photoSqliteShm));
            //cdb
            if (FileSystem.FileExists(remote_cdb_dir + photoSqlite))
            {
                FileSystem.CopyFileFromDevice(remote_cdb_dir + photoSqlite, localSqlitePath);
            }
            //wal
            if (FileSystem.FileExists(remote_cdb_dir + photoSqliteWal))
            {
                FileSystem.CopyFileFromDevice(remote_cdb_dir + photoSqliteWal, Path.Combine(Session.TempFilesPath, photoSqliteWal));
            }
            //shm
            if (FileSystem.FileExists(remote_cdb_dir + photoSqliteShm))
            {
                FileSystem.CopyFileFromDevice(remote_cdb_dir + photoSqliteShm, Path.Combine(Session.TempFilesPath, photoSqliteShm));
            }
            if (File.Exists(localSqlitePath))
            {
                AbstractPhotoSqliteDB photoSqliteDB;
                if (int.Parse(DeviceInfo.Version.Split('.')[0]) >= 5)
                {
                    photoSqliteDB = new Ios5PhotoSqliteDB(localSqlitePath);
                }
                else {
                    photoSqliteDB = new Ios4PhotoSqliteDB(localSqlitePath);
                }
                return photoSqliteDB.GetPhotoAlbumList();
            }
            return null;
        }

        /// <summary>
        /// Verify if delete track from db lib.
        /// </summary>
        /// <param name="TrackItem">Track object</param>
        /// <returns>isRemoveSuccess</returns>
        public bool VerifyRemoveTracks(Parsers.iTunesDB.Track TrackItem)
        {
            long DBId = TrackItem.DBId;
            Parsers.iTunesDB.Track trackItem = this.Tracks.FindByDBId(DBId);
            if (trackItem == null)
            {
                return false;
            }
            bool isRemoveSuccess = this.Tracks.Remove(trackItem);
            return isRemoveSuccess;
        }


        /// <summary>
        /// 获取recording file
        /// </summary>
        /// <returns></returns>
        public List<Parsers.Recordings.RecordingEntry> RecordingList()
        {
            List<Parsers.Recordings.RecordingEntry> recordlist = null;
            object provider = this.FileSystem.GetProvider();
            if (provider != null)
            {
                IPhoneConnector.IPhone iPhoneObj = (IPhoneConnector.IPhone)provider;
                if (recording == null)
                {
                    recording = new Parsers.Recordings.RecordingFile(this);
                }
                recordlist = recording.GetRecordingFile(iPhoneObj, true);
            }
            return recordlist;
        }

        /// <summary>
        /// judgement whether exist Recordings.db
        /// </summary>
        /// <returns></returns>
        public bool IsExistRecordDB()
        {
            IPhoneConnector.IPhone phone = GetPhone();
            if (phone != null)
            {
                if (recording == null)
                {
                    recording = new RecordingFile(this);
                }
                return recording.CheckRecordingDB(phone);
            }
            return false;
        }

        /// <summary>
        /// Delete record
        /// </summary>
        /// <param name="Dic_Z_PK"></param>
        public int DeleteRecord(Dictionary<int, string> Dic_Z_PK)
        {
            int result = 0;
            IPhoneConnector.IPhone phone = GetPhone();
            if (phone != null)
            {
                if (recording == null)
                {
                    recording = new RecordingFile(this);
                }
                result = recording.DeleteRecording(phone, Dic_Z_PK);
            }
            return result;
        }

        private IPhoneConnector.IPhone GetPhone()
        {
            object provider = FileSystem.GetProvider();
            IPhoneConnector.IPhone phone = null;
            if (provider != null)
            {
                phone = (IPhoneConnector.IPhone)provider;
            }
            return phone;
        }

        public static IPod GetConnectedIPod()
        {
            return GetConnectedIPod(IPodLoadAction.NoSync);
        }

        public static IPod GetConnectedIPod(IPodLoadAction action)
        {
            foreach (DeviceFileSystem fileSystem in GarviVoLibrary.RegisteredFileSystems)
            {
                DeviceFileSystem deviceFileSystem = fileSystem.GetDevice();
                if (deviceFileSystem != null)
                {
                    return new IPod(deviceFileSystem, action);
                }
            }
            throw new IPodNotFoundException("E508001");
        }

        public static List<IPod> GetAllConnectedIPods(IPodLoadAction action)
        {
            List<IPod> deviceList = new List<IPod>();
            foreach (DeviceFileSystem fileSystem in GarviVoLibrary.RegisteredFileSystems)
            {
                List<DeviceFileSystem> fileSystemList = fileSystem.GetAllDevices();
                foreach (DeviceFileSystem deviceFileSystem in fileSystemList)
                {
                    deviceList.Add(new IPod(deviceFileSystem, action));
                }
            }
            return deviceList;
        }

        public static IPod GetiPodByDrive(string driveLetter, IPodLoadAction action)
        {
            DriveInfo info = new DriveInfo(driveLetter);
            DeviceFileSystem fileSystem = GetDeviceFileSystemForDrive(info);
            if (fileSystem != null)
            {
                IPod device = new IPod(fileSystem, action);
                return device;
            }
            throw new InvalidIPodDriveException("Ex_InvalidIPodDrive_NotIPod", new string[] { driveLetter.ToUpper() });
        }

        internal static DeviceFileSystem GetDeviceFileSystemForDrive(DriveInfo drive)
        {
            foreach (DeviceFileSystem fileSystem in GarviVoLibrary.RegisteredFileSystems)
            {
                if (fileSystem is StandardFileSystem)
                {
                    return ((StandardFileSystem)fileSystem).GetDeviceByDrive(drive);
                }
            }
            return null;
        }

        // Properties
        public Applications.ApplicationManager ApplicationManager
        {
            get
            {
                if (this.DeviceInfo.IsIosDevice)
                {
                    if (AppManager == null)
                    {
                        AppManager = new Applications.ApplicationManager(this);
                    }
                    return AppManager;
                }
                else
                {
                    return null;
                }
            }
        }


        private Applications.ApplicationManager AppManager;

        public Session Session
        {
            get;
            private set;
        }
        public Parsers.iTunesDB.PlaylistList Playlists
        {
            get
            {
                try
                {
                    if (_musicDatabase == null)
                    {
                        RefreshMusic();
                    }
                    return _musicDatabase.PlaylistsList;
                }
                catch { return null; }
            }
        }
        public Parsers.iTunesDB.TrackList Tracks
        {
            get
            {
                try
                {
                    if (_musicDatabase == null)
                    {
                        RefreshMusic();
                    }
                    return _musicDatabase.TracksList;
                }
                catch { return null; }
            }
        }
        public Parsers.Artwork.ImageAlbumList Photos
        {
            get
            {
                if (_photoDB == null)
                    _photoDB = new PhotoDB(this);
                return _photoDB.PhotoAlbumList;
            }
        }
        internal ArtworkDB ArtworkDB
        {
            get
            {
                return _artworkDB;
            }
        }
        public int DatabaseVersion
        {
            get { return _musicDatabase.DatabaseRoot.VersionNumber; }
        }

        public IDeviceInfo DeviceInfo
        {
            get { return _deviceInfo; }
        }

        public DeviceFileSystem FileSystem
        {
            get { return _fileSystem; }
        }

        public DeviceFileSystem JailbreakFileSystem
        {
            get { return _jailbreakFileSystem; }
        }

        internal MusicDatabase ITunesDB
        {
            get { return _musicDatabase; }
        }

        internal IdGenerator IdGenerator
        {
            get { return _idGenerator; }
        }

        public bool MediaDamage
        {
            get
            {
                return _mediaDamage;
            }
        }

        public bool IsJailbreaked
        {
            get
            {
                return _isJailbreaked;
            }
        }

        public IPhoneConnector.ConnetTypeEnum PodConnectType
        {
            get
            {
                return _podConnectType;
            }
            set
            {
                _podConnectType = value;
            }
        }

        public bool UIDisplay
        {
            get
            {
                return _uIDislay;
            }
            set
            {
                _uIDislay = value;
            }
        }

        /// <summary>
        /// Get the property of AirSync service.
        /// </summary>
        public AthServiceEntity AthServiceInfo
        {
            get
            {
                return _athServiceInfo;
            }
        }

        public PurchasesInfo Purchase
        {
            get
            {
                return _purchases;
            }
        }


        internal string DriveLetter
        {
            get
            {
                return _fileSystem.DriveLetter;
            }
        }

        public bool IsWritable
        {
            get
            {
                return (_musicDatabase.Compatibility == CompatibilityType.Compatible);
            }
            set
            {
                if (value)
                {
                    _musicDatabase.Compatibility = CompatibilityType.Compatible;
                }
                else
                {
                    _musicDatabase.Compatibility = CompatibilityType.NotWritable;
                }
            }
        }

        public bool NeedsSaving
        {
            get
            {
                return _musicDatabase.IsDirty;
            }
        }

        public int WifiState
        {
            get
            {
                int state = -1;
                object provider = FileSystem.GetProvider();
                if (provider != null)
                {
                    IPhoneConnector.IPhone phone = (IPhoneConnector.IPhone)provider;
                    if (phone.SupportWifi)
                    {
                        state = phone.WifiState ? 1 : 0;
                    }
                }
                return state;
            }
        }

        public uint ReBindListValue
        {
            get
            {
                return _reBindListValue;
            }
            set
            {
                _reBindListValue = value;
            }
        }

        public void EnableWifi(bool state)
        {
            object provider = FileSystem.GetProvider();
            if (provider != null)
            {
                IPhoneConnector.IPhone phone = (IPhoneConnector.IPhone)provider;
                if (phone.SupportWifi)
                {
                    phone.EnableWifi(state);
                }
            }
        }

        public IPhoneConnector.IPhone iPhoneObject
        {
            get
            {
                object provider = FileSystem.GetProvider();
                if (provider == null)
                {
                    return null;
                }
                return (IPhoneConnector.IPhone)provider;
            }
        }

        private unsafe byte[] GetGrappaData(int msgid)
        {
            if (iTunesAPI.CFDictionaryContainsKey((IntPtr)msgid, (void*)iTunesAPI.StringToCFString("Params")))
            {
                IntPtr paramsPtr = (iTunesAPI.CFDictionaryGetValue((void*)msgid, iTunesAPI.StringToCFString("Params")));
                if (!paramsPtr.Equals(IntPtr.Zero))
                {
                    if (iTunesAPI.CFDictionaryContainsKey(paramsPtr, (void*)iTunesAPI.StringToCFString("DeviceInfo")))
                    {
                        IntPtr DeviceInfoPtr = iTunesAPI.CFDictionaryGetValue((void*)paramsPtr, iTunesAPI.StringToCFString("DeviceInfo"));
                        if (!DeviceInfoPtr.Equals(IntPtr.Zero))
                        {
                            IntPtr GrappaDataPtr = iTunesAPI.CFDictionaryGetValue((void*)DeviceInfoPtr, iTunesAPI.StringToCFString("Grappa"));
                            IntPtr GrappaDataBytePtr = iTunesAPI.CFDataGetBytePtr((void*)GrappaDataPtr);
                            byte[] grappaNoncedata = new byte[83];
                            Marshal.Copy(GrappaDataBytePtr, grappaNoncedata, 0, 83);
                            return grappaNoncedata;
                        }
                    }

                }
            }
            return null;
        }

    }
}

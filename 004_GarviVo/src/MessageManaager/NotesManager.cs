/*
 * Reads and changes the phone's notes by exchanging plist-encoded message lists over the mobile
 * sync service. OpenMobileSync must run first: it casts the device's file system provider to
 * IPhone and creates the channel that SendMessageGetReply uses for every message. Each public
 * operation runs a full session in a fixed order: version exchange, sync request for
 * com.apple.Notes, change retrieval and acknowledgement, its own payload, then finish and
 * disconnect. QueryAllNotes fills AllNotesDic with records keyed by record id, and ModifyNotes can
 * only change notes found in that cache. CheckNotesValid returns false when the phone's Notes
 * settings list accounts or an iCloud source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using ToolsHelper.Plist;
using System.Security.Cryptography;


namespace GarviVo.MessageManaager
{
    public class NotesManager
    {
        #region 声明变量
        /// <summary>
        /// Device handed in by the constructor; its file system supplies the provider used to reach
        /// the phone.
        /// </summary>
        private IPod iPod;
        /// <summary>
        /// Set by OpenMobileSync and used by CheckNotesValid to read device settings, so it is null
        /// until that call finds a provider.
        /// </summary>
        private IPhoneConnector.IPhone iPhone;
        /// <summary>
        /// Channel that every session message goes through; null until OpenMobileSync creates it,
        /// and still set after CloseMobileSync stops the service.
        /// </summary>
        private IPhoneConnector.MobileSyncService mobieSync;
        private int increNum;
        /// <summary>
        /// 判断服务是否可以正常使用
        /// </summary>
        private bool _isValid = false;
        /// <summary>
        /// True only after OpenMobileSync obtained both a provider and a sync channel;
        /// CloseMobileSync sets it back to false.
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// 所有的Notes二维字典
        /// </summary>
        private Dictionary<string, object> _allNotesDic = new Dictionary<string, object>();
        /// <summary>
        /// Cache of note records keyed by the record id the phone sends, each value a dictionary of
        /// that record's fields. QueryAllNotes rebuilds it, and PrepareModifyData edits entries in
        /// place, so a caller holding a record object sees the change.
        /// </summary>
        public Dictionary<string, object> AllNotesDic
        {
            get { return _allNotesDic; }
            set { _allNotesDic = value; }
        }
        #endregion
        //构造函数
        public NotesManager(IPod ipod)
        {
            iPod = ipod;
        }
        #region 握手:开启服务和关闭服务
        /// <summary>
        /// The provider is cast straight to IPhone, so a provider of another type throws
        /// InvalidCastException rather than leaving IsValid false.
        /// </summary>
        public void OpenMobileSync()
        {
            object objProvider = iPod.FileSystem.GetProvider();
            if (objProvider != null)
            {
                this.iPhone = (IPhoneConnector.IPhone)objProvider;
                this.mobieSync = this.iPhone.CreateMobileSync();
                if (this.mobieSync != null) 
                { this.IsValid = true; }
                else 
                { this.IsValid = false; }
            }
            else
            { this.IsValid = false; }
        }

        /// <summary>
        /// Does nothing when no channel was created; otherwise it stops the service, while the
        /// channel reference stays set.
        /// </summary>
        public void CloseMobileSync()
        {
            if (this.mobieSync != null)
            {
                this.mobieSync.StopMobileSyncService();
                this.IsValid = false;
            }
        }
        //check 连接到手机上是否开启了notes的备忘录同步
        public bool CheckNotesValid()
        {
            // Starts true, so a missing or empty settings reply, or one with no Notes entry,
            // counts as valid.
            bool isValid = true;
            byte[] bufData = null;
            // Queries the data_sync domain of the device settings; the string reply is turned back
            // into UTF-8 bytes so the plist reader can parse it.
            string msgStr = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");
            bufData = Encoding.UTF8.GetBytes(msgStr);
            object objData = PListReadWrite.readPlist(bufData);
            Dictionary<string, object> dataSyncDic = null;
            if (objData != null)
            {
                dataSyncDic = objData as Dictionary<string, object>;
            }
            if (dataSyncDic != null && dataSyncDic.Keys.Count() > 0)
            {
                if (dataSyncDic.ContainsKey("Notes"))
                {
                    Dictionary<string, object> notesDic = (Dictionary<string, object>)dataSyncDic["Notes"];
                    if (notesDic != null)
                    {
                        // A missing AccountNames or Sources key counts as an empty list; any
                        // listed account name makes the result false.
                        List<object> accountList = null;
                        if (notesDic.ContainsKey("AccountNames"))
                        { accountList = (List<object>)notesDic["AccountNames"]; }
                        if (accountList != null && accountList.Count > 0)
                        { isValid = false; }

                        if (isValid && notesDic.ContainsKey("Sources"))
                        {
                            // Checked only when no accounts were listed; a source entry equal to
                            // iCloud also makes the result false.
                            List<object> sourceList = (List<object>)notesDic["Sources"];
                            if (sourceList != null)
                            {
                                if (sourceList.Contains("iCloud"))
                                { isValid = false; }
                            }
                        }
                    }
                }
            }
            
            return isValid;
        }
        #endregion

        #region query:查询所有的Notes
        /// <summary>
        /// Cached notes are dropped first, so when the acknowledgement reply holds no dictionary
        /// the cache ends up empty rather than keeping old records.
        /// </summary>
        public void QueryAllNotes()
        {
            if (this.AllNotesDic.Keys.Count > 0)
            {
                AllNotesDic.Clear();
            }
            string sendMsg = "";
            List<object> sendData = null;
            List<object> replyMsg = null;
            sendData = new List<object>();
            // The session opens with a version exchange; the numbers 100 here and 106 below are
            // sent as given in every session.
            sendData.Add("DLMessageVersionExchange");
            sendData.Add("DLVersionsOk");
            sendData.Add(100);
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageSyncDataClassWithDevice");
            sendData.Add("com.apple.Notes");
            // The edit sessions pass Notes-Device-Anchor here, while this request passes --- in
            // the anchor position, followed by the current local time as text.
            sendData.Add("---");
            sendData.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendData.Add(106);
            sendData.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            // Asks for every record, where the edit sessions ask only for changes.
            sendData.Add("SDMessageGetAllRecordsFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageAcknowledgeChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            // The records arrive in the reply to the acknowledgement. GetDictionaryFromReply picks
            // the dictionary out of the reply list, and each of its values must itself be a
            // dictionary or the cast throws.
            Dictionary<string, object> tempDic = GetDictionaryFromReply(replyMsg);
            if (tempDic != null && tempDic != null && tempDic.Keys.Count() > 0)
            {
                Dictionary<string, object> noteDic = null;
                foreach (KeyValuePair<string, object> kv in tempDic)
                {
                    noteDic = (Dictionary<string, object>)kv.Value;
                    // Indexer assignment, so a repeated key overwrites the earlier record instead
                    // of throwing.
                    AllNotesDic[kv.Key]=noteDic;
                }
            }
            // sendMsg still holds the acknowledgement, so it is resent until the first reply
            // element reads SDMessageDeviceReadyToReceiveChanges; a null reply also ends the loop.
            do
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
            }
            while (replyMsg != null && replyMsg[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges");

            sendData = new List<object>();
            sendData.Add("SDMessageFinishSessionOnDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageDeviceFinishedSession");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            // The disconnect is sent with waitingReply false, so no reply is awaited.
            sendData.Add("DLMessageDisconnect");
            sendData.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, false);
        }
        #endregion
        #region insert:插入备忘录
        /// <summary>
        /// Runs the same edit session as ModifyNotes and DelNotes, with a payload from
        /// PrepareInsetData that holds one new note; the author goes into the record's author
        /// field.
        /// </summary>
        public Dictionary<string, object> InsertNotes(string content, string author)
        {
            Dictionary<string, object> retDic = null;
            string sendMsg = "";
            List<object> sendData = null;
            List<object> replyMsg = null;
            sendData = new List<object>();
            sendData.Add("DLMessageVersionExchange");
            sendData.Add("DLVersionsOk");
            sendData.Add(100);
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageSyncDataClassWithDevice");
            sendData.Add("com.apple.Notes");
            sendData.Add("Notes-Device-Anchor");
            sendData.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendData.Add(106);
            sendData.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageGetChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageAcknowledgeChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            // The acknowledgement is resent until a reply holds a false boolean element; a null
            // reply ends the wait, and replies without one just send it again.
            bool waitingForEnd = false;
            while (!waitingForEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg == null) break;
                if (replyMsg != null)
                {
                    foreach (var one in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(one.GetType()))
                        {
                            if (((bool)one) == false)
                            {
                                waitingForEnd = true;
                                break;
                            }
                        }
                    }
                }
            }
            // In this session a ping and a second change request both come before the payload.
            sendData = new List<object>();
            sendData.Add("DLMessagePing");
            sendData.Add("Preparing to get changes for device");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageGetChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            // The new record is sent as SDMessageProcessChanges, and its reply is not inspected.
            sendData = PrepareInsetData(content,author);
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageFinishSessionOnDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageDeviceFinishedSession");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("DLMessageDisconnect");
            sendData.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, false);
            return retDic;
        }
        #endregion
        #region modify:修改备忘录

        /// <summary>
        /// 修改备忘录
        /// </summary>
        /// <returns></returns>
        public bool ModifyNotes(string noteContent, string orgNoteKey)
        {
            // Relies on AllNotesDic from an earlier QueryAllNotes: an unknown orgNoteKey still
            // runs the whole session with an empty change set. The method returns true in every
            // case that does not throw.
            string sendMsg = "";
            List<object> sendData = null;
            List<object> replyMsg = null;
            sendData = new List<object>();
            sendData.Add("DLMessageVersionExchange");
            sendData.Add("DLVersionsOk");
            sendData.Add(100);
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageSyncDataClassWithDevice");
            sendData.Add("com.apple.Notes");
            sendData.Add("Notes-Device-Anchor");
            sendData.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendData.Add(106);
            sendData.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageGetChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageAcknowledgeChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            // Same wait as in InsertNotes: it ends when a reply contains a false boolean or no
            // reply comes back.
            bool waitingForEnd = false;
            while (!waitingForEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg == null) break;
                if (replyMsg != null)
                {
                    foreach (var one in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(one.GetType()))
                        {
                            if (((bool)one) == false)
                            {
                                waitingForEnd = true;
                                break;
                            }
                        }
                    }
                }
            }
            sendData = new List<object>();
            sendData.Add("DLMessagePing");
            sendData.Add("Preparing to get changes for device");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);

            // Unlike InsertNotes, no second change request follows the ping before the payload.
            sendData = PrepareModifyData(noteContent,orgNoteKey);

            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageFinishSessionOnDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageDeviceFinishedSession");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("DLMessageDisconnect");
            sendData.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, false);
            return true;
        }
        #endregion
        #region delete

        /// <summary>
        /// 删除备忘录
        /// </summary>
        /// <returns></returns>
        public bool DelNotes(List<object> delNotesIDList)
        {
            // Every id in delNotesIDList must be a string, since PrepareDelData casts each
            // element. The method returns true whenever nothing throws.
            string sendMsg = "";
            List<object> sendData = null;
            List<object> replyMsg = null;
            sendData = new List<object>();
            sendData.Add("DLMessageVersionExchange");
            sendData.Add("DLVersionsOk");
            sendData.Add(100);
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageSyncDataClassWithDevice");
            sendData.Add("com.apple.Notes");
            sendData.Add("Notes-Device-Anchor");
            sendData.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendData.Add(106);
            sendData.Add("___EmptyParameterString___");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageGetChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageAcknowledgeChangesFromDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            bool waitingForEnd = false;
            while (!waitingForEnd)
            {
                replyMsg = SendMessageGetReply(sendMsg, true);
                if (replyMsg == null) break;
                if (replyMsg != null)
                {
                    foreach (var one in replyMsg)
                    {
                        if (typeof(bool).IsAssignableFrom(one.GetType()))
                        {
                            if (((bool)one) == false)
                            {
                                waitingForEnd = true;
                                break;
                            }
                        }
                    }
                }
            }
            // The deletion payload follows the acknowledgement directly, without the ping used by
            // the insert and modify sessions.
            sendData = PrepareDelData(delNotesIDList);

            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageFinishSessionOnDevice");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("SDMessageDeviceFinishedSession");
            sendData.Add("com.apple.Notes");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, true);
            sendData = new List<object>();
            sendData.Add("DLMessageDisconnect");
            sendData.Add("So long and thanks for all the fish");
            sendMsg = PListReadWrite.writeXml(sendData);
            replyMsg = SendMessageGetReply(sendMsg, false);
            return true;
        }
        #endregion

        #region 内部函数，私有

        /// <summary>
        /// 发送并返回对应的数据
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <returns></returns>
        private List<object> SendMessageGetReply( string SendMsg,bool waitingReply )
        {
            // Every session step goes through here, so mobieSync must already be set by
            // OpenMobileSync.
            List<object> replyMsg = null;
            byte[] replyData = null;
            replyData = this.mobieSync.SendReciveMessage(SendMsg, waitingReply);
            if (replyData != null)
            {
                // The reply must parse to a plist array, because the explicit cast throws for any
                // other type; when no reply data comes back the result is null.
                replyMsg = (List<object>)PListReadWrite.readPlist(replyData);
            }
            return replyMsg;
        }

        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            // When the reply holds several dictionaries the last one wins; a null or empty reply
            // gives null.
            Dictionary<string, object> retDic = null;
            if (replyMessage != null && replyMessage.Count > 0)
            {
                foreach (var one in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(one.GetType()))
                    {
                        retDic =(Dictionary<string, object>) one;
                    }
                }
            }
            return retDic;
        }
        /// <summary>
        /// 准备修改的数据
        /// </summary>
        /// <param name="noteContent"></param>
        /// <param name="orgNoteKey"></param>
        /// <returns></returns>
        private List<object> PrepareModifyData(string noteContent, string orgNoteKey)
        {
            // Payload layout shared by all three edits: message name, data class, a dictionary
            // mapping record id to record, false, and the empty-parameter marker.
            List<object> retList = new List<object>();
            retList.Add("SDMessageProcessChanges");
            retList.Add("com.apple.Notes");
            Dictionary<string, object> sendKV = new Dictionary<string, object>();
            if (AllNotesDic.ContainsKey(orgNoteKey))
            {
                // The cached record is changed in place, so AllNotesDic shows the new content as
                // soon as this runs, before any reply from the phone.
                Dictionary<string, object> noteDic = (Dictionary<string, object>)AllNotesDic[orgNoteKey];
                noteDic["content"]=noteContent;
                // Formatting to whole seconds and parsing back drops the fractional part, e.g.
                // 10:15:30.734 becomes 10:15:30.
                noteDic["dateModified"] = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                // Subject is set to the whole content, the same as for new notes.
                noteDic["subject"] = noteContent;
                sendKV[orgNoteKey] = noteDic;
            }
            retList.Add(sendKV);
            retList.Add(false);
            retList.Add("___EmptyParameterString___");
            return retList;
        }
        /// <summary>
        /// 准备删除的数据
        /// </summary>
        /// <param name="delNotesIDList"></param>
        /// <returns></returns>
        private List<object> PrepareDelData(List<object> delNotesIDList)
        {
            List<object> retList = new List<object>();
            retList.Add("SDMessageProcessChanges");
            retList.Add("com.apple.Notes");
            Dictionary<string, object> sendKV = new Dictionary<string, object>();
            // Each element is cast to string and sent with the empty-parameter marker in place of
            // a record; repeated ids collapse into one entry.
            foreach (string strKey in delNotesIDList)
            {
                sendKV[strKey] = "___EmptyParameterString___";
            }
            retList.Add(sendKV);
            retList.Add(false);
            retList.Add("___EmptyParameterString___");
            return retList;
        }
        /// <summary>
        /// 准备插入的数据
        /// </summary>
        /// <param name="content"></param>
        /// <param name="author"></param>
        /// <returns></returns>
        private List<object> PrepareInsetData(string content, string author)
        {
            List<object> retList = new List<object>();
            retList.Add("SDMessageProcessChanges");
            retList.Add("com.apple.Notes");
            int randomId = 0;
            // Four random bytes are read as a signed Int32 and drawn again until the value is
            // positive, so zero and negatives are rejected; e.g. bytes 01 00 00 80 on a
            // little-endian machine give -2147483647 and are redrawn.
            while (randomId <= 0)
            {
                using (RNGCryptoServiceProvider rngProvider = new RNGCryptoServiceProvider())
                {
                    byte[] randomNumber = new byte[4];
                    rngProvider.GetBytes(randomNumber);
                    randomId = BitConverter.ToInt32(randomNumber, 0);
                }
            }
            // The record id has the form Note/<number>, e.g. Note/1834556201.
            string key = string.Format("Note/{0}", randomId);
            Dictionary<string, object> sendKV = new Dictionary<string, object>();
            Dictionary<string, object> valueDic = new Dictionary<string, object>();

            valueDic["author"] = author;
            valueDic["com.apple.syncservices.RecordEntityName"] = "com.apple.notes.Note";
            valueDic["content"] = content;
            // Content is marked text/html, and the same text also becomes the subject.
            valueDic["contentType"] = "text/html";
            // Created and modified dates share one value with whole-second precision.
            DateTime nowTime = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            valueDic["dateCreated"] = nowTime;
            valueDic["dateModified"] = nowTime;
            valueDic["subject"] = content;
            sendKV[key] = valueDic;
            retList.Add(sendKV);
            retList.Add(false);
            retList.Add("___EmptyParameterString___");
            return retList;
        }


        #endregion

    }
}

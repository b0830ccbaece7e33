/*
 * Reads and deletes Safari bookmarks on the device by driving its mobile sync service with plist
 * messages. OpenMobileSync must run first: it takes the IPhone provider and opens the sync service
 * that every later call uses, and CloseMobileSync stops that service. QueryAllBookmarks and
 * DelBookmarks each run a full session: version exchange, start syncing the bookmarks data class,
 * record exchange, finish and disconnect. Each message is a list written to plist XML and sent by
 * SendMessageGetReply, which parses the reply back into a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IPhoneConnector;
using ToolsHelper.Plist;

namespace GarviVo.MessageManaager
{
    public class BookmarksManager
    {
        /// <summary>
        /// Marker string sent in message slots that carry no value; it is also the value paired
        /// with each record ID to delete.
        /// </summary>
        private const string barEmptyPara = "___EmptyParameterString___";

        /// <summary>
        /// Maps record ID to record dictionary; QueryAllBookmarks fills it and clears it at the
        /// start of each query.
        /// </summary>
        private Dictionary<string, object> _allBookmarksDic = new Dictionary<string, object>();
        /// <summary>
        /// 设备中所有书签信息，包括设备原生Safari通讯录及PC端添加的bookmarklet类型的列表
        /// </summary>
        public Dictionary<string, object> AllBookmarksDic
        {
            get { return _allBookmarksDic; }
            set { _allBookmarksDic = value; }
        }

        private IPod iPod;
        private IPhone iPhone;
        private MobileSyncService mobieSync = null;

        private int increNum = 0;

        /// <summary>
        /// True only after OpenMobileSync obtained a sync service; CloseMobileSync sets it back to
        /// false.
        /// </summary>
        private bool _isValid ; 
        public bool IsValid 
        { 
            get{ return _isValid;} 
            set{ _isValid = value;} 
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="ipod"></param>
        public BookmarksManager(IPod ipod)
        {
            iPod = ipod;
        }

        /// <summary>
        /// 开启设备中的sync服务
        /// </summary>
        public void OpenMobileSync()
        {
            // IsValid ends false when the file system has no provider or the provider creates no
            // sync service. Once a provider exists, iPhone is kept either way, and
            // CheckBookmarksValid relies on it.
            object ipodConnector = iPod.FileSystem.GetProvider();

            if (ipodConnector != null)
            {
                iPhone = (IPhone)ipodConnector; //返回IPhoneParse对象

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

        /// <summary>
        /// 关闭设备中的sync服务
        /// </summary>
        public void CloseMobileSync()
        {
            if (mobieSync != null)
            {
                mobieSync.StopMobileSyncService();
                IsValid = false;
            }
        }

        /// <summary>
        /// Reads the data_sync domain from the device as plist XML. Returns false when its
        /// Bookmarks entry lists "iCloud" in AccountNames, or failing that in Sources. Returns true
        /// when there is no Bookmarks entry or neither list names it. OpenMobileSync must have set
        /// iPhone first.
        /// </summary>
        public bool CheckBookmarksValid()
        {
            bool bookMarkCanUse = true;

            string ICloudStatusXML = iPhone.CopyValueForStr(null, "com.apple.mobile.data_sync");

            byte[] ICloudStatusBytes = Encoding.UTF8.GetBytes(ICloudStatusXML);

            object PlistObj = PListReadWrite.readPlist(ICloudStatusBytes);
            Dictionary<string, object> PlistConent = null;
            if (PlistObj != null)
            {
                PlistConent = PlistObj as Dictionary<string, object>;
            }

            if (PlistConent != null)
            {
                if (PlistConent.Keys.Count() > 0)
                {
                    if (PlistConent.ContainsKey("Bookmarks"))
                    {
                        Dictionary<string, object> BookmarksDic = (Dictionary<string, object>)PlistConent["Bookmarks"];
                        if (BookmarksDic != null)
                        {
                            List<object> ICloudNameList = null;
                            if (BookmarksDic.ContainsKey("AccountNames"))
                            {
                                ICloudNameList = (List<object>)(BookmarksDic["AccountNames"]);
                            }
                            if (ICloudNameList != null && ICloudNameList.Contains("iCloud"))
                            {
                                bookMarkCanUse = false;
                            }

                            if (bookMarkCanUse && BookmarksDic.ContainsKey("Sources"))
                            {
                                List<object> ICloudSourceList = (List<object>)(BookmarksDic["Sources"]);
                                if (ICloudSourceList != null && ICloudSourceList.Contains("iCloud"))
                                {
                                    bookMarkCanUse = false;
                                }
                            }
                        }
                    }
                }
            }
            return bookMarkCanUse;
        }
        /// <summary>
        /// 查询设备上的当前Safari书签
        /// </summary>
        public void QueryAllBookmarks()
        {
            // Cleared first so the dictionary holds only this query's records.
            if (AllBookmarksDic.Keys.Count > 0)
            {
                AllBookmarksDic.Clear();
            }

            List<object> sendMsg = null;
            List<object> receiveMsg = null;

            string sendMsgXml = "";

            //(1)第一步交换消息版本号
            #region//exchage
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(2)第二步发送信息，为了索取设备同步书签信息
            #region//get all bookmark from mobile
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsg.Add("---");
            // The sync message carries the current local time as a "yyyy-MM-dd HH:mm:ss" string,
            // and "---" in the slot where DelBookmarks sends its anchor name.
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add(barEmptyPara);
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(3)第三步发送消息，索取所有Safari通讯录相关数据
            #region//get all records from mobile
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetAllRecordsFromDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(4)第四步发送信息，获取数据
            #region//get all mobile data
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);


            Dictionary<string, object> tempDictionary = null;

            // The device's records arrive in the dictionary inside this reply. Each one is stored
            // under its record ID, and a repeated ID replaces the earlier value.
            tempDictionary = GetDictionaryFromReply(receiveMsg);
            if (tempDictionary != null)
            {
                #region//添加Bookmark数据到Device端数据
                if (tempDictionary != null)
                {
                    if (tempDictionary.Keys.Count() > 0)
                    {
                        Dictionary<string, object> EveryDic = null;
                        foreach (KeyValuePair<string, object> pair in tempDictionary)
                        {
                            // Each value must be a dictionary, or the cast throws and the session
                            // stops here.
                            EveryDic = (Dictionary<string, object>)pair.Value;
                            AllBookmarksDic[pair.Key] = EveryDic;
                        }
                    }
                }
                #endregion
            }
            #endregion

            //(5)第五步完成收发交换
            #region//send flush changes
            do
            {
                receiveMsg = SendMessageGetReply(sendMsgXml, true);
            } while (receiveMsg != null && receiveMsg[0].ToString().Trim() != "SDMessageDeviceReadyToReceiveChanges");

            #endregion

            //(6)第六步完成收发交换
            #region//finish session
            sendMsg = new List<object>();

            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //第七步完成收发交换
            #region//device finished Session

            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Bookmarks");

            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(8) 第八步断开连接
            #region//finish
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            // Disconnect is sent with waitingReply false, so no reply is awaited.
            receiveMsg = SendMessageGetReply(sendMsgXml, false);
            #endregion
        }

        /// <summary>
        /// 删除设备端保持的Safari通讯录等的书签信息，可以删除多记录，只能删除指定列表（也就是删除ID相匹配的命名项目就是设备端除高级同步项目外的Safari通讯录，PC端通过Bookmarklet添加书签的书签列表，同步产生的书签列表，历史记录列表）
        /// </summary>
        /// <param name="delBookmarksIDList"></param>
        /// <returns></returns>
        public bool DelBookmarks(List<object> delBookmarksIDList)
        {
            List<object> sendMsg = null;
            List<object> receiveMsg = null;
            string sendMsgXml = "";

            //(1)第一步交换消息版本号
            #region//exchage
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageVersionExchange");
            sendMsg.Add("DLVersionsOk");
            sendMsg.Add(100);
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(2)第二步发送信息，为了索取设备同步书签信息
            #region//get all bookmark from mobile
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageSyncDataClassWithDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsg.Add("Bookmarks-Device-Anchor");
            sendMsg.Add(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            sendMsg.Add(106);
            sendMsg.Add(barEmptyPara);
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(3)第七步发送消息，索取更改的数据
            #region//get changes from device
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageGetChangesFromDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //（4）第四步发送信息，索取数据更改
            #region//get changes from device
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageAcknowledgeChangesFromDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            bool falseExist = false;
            // The loop ends when a reply contains a boolean false element or no reply comes
            // back.
            while (!falseExist)
            {
                receiveMsg = SendMessageGetReply(sendMsgXml, true);
                if (receiveMsg != null)
                {
                    foreach (object sendListItem in receiveMsg)//字典对象
                    {
                        if (typeof(Boolean).IsAssignableFrom(sendListItem.GetType()))
                        {
                            if (((Boolean)sendListItem) == false)
                            {
                                falseExist = true;
                            }
                        }
                    }
                }
                else
                {
                    falseExist = true;
                }
            }
            #endregion

            //(5) 第五步发送更改信息，并告诉设备新修改会覆盖原记录
            #region//deliver changes to device
            sendMsg = PrepareDelData(delBookmarksIDList);
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(6)第八步完成收发交换
            #region//finish session
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageFinishSessionOnDevice");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(7) 第九步完成收发交换
            #region//device finished session
            sendMsg = new List<object>();
            sendMsg.Add("SDMessageDeviceFinishedSession");
            sendMsg.Add("com.apple.Bookmarks");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, true);
            #endregion

            //(8) 第十步断开连接
            #region//disconnect phone
            sendMsg = new List<object>();
            sendMsg.Add("DLMessageDisconnect");
            sendMsg.Add("So long and thanks for all the fish");
            sendMsgXml = PListReadWrite.writeXml(sendMsg);
            receiveMsg = SendMessageGetReply(sendMsgXml, false);
            #endregion

            return true;
        }

        #region//辅助函数
        /// <summary>
        /// 通过mobilesync发送消息，并接收回应消息，返回可用的集合List对象
        /// </summary>
        /// <param name="SendMsg"></param>
        /// <param name="waitingReply"></param>
        /// <returns></returns>
        private List<object> SendMessageGetReply(string SendMsg, bool waitingReply)
        {
            List<object> retReplyMsg = null;
            byte[] replyMsg = null;//结果为空


            replyMsg = mobieSync.SendReciveMessage(SendMsg, waitingReply);

            if (replyMsg != null)
            {
                retReplyMsg = (List<object>)PListReadWrite.readPlist(replyMsg);
            }

            return retReplyMsg;
        }

        /// <summary>
        /// 从发送来的List结果集中获取Plist字典对象，在List也集中字典只有一项
        /// </summary>
        /// <param name="replyMessage"></param>
        /// <returns></returns>
        private Dictionary<string, object> GetDictionaryFromReply(List<object> replyMessage)
        {
            Dictionary<string, object> retDictionary = null;

            if (replyMessage != null)
            {
                foreach (object sendListItem in replyMessage)
                {
                    if (typeof(Dictionary<string, object>).IsAssignableFrom(sendListItem.GetType()))
                    {
                        retDictionary = (Dictionary<string, object>)sendListItem;
                    }
                }
            }

            return retDictionary;
        }



        /// <summary>
        /// 准备删除设备Safari通讯录，同步产生的书签列表，历史记录的相关数据结果集
        /// </summary>
        /// <param name="delBookmarksIDList"></param>
        /// <returns></returns>
        private List<object> PrepareDelData(List<object> delBookmarksIDList)
        {
            List<object> prepareMsg = new List<object>();

            prepareMsg.Add("SDMessageProcessChanges");
            prepareMsg.Add("com.apple.Bookmarks");

            Dictionary<string, object> tempDictionary = new Dictionary<string, object>();
            foreach (string delitem in delBookmarksIDList)//存储书签类别和书签列表信息
            {
                tempDictionary[delitem] = barEmptyPara;
            }
            prepareMsg.Add(tempDictionary);

            prepareMsg.Add(false);
            prepareMsg.Add(barEmptyPara);

            return prepareMsg;
        }
        #endregion
    }
}

using System;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using IPhoneConnector;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaOperate
{
    public class RenameFileSystem : AbstractProcedure
    {
        private DeviceFileSystem FileSystem = null;
        private IPhone iphone = null;

        private string olderpath = "";
        private string newpath = "";
        private string newname = "";

        public RenameFileSystem(string serialnumber, string olderpath ,string newpath ,string newname, bool isJailbreaked)
        {
            this.pod = GarviVo.CPod.CIPodManager.getInstence().GetCIPodByKey(serialnumber);
            this.olderpath = olderpath;
            this.newpath = newpath;
            this.newname = newname;
            if (this.pod != null)
            {
                if (isJailbreaked)
                {
                    this.FileSystem = this.pod.JailbreakFileSystem;
                }
                else
                    this.FileSystem = this.pod.FileSystem;
            }
            iphone = FileSystem != null ? (IPhone)FileSystem.GetProvider() : null;
        }

        protected override bool InitProcedure()
        {
            if (this.pod != null)
            {
                base.OnProcedureMessageEvent("MSG_Rename_Progress_Message",null);
                return true;
            }
            else
            {
                this.OnProcedureCompeleteEvent("MSG_COM_Detect_Data");
                LogMessager.WriteInfo("Renaming init failed.");
                return false;
            }
        }

        protected override void DoProcedure()
        {
            if (this.iphone.ItemExists(olderpath))
            {
                if (!this.iphone.ItemExists(newpath))
                {
                    try
                    {
                        FileSystem.Rename(olderpath, newpath);
                    }
                    catch (Exception)
                    {
                        this.OnProcedureErrorEvent("MSG_NewFolder_Failed_UnKnown", this.newname);
                    }
                }
            }
            else
            {
                this.OnProcedureErrorEvent("MSG_NewFolder_Failed_Exist", this.newname);
            }
            this.OnProcedureCompeleteEvent("MSG_NewFolder_Success", this.newname);
        }
    }
}

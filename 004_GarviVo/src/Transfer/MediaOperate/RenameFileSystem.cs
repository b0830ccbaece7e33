/*
 * Renames a file or folder on a connected device, using either the jailbreak file system or the
 * normal one. The old and new paths are checked for existence through the file system's provider
 * before the rename is attempted. Each outcome is reported as an error or completion event that
 * carries the new name.
 */
using System;
using GarviVo.Exceptions;
using GarviVo.IPodDevice.FileSystems;
using IPhoneConnector;
using ToolsHelper.SysLog;

namespace GarviVo.Transfer.MediaOperate
{
    public class RenameFileSystem : AbstractProcedure
    {
        /// <summary>
        /// Chosen in the constructor according to isJailbreaked, and null when no device matches
        /// the serial number.
        /// </summary>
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
            // The provider is taken from the chosen file system. It stays null when there is no
            // device, and InitProcedure then stops the procedure before DoProcedure uses it.
            iphone = FileSystem != null ? FileSystem.GetProvider() : null;
        }

        /// <summary>
        /// A missing device reports a completion message and stops the procedure. Otherwise the
        /// rename progress message is shown.
        /// </summary>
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
            // Each failure is reported alone: a missing old path, a new path already taken, or a
            // failed rename ends here without the success that used to follow every case.
            if (!this.iphone.ItemExists(olderpath))
            {
                this.OnProcedureErrorEvent("MSG_NewFolder_Failed_UnKnown", this.newname);
                return;
            }
            if (this.iphone.ItemExists(newpath))
            {
                this.OnProcedureErrorEvent("MSG_NewFolder_Failed_Exist", this.newname);
                return;
            }
            // Any exception thrown by the rename becomes the unknown-failure error.
            try
            {
                FileSystem.Rename(olderpath, newpath);
            }
            catch (Exception)
            {
                this.OnProcedureErrorEvent("MSG_NewFolder_Failed_UnKnown", this.newname);
                return;
            }
            this.OnProcedureCompeleteEvent("MSG_NewFolder_Success", this.newname);
        }
    }
}

/*
 * Activates and rechecks the program's licence through a native library, keeping the outcome in
 * one shared instance. RegisterActivateSoftware passes an entered key to the native Activate call.
 * VerifySoftwareRegister reads a stored code from an INI file under the user's data folder and
 * passes it to Verify. Both read a KeyState structure from the returned pointer and take its valid
 * flag. They log any exception rather than throw it, so callers only ever see true or false.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using ToolsHelper.KeygenKey;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.IO;

namespace ToolsHelper.RegisterInfo
{
    public class ActivateManager
    {
        #region - Fields
        /// <summary>
        /// Holds the outcome of the last check; an exception during activation, or an early return
        /// for a missing data path, leaves it unchanged.
        /// </summary>
        private bool _isActivate;

        private static ActivateManager _instence = null;
        #endregion

        /// <summary>
        /// 激活注册
        /// </summary>
        /// <param name="registerKey">由程序产生的序列码</param>
        [DllImport("DorrolixActivate.dll", EntryPoint = "Activate", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Activate(string registerKey, char id1, char id2);

        /// <summary>
        /// 验证注册
        /// </summary>
        [DllImport("DorrolixActivate.dll", EntryPoint = "Verify", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Verify(string registerKey, char id1, char id2);

        #region - Porperty
        public bool IsActivate
        {
            get
            {
                return this._isActivate;
            }

            set
            {
                this._isActivate = value;
            }
        }
        #endregion

        /// <summary>
        /// 创建激活管理实例
        /// </summary>
        public static ActivateManager CreateInstence()
        {
            // Creates the shared instance on the first call and returns that same object
            // afterwards.
            if (_instence == null)
            {
                _instence = new ActivateManager();
                return _instence;
            }
            else
            {
                return _instence;
            }

        }

        /// <summary>
        /// 软件注册信息是否有效
        /// </summary>
        public bool RegisterActivateSoftware(string RegisterKey,char key1,char key2)
        {
             bool result = false;
             // A null or empty key skips the native call and returns false, leaving IsActivate as
             // it was.
             if (!string.IsNullOrEmpty(RegisterKey))
             {
                 char key_1 =key1;
                 char key_2 =key2;
                 try
                 {
                     KeyState ret = new KeyState();
                     // The native call returns a pointer to a KeyState; with no CharSet given, the
                     // key and both chars are marshalled as ANSI.
                     IntPtr re = Activate(RegisterKey, key_1, key_2);
                     ret = (KeyState)Marshal.PtrToStructure(re, typeof(KeyState));
                     this.IsActivate = ret.valid;
                     result = this.IsActivate;
                 }
                 catch (Exception eX)
                 {
                     // Any failure, such as the library failing to load, is logged and the method
                     // returns false.
                     LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}",eX.StackTrace,eX.Message), LogMessager.LogMessageType.Error);

                 }
            }
             return result;
        }

        /// <summary>
        /// 验证已注册信息
        /// </summary>
        public bool VerifySoftwareRegister(char key1,char key2)
        {
            bool result=false;
            KeyState ret = new KeyState();
            SoftwareInfo currentSoft = SoftwareInfo.getInstence();
            string moduleName=SoftwareInfo.ProgramAppName;
            if (!string.IsNullOrEmpty(moduleName))
            {
                string AppDataPath = CommonTools.GetAPPDATAPath(); ;
                if (string.IsNullOrEmpty(AppDataPath))
                {
                    LogMessager.WriteInfo("App Data Directory Path Is Null.");
                    // Returning here skips the final update, so IsActivate keeps its earlier
                    // value.
                    return result;
                }
                string regFileName = Path.Combine(AppDataPath, @"RaldavoConfig\ConfigReg.ini");
                if (File.Exists(regFileName))
                {
                    StringBuilder insBuilder = new StringBuilder(900);
                    try
                    {
                        string registerCode = "";
                        // Reads the RegCode entry from the section named after the program, up to
                        // 900 characters; an absent entry gives an empty string, so Verify is not
                        // called.
                        Win32API.GetPrivateProfileString(moduleName, "RegCode", null, insBuilder, 900, regFileName);
                        if (insBuilder != null)
                        {
                            registerCode = !string.IsNullOrEmpty(insBuilder.ToString()) ? insBuilder.ToString().Trim():"";
                        }

                        if (!string.IsNullOrEmpty(registerCode))
                        {
                            IntPtr re = Verify(registerCode, key1, key2);
                            ret = (KeyState)Marshal.PtrToStructure(re, typeof(KeyState));
                            result = ret.valid;
                           
                            // Only a completed verification updates the shared SoftwareInfo flag;
                            // a missing file, an empty code or an exception leaves it unchanged.
                            currentSoft.IsRegister = result;
                        }
                    }
                    catch (Exception eX)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", eX.StackTrace, eX.Message), LogMessager.LogMessageType.Error);

                    }
                }
            }

            // Every path except a missing data path reaches this line, so a missing file or an
            // empty code also sets IsActivate to false.
            this.IsActivate = result;
            return result;
        }
    }
}

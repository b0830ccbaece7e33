/*
 * Strips or detects characters that cannot appear in a Windows file name. ReplaceSpecialChar
 * removes the nine reserved path characters and eight control characters, while CheckSpecialChar
 * only reports whether any of the nine reserved characters is present. The shared instance from
 * getInstence holds no state, so both methods give the same result on any instance.
 */
using System;
using System.Linq;

namespace ToolsHelper.Tool
{
    /// <summary>
    /// 文件名验证类:检查输入的文件名称是否合规
    /// </summary>
    public class FileValidate
    {
        #region Singleton
        /// <summary>
        /// Shared instance returned by getInstence; it stays null until the first call to that
        /// method creates it.
        /// </summary>
        private static FileValidate _instence;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FileValidate()
        {
        }
     
        /// <summary>
        /// 提供全局的访问接口
        /// </summary>
        /// <returns></returns>
        public static FileValidate getInstence()
        {
            if (_instence == null)
            {
                _instence = new FileValidate();
                return _instence;
            }          
            return _instence;
        }
        #endregion

       /// <summary>
       /// 去掉字符中的非法字符
       /// </summary>
       /// <param name="ValidateString"></param>
       /// <returns>处理之后的字符</returns>
        public string ReplaceSpecialChar(string ValidateString)
        {
            // A null or empty input skips every replacement and is returned as it came in.
            if (!string.IsNullOrEmpty(ValidateString))
            {
                // Each Replace removes every occurrence of one character, so "a:b?c.txt" becomes
                // "abc.txt". The order of the calls does not change the result.
                ValidateString = ValidateString.Replace(@"\", "");
                ValidateString = ValidateString.Replace("/", "");
                ValidateString = ValidateString.Replace(":", "");
                ValidateString = ValidateString.Replace("*", "");
                ValidateString = ValidateString.Replace("?", "");
                ValidateString = ValidateString.Replace("\"", "");
                ValidateString = ValidateString.Replace("<", "");
                ValidateString = ValidateString.Replace(">", "");
                ValidateString = ValidateString.Replace("|", "");
                // The control characters below are removed here but are not reported by
                // CheckSpecialChar.
                ValidateString = ValidateString.Replace("\a", "");    //a  警报(0x07) - 将字符 \x0007 传送到输出设备。
                ValidateString = ValidateString.Replace("\b", "");    //b  退格(Backspace）(0x08） - 当前位置移到前一列
                ValidateString = ValidateString.Replace("\f", "");    //f  换页(0x0C) - 当前位置移到下页开头。
                ValidateString = ValidateString.Replace("\n", "");    //n  换行(0x0A) - 当前位置移到下一行开头。
                ValidateString = ValidateString.Replace("\r", "");   //r  返回(0x0D) - 当前位置移到本行开头。
                ValidateString = ValidateString.Replace("\t", "");    //t  水平制表符(0x09) - 跳到下一个TAB位置。
                ValidateString = ValidateString.Replace("\v", "");    //v  垂直制表符(0x0B) - 跳到下一个垂直制表位置。
                ValidateString = ValidateString.Replace("\0", "");    //0  空字符(0x00) - char(0)
            }
            return ValidateString;
        }

        /// <summary>
        /// 检查名称中是否含特殊字符
        /// </summary>
        /// <param name="ValidateString"></param>
        /// <returns>true:包含特殊字符 false:没有包含特殊字符</returns>
        public bool CheckSpecialChar(string ValidateString)
        {
            // Only the nine reserved path characters are tested, so a name holding just a tab or
            // newline gives false.
            string[] SpecailChar = new string[] { @"\", "/", ":", "*", "?", "\"", "<", ">", "|" };

            bool FindSpecialChar = false;
            //检查字符中是否含有非法字符
            foreach (string str in SpecailChar)
            {

                // A null argument throws here, because Contains is called on the null reference.
                if (ValidateString.Contains(str))
                {
                    FindSpecialChar = true;
                    // The first reserved character found settles the result, so the remaining
                    // characters are not checked.
                    break;
                }
            }
            return FindSpecialChar;
        }
    }
}

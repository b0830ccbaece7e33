/*
 * The program's log. Init opens one log file a day under the program's data folder (Log\yyyyMMdd.log);
 * every Write appends a time-stamped line with its message type. A log that cannot be written is
 * skipped, so logging never stops the caller.
 */
using System;
using System.IO;
using ToolsHelper.Tool;

namespace ToolsHelper.SysLog
{
    public static class LogMessager
    {
        /// <summary>
        /// 日志类型
        /// </summary>
        public enum LogMessageType
        {
            Info,
            Debug,
            Error,
            Exception
        }

        private static readonly object _lockObj = new object();
        private static string _logFilePath;
        private static bool _initializing;

        /// <summary>
        /// 初始化日志文件
        /// </summary>
        public static void Init()
        {
            lock (_lockObj)
            {
                if (_initializing)
                {
                    return;
                }
                _initializing = true;
                try
                {
                    string folder = Path.Combine(CommonTools.GetAPPDATAPath(), "Log");
                    Directory.CreateDirectory(folder);
                    _logFilePath = Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd") + ".log");
                }
                catch (Exception)
                {
                    _logFilePath = Path.Combine(Path.GetTempPath(), DateTime.Now.ToString("yyyyMMdd") + ".log");
                }
                finally
                {
                    _initializing = false;
                }
            }
        }

        public static void Write(string message, LogMessageType messageType)
        {
            if (_logFilePath == null)
            {
                Init();
            }
            lock (_lockObj)
            {
                try
                {
                    if (_logFilePath != null)
                    {
                        File.AppendAllText(_logFilePath, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, messageType, message, Environment.NewLine));
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }
    }
}

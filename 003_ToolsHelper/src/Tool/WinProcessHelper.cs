/*
 * Finds and ends processes by id, by name or through their parent–child links. Process lists come
 * from System.Diagnostics and the parent and child links from WMI Win32_Process queries. The
 * parameterless GetUsedProcess takes each process named "ATH" and, through the two-argument
 * overload, finds its parent. It kills an "ATH" process whose parent can no longer be opened and
 * collects the other parents in a list. Every kill calls Process.Kill directly, so a process that
 * exits first or is denied access throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ToolsHelper.Tool
{
    public static class WinProcessHelper
    {
        /// <summary>
        /// Open flags for _lopen. HFILE_ERROR is the handle value _lopen returns when it fails.
        /// </summary>
        public static int OF_READWRITE = 2;
        public static int OF_SHARE_DENY_NONE = 0x40;
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);

        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Goes through every running process rather than opening the PID directly, so an id that
        /// no longer exists kills nothing and does not throw.
        /// </summary>
        public static void KillProc(int PID)
        {
            //Kill
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                if (process.Id == PID)
                {
                    process.Kill();
                }
            }
        }

        public static void KillProc(string processname)
        {
            //Kill
            Process[] processes = Process.GetProcesses();
            foreach (Process process in processes)
            {
                // Process.ProcessName has no ".exe" extension, so the argument must leave it out.
                // The comparison ignores case; a process that ends while the list is read is skipped.
                try
                {
                    if (process.ProcessName.ToString().ToLower() == processname.ToLower())
                    {
                        process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                }
            }
        }

        /// <summary>
        /// get all test or updateutil process
        /// </summary>
        /// <returns></returns>
        public static List<ProcessEntry> GetUsedProcess()
        {
            List<ProcessEntry> processlist = new List<ProcessEntry>();

            Process[] currentprocess = Process.GetProcessesByName("ATH");

            if (currentprocess.Count() > 0)
            {

                foreach (Process p in currentprocess)
                {
                    bool? resultState = GetUsedProcess(p.Id, ref processlist);

                    // The check is true only when the parent lookup returned false. That happens
                    // when the parent id cannot be opened, for example because the parent has
                    // exited.
                    if (resultState == false && resultState != null)
                    {
                        p.Kill();
                    }
                }

            }
            return processlist;
        }

        /// <summary>
        /// 这里只能kill 一层，如果下一层已经结束了，那么再往下走，也找不到子进程信息，ps efax 查看父进程是1的
        /// </summary>
        /// <param name="processid"></param>
        /// <returns></returns>
        public static bool KillAllChildProcess(int processid)
        {
            int temppid = 0;
            String processname = "";
            using (var searcher = new ManagementObjectSearcher(
 "Select ProcessId, Name, ParentProcessId From Win32_Process Where ParentProcessId=" + processid.ToString()))
            {
                using (ManagementObjectCollection collection = searcher.Get())
                {
                    foreach (var item in collection)
                    {
                        // WMI reports only the direct children of processid. Their Name includes
                        // the ".exe" extension, which the fixed names below match by substring.
                        temppid = Convert.ToInt32(item["ProcessId"]);
                        processname = item["Name"].ToString().ToLower();
                        if (processname.Contains("imobieupdate.exe") || processname.Contains("ath.exe"))
                        {
                            KillProc(temppid);
                        }
                    }
                }
            }
            // Returns true even when no child was found or killed.
            return true;
        }

        public static bool? GetUsedProcess(int processid, ref List<ProcessEntry> processlist)
        {
            bool? resultState = false;

            int CorePid = processid;
            // Looks up the parent id of a single process through WMI.
            string qry = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", CorePid);

            UInt32 ParentPid;
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("root\\CIMV2", qry))
            using (ManagementObjectCollection moc = mos.Get())
            {
                ManagementObjectCollection.ManagementObjectEnumerator mocEnumerator = moc.GetEnumerator();
                // No row means the process ended after it was listed, and the method throws instead of
                // returning.
                if (!mocEnumerator.MoveNext())
                    throw new Exception("Huh?");

                ManagementBaseObject objE = mocEnumerator.Current;
                // WMI returns ParentProcessId as an unsigned 32-bit value, which is cast to int for
                // GetProcessById.
                ParentPid = (UInt32)objE["ParentProcessId"];
            }

            Process parentProcess = null;
            try
            {
                // GetProcessById throws when no process has that id, and that exception is turned
                // into a false result.
                parentProcess = Process.GetProcessById((int)ParentPid);

                resultState = true;


            }
            catch
            {
                resultState = false;
            }
            if (resultState == true && resultState != null)
            {
                // The calling process is never added, even when it is the parent.
                if (parentProcess.Id != Process.GetCurrentProcess().Id)//防止自已瞎整
                {
                    ProcessEntry entry = new ProcessEntry();
                    // ".exe" is appended so the stored name matches the form used in WMI process
                    // names.
                    entry.Processname = parentProcess.ProcessName + ".exe";
                    entry.Pid = Convert.ToInt32(parentProcess.Id);
                    processlist.Add(entry);
                }
            }
            return resultState;
        }
    }

    /// <summary>
    /// Holds the name and id of one parent process collected by GetUsedProcess.
    /// </summary>
    public class ProcessEntry
    {
        private string _processname = "";
        public string Processname
        {
            get { return _processname; }
            set { _processname = value; }
        }

        private int _pid;
        public int Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }
    }
}

/*
 * Reads and rewrites the Books.plist e-book list on the device through a local temporary copy.
 * ParsePlist records the device and temp paths, copies the device file into the session's temp
 * folder, parses it as a dictionary and deletes the copy. SaveiBookPlist reuses those paths, or
 * builds them if ParsePlist was never called. It renames the device file to a backup, writes the
 * dictionary locally as a binary plist, copies it over and drops the backup, restoring it if the
 * copy throws. Both paths live on the instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ToolsHelper.Plist;

namespace GarviVo.Transfer.Util
{
	/// <summary>
	/// 对iBook的Plist进行操作
	/// </summary>
	public class iBookPlistParse : IDisposable
	{
		private string DeviceiBookPlistPath { get; set; }

		private string CachePath { get; set; }

		public Dictionary<string, object> ParsePlist(IPod pod)
		{
			Dictionary<string, object> mPlistIbook = null;
			DeviceiBookPlistPath = System.IO.Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist");
			CachePath = System.IO.Path.Combine(pod.Session.TempFilesPath, "Books.plist");
			if (File.Exists(CachePath))
			{
				File.Delete(CachePath);
			}
			if (pod.FileSystem.FileExists(DeviceiBookPlistPath))
			{
				pod.FileSystem.CopyFileFromDevice(DeviceiBookPlistPath, CachePath);
				if (File.Exists(CachePath))
				{
					// The cast throws if the plist root is not a dictionary.
					mPlistIbook = (Dictionary<string, object>)PListReadWrite.readPlist(CachePath);
					try
					{
						File.Delete(CachePath);
					}
					catch
					{
					}
				}
			}
			// Stays null when the device has no Books.plist or the copy never reached the temp
			// folder.
			return mPlistIbook;
		}

		/// <summary>
		/// 保存iBook plist
		/// </summary>
		/// <param name="pod"></param>
		/// <param name="GlobaliBookPlistDic"></param>
		/// <returns></returns>
		public bool SaveiBookPlist(IPod pod, ref Dictionary<string, object> GlobaliBookPlistDic)
		{
			//plist保存 标识
			bool saveFlag = false;
			//操作plist
			if (string.IsNullOrEmpty(CachePath))
			{
				CachePath = System.IO.Path.Combine(pod.Session.TempFilesPath, "Books.plist");
			}
			if (string.IsNullOrEmpty(DeviceiBookPlistPath))
			{
				DeviceiBookPlistPath = System.IO.Path.Combine(pod.FileSystem.DriveLetter, "Books/Books.plist");
			}
			if (File.Exists(CachePath))
			{
				File.Delete(CachePath);
			}
			if (pod.FileSystem.FileExists(DeviceiBookPlistPath))
			{
				pod.FileSystem.Rename(DeviceiBookPlistPath, DeviceiBookPlistPath + "_Backup");
			}
			try
			{
				PListReadWrite.writeBinary(GlobaliBookPlistDic, CachePath);
			}
			catch
			{
				if (pod.FileSystem.FileExists(DeviceiBookPlistPath + "_Backup"))
				{
					pod.FileSystem.Rename(DeviceiBookPlistPath + "_Backup", DeviceiBookPlistPath);
				}
				return saveFlag;
			}
			if (File.Exists(CachePath))
			{
				try
				{
					// A device with no book yet has no Books folder to copy the list into.
					string booksFolder = System.IO.Path.Combine(pod.FileSystem.DriveLetter, "Books");
					if (!pod.FileSystem.DirectoryExists(booksFolder))
					{
						pod.FileSystem.CreateDirectory(booksFolder);
					}
					pod.FileSystem.CopyFileToDevice(CachePath, DeviceiBookPlistPath);
					if (pod.FileSystem.FileExists(DeviceiBookPlistPath + "_Backup"))
					{
						pod.FileSystem.DeleteFile(DeviceiBookPlistPath + "_Backup");
					}
					saveFlag = true;
				}
				catch
				{
					// Any file at the original path is deleted before the backup is renamed back,
					// so the rename target is free.
					if (pod.FileSystem.FileExists(DeviceiBookPlistPath + "_Backup"))
					{
						if (pod.FileSystem.FileExists(DeviceiBookPlistPath))
						{
							pod.FileSystem.DeleteFile(DeviceiBookPlistPath);
						}
						pod.FileSystem.Rename(DeviceiBookPlistPath + "_Backup", DeviceiBookPlistPath);
					}
					// The callers' own failure paths mark the books not saved.
					throw;
				}
			}
			return saveFlag;
		}

		public void Dispose()
		{
			GC.Collect();
		}
	}
}

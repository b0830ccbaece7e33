/*
 * Collects photo entries from an iOS device's camera folder. The constructor looks up the device
 * by key and prepares an empty list. ReadPhoto then lists the /DCIM subfolders, drops the hidden
 * ones (thumbnails, .MISC), and passes the rest to GetFolderImage, which adds one PhotoInfo per
 * file and recurses into nested directories. Any failure during the walk is logged, and the list
 * keeps whatever was added before it.
 */
namespace GarviVo.DCIMPhoto
{
  using global::GarviVo.CPod;
  using global::GarviVo.DataTypes;
  using global::GarviVo.Exceptions;
  using IPhoneConnector;
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;

  public class PhotoManage
  {
    private IPod ipod;
    private IPhone _iPhone;
    /// <summary>
    /// Filled by ReadPhoto. It is created only for iOS devices, so for any other device it stays
    /// null and adding to it fails into ReadPhoto's catch.
    /// </summary>
    private List<PhotoInfo> _photoList;
    public List<PhotoInfo> PhotoList
    {
      get { return this._photoList; }
      set { this._photoList = value; }
    }

    public PhotoManage(string identity)
    {
      if (!string.IsNullOrEmpty(identity))
      {
        this.ipod = CIPodManager.getInstence().GetCIPodByKey(identity);
        if (ipod.DeviceInfo.IsIosDevice)
        {
          if (this.PhotoList == null)
          {
            this.PhotoList = new List<PhotoInfo>();
          }
          else
          {
            this.PhotoList.Clear();
          }
        }
      }
    }

    /// <summary>
    /// read photo in apple device
    /// </summary>
    public void ReadPhoto()
    {
      // The provider is read again on each call. If it is not an IPhone, the field is null and the
      // next call fails into the catch below.
      this._iPhone = ipod.FileSystem.GetProvider();
      try
      {
        //read DCIM Folder
        List<IPhoneFileInfo> fileList = this._iPhone.GetItemsInDirectory("/DCIM", DirectoryItems.Folders);
        if (fileList != null && fileList.Count > 0)
        {
          // Only the camera roll's folders hold photos: the hidden ones, the thumbnail folder
          // (.THMB) and the device's .MISC, are removed.
          fileList.RemoveAll(f => f.Name.Trim().StartsWith("."));
          this.GetFolderImage(fileList);
        }
      }
      catch (Exception ex)
      {
        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
      }
    }

    private void GetFolderImage(List<IPhoneFileInfo> FolderList)
    {
      if (FolderList != null && FolderList.Count > 0)
      {
        foreach (var item in FolderList)
        {
          // Each entry is listed as a folder, files and folders both, so a nested folder is seen
          // and walked as a folder in turn (a files-only listing never showed one).
          List<IPhoneFileInfo> subItems = this._iPhone.GetItemsInDirectory(item.Path, DirectoryItems.All);
          if (subItems != null)
          {
            foreach (IPhoneFileInfo subItem in subItems)
            {
              if (subItem.Type != FileType.Directory)
              {
                PhotoInfo pinfo = new PhotoInfo();
                pinfo.PhotoName = this.GetFileName(subItem.Name);
                pinfo.PhotoSize = subItem.Size;
                pinfo.PhotoUpdateTime = subItem.LastEdited;
                pinfo.Path = subItem.Path;
                pinfo.PhotoType = this.GetFileSuffix(subItem.Name);
                this.PhotoList.Add(pinfo);
              }
              else
              {
                this.GetFolderImage(new List<IPhoneFileInfo> { subItem });
              }
            }
          }
        }
      }
    }

    /// <summary>
    ///get image name 
    /// </summary>
    private string GetFileName(string fileName)
    {
      string fName = "";
      if (!string.IsNullOrEmpty(fileName))
      {
        try
        {
          // Cuts the name at the first dot: "IMG_0001.JPG" gives "IMG_0001", while a name with no
          // dot or a leading dot gives an empty name.
          int chspace = fileName.IndexOf(".") > 0 ? fileName.IndexOf(".") : 0;
          if (chspace != 0)
          {
            fName = fileName.Substring(0, chspace);
          }
        }
        catch (Exception ex)
        {
          ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
        }
      }
      return fName;
    }

    /// <summary>
    ///get image suffix 
    /// </summary>
    private string GetFileSuffix(string fileName)
    {
      string Fsuffix = "Unknown";
      try
      {
        if (!string.IsNullOrEmpty(fileName))
        {
          // Takes the text after the first dot: "IMG_0001.JPG" gives "JPG" and "a.b.c" gives
          // "b.c". With no dot, IndexOf returns -1, so chspace is 0 and the type stays "Unknown".
          int chspace = fileName.IndexOf(".") + 1 > 0 ? fileName.IndexOf(".") + 1 : 0;
          if (chspace != 0)
          {
            Fsuffix = fileName.Substring(chspace, fileName.Length - chspace);
          }
          else
          {
            Fsuffix = "Unknown";
          }
        }
        else
        {
          Fsuffix = "Unknown";
        }
      }
      catch (Exception ex)
      {
        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
      }

      return Fsuffix;
    }
  }
}

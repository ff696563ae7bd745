/*
 * Static file-system helpers that delete a file or a directory tree, optionally clearing read-only
 * attributes first, and list root-level directories flagged as temporary.
 */
namespace App.Platform
{
  using System;
  using System.Collections;

  using System.IO;

  public sealed class FileUtil
  {
    private FileUtil()
    {}

    public static void DeleteFile(string fileName, bool bForceDelete)
    {
      FileInfo fileinfo = new FileInfo(fileName);
      if (fileinfo.Exists)
      {
        // Without bForceDelete, a read-only file goes straight to Delete, which then throws.
        if (bForceDelete)
        {
          if ((fileinfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
          {
            fileinfo.Attributes &= ~FileAttributes.ReadOnly;
          }
        }
        fileinfo.Delete();
      }
    }

    public static void DeleteDirectory(string fileName, bool bForceDelete)
    {
      DirectoryInfo dirinfo = new DirectoryInfo(fileName);
      if (dirinfo.Exists)
      {
        if (bForceDelete)
        {
          // Clears read-only on each direct child; each subdirectory is cleaned and deleted by the
          // recursive call before this directory's final recursive Delete.
          foreach (FileSystemInfo fileinfo in dirinfo.GetFileSystemInfos())
          {
            if ((fileinfo.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
              fileinfo.Attributes &= ~FileAttributes.ReadOnly;
            }
            if (fileinfo is DirectoryInfo)
            {
              DeleteDirectory(fileinfo.FullName, true);
            }
          }
        }
        dirinfo.Delete(true);
      }
    }

    public static string[] GetTemporaryDirectories()
    {
      string[] directories;
      try
      {
        FileAttributes sc = FileAttributes.Directory | FileAttributes.Temporary;
        ArrayList al = new ArrayList();
        // Only the root's immediate children are checked; both Directory and Temporary must be
        // set, and names rather than full paths are returned.
        DirectoryInfo di = new DirectoryInfo(@"\");
        foreach (DirectoryInfo dirinfo in di.GetDirectories())
        {
          if ((dirinfo.Attributes & sc) == sc)
            al.Add(dirinfo.Name);
        }
        directories = (string[])al.ToArray(typeof(string));
        if (directories == null)
        {
          directories = new string[0];
        }

      }
      catch (Exception)
      {
        // Any failure yields an empty array instead of an exception.
        directories = new string[0];
      }
      catch
      {
        directories = new string[0];
      }
      return directories;
    }


  }
}

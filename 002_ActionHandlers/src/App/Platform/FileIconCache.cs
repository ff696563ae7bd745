namespace App.Platform
{
  using GdiNative = global::DeviceState.NativeMethods;
  using System;
  using System.Collections;
  using System.IO;
  using App.Shell;

  public class FileIconCache : IDisposable
  {
    private const uint ShgfiIcon = 256;
    private const uint ShgfiSmallIcon = 1;

    // Flag: Has Dispose already been called?
    private bool disposed = false;
    private Hashtable icons = new Hashtable();

    public FileIconCache()
    { }

    ~FileIconCache()
    {
      this.Dispose(false);
    }

    #region IDisposable Members

    public void Dispose()
    {
      // Dispose of unmanaged resources.
      Dispose(true);
      // Suppress finalization.
      GC.SuppressFinalize(this);
    }

    #endregion

    protected virtual void Dispose(bool disposing)
    {
      // Check to see if Dispose has already been called.
      if (!this.disposed)
      {
        // Release the cached icon handles.
        if (this.icons != null)
        {
          this.ClearIcons();
          this.icons = null;
        }
      }
      this.disposed = true;
    }

    /// <summary>
    ///  returns icon
    ///  pass name and largeIcon, if found in the cache returns it, otherwise loads the icon (small unless largeIcon is set) and inserts it into the cache
    /// </summary>
    public IntPtr GetIconHandle(string fileName, bool largeIcon)
    {
      string sExt;
      // check if entry exists
      try
      {
        sExt = Path.GetExtension(fileName) + (largeIcon ? "|large" : "|small");
      }
      catch
      {
        return IntPtr.Zero;
      }
      if (!this.icons.Contains(sExt))
      {
        if (this.icons.Count >= 100)
        {
          this.ClearIcons();
        }

        byte[] fileInfo = new byte[692];
        uint flags = ShgfiIcon;
        if (!largeIcon)
        {
          flags |= ShgfiSmallIcon;
        }

        if (ShellFileApi.GetFileInfo(fileName, 0, fileInfo, (uint)fileInfo.Length, flags) == 0)
        {
          return IntPtr.Zero;
        }

        IntPtr icon = new IntPtr(BitConverter.ToInt32(fileInfo, 0));
        this.icons.Add(sExt, icon);
        return icon;
      }
      else return (IntPtr)this.icons[sExt];
    }

    private void ClearIcons()
    {
      if (this.icons != null)
      {
        foreach (DictionaryEntry entry in this.icons)
        {
          IntPtr hIcon = (IntPtr)this.icons[entry.Key as string];
          GdiNative.DestroyIcon(hIcon);
        }
        this.icons.Clear();
      }
    }
  }
}

/*
 * Makes a rectangular area of a control act as a link. The constructor subscribes to the control's
 * Click event, the handler checks whether the recorded stylus point falls inside the area, and a
 * hit opens the stored URI through the shell.
 */
namespace App.Platform
{
  using GdiNative = global::DeviceState.NativeMethods;
  using System;
  using System.Windows.Forms;
  using System.Drawing;

  using System.Runtime.InteropServices;
  using App.Shell;

  internal class LinkLauncher
  {
    private const int SwShowNormal = 1;

    private Control parent;
    private Rectangle rectWhenActive;
    private string open_filename;
    private Uri uri;

    public LinkLauncher(Control parent, Rectangle area, string filename, Uri uri)
    {
      this.rectWhenActive = area;
      this.open_filename = filename;
      this.parent = parent;
      this.uri = uri;
      // The subscription is never removed, so the control's event keeps this launcher alive.
      parent.Click += new EventHandler(Click_handler);
    }

    void Click_handler(object sender, EventArgs e)
    {
      Point[] points = new Point[1];
      uint num = 0;
      // Only one point is requested; num reports how many came back, so a click with no recorded
      // point does nothing.
      if (GdiNative.GetMouseMovePoints(points, 1, ref num) && num > 0)
      {
        // Raw points are divided by 4 before mapping to client coordinates; e.g. a raw (480, 800)
        // becomes screen (120, 200).
        points[0].Y /= 4;
        points[0].X /= 4;
        Point location = this.parent.PointToClient(points[0]);
        if (rectWhenActive.Contains(location.X, location.Y))
          this.OnClickScreen();
      }
    }

    unsafe void OnClickScreen()
    {
      ShellFileApi.ShellExecuteInfo shellExecuteInfo = new ShellFileApi.ShellExecuteInfo();

      // The shell reads a null-terminated string through a pointer, so a terminator is appended
      // and the array stays pinned until ExecuteShell returns.
      string shellinfo = this.uri.ToString() + '\0';
      char[] shell = shellinfo.ToCharArray();
      fixed (char* pBytes = shell)
      {
        shellExecuteInfo.ExecuteSize = (uint)Marshal.SizeOf(shellExecuteInfo);
        // With a zero mask, null verb and no window, the URI is opened with its default action in
        // a normal window.
        shellExecuteInfo.ExecuteMask = 0;
        shellExecuteInfo.ExecuteHwnd = System.IntPtr.Zero;
        shellExecuteInfo.ExecuteVerb = IntPtr.Zero;
        shellExecuteInfo.ExecuteFile = (IntPtr)pBytes;
        shellExecuteInfo.ExecuteParameters = System.IntPtr.Zero;
        shellExecuteInfo.ExecuteDirectory = System.IntPtr.Zero;
        shellExecuteInfo.ExecuteShowCmd = SwShowNormal;
        shellExecuteInfo.ExecuteInstance = System.IntPtr.Zero;
        shellExecuteInfo.ExecuteProcess = System.IntPtr.Zero;
        ShellFileApi.ExecuteShell(ref shellExecuteInfo);
      }
    }
  }
}

namespace App.Platform
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// On the device the window brought to the foreground becomes the active one, and a second start
    /// of the program brings the first one's window to the front (the Compact Framework does both).
    /// Under Mono on an X display without a window manager nothing activates a window; there this
    /// class does what a window manager does: it names the window in the root window's
    /// _NET_ACTIVE_WINDOW property, which the owning program's windowing layer turns into the
    /// activation. Elsewhere it does nothing.
    /// </summary>
    internal static class WindowActivation
    {
        private const int IsViewable = 2;
        private static IntPtr display;

        private static bool OnX11
        {
            get { return Environment.OSVersion.Platform == PlatformID.Unix && Environment.GetEnvironmentVariable("DISPLAY") != null; }
        }

        /// <summary>
        /// Makes the form the active window. As on the device, the activation has happened when this
        /// returns: the form's activation and focus messages are handled before it returns, so none
        /// of them arrives after the next window opens.
        /// </summary>
        public static void Activate(Form form)
        {
            if (OnX11 && form != null && form.Visible)
            {
                try
                {
                    SetActive(form.Handle);
                    XSync(Display(), false);
                    for (int i = 0; i < 100 && (Form.ActiveForm != form || !form.ContainsFocus); i++)
                    {
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(2);
                    }
                    Application.DoEvents();
                }
                catch (Exception)
                {
                    // No X library: the window stays as it is.
                }
            }
        }

        /// <summary>
        /// Brings the front-most shown window with this title that another program owns to the front;
        /// false when there is none.
        /// </summary>
        public static bool ActivateOther(string title)
        {
            if (!OnX11 || title == null)
            {
                return false;
            }
            try
            {
                IntPtr dpy = Display();
                IntPtr root, parent, children;
                int count;
                if (XQueryTree(dpy, XDefaultRootWindow(dpy), out root, out parent, out children, out count) == 0)
                {
                    return false;
                }
                try
                {
                    // The children come bottom first, so the last match is the front-most one.
                    for (int i = count - 1; i >= 0; i--)
                    {
                        IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                        if (Control.FromHandle(window) == null && IsShown(dpy, window) && title == Name(dpy, window))
                        {
                            XRaiseWindow(dpy, window);
                            SetActive(window);
                            return true;
                        }
                    }
                }
                finally
                {
                    if (children != IntPtr.Zero)
                    {
                        XFree(children);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static IntPtr Display()
        {
            if (display == IntPtr.Zero)
            {
                display = XOpenDisplay(IntPtr.Zero);
            }
            return display;
        }

        private static void SetActive(IntPtr window)
        {
            IntPtr dpy = Display();
            IntPtr data = window;
            XChangeProperty(dpy, XDefaultRootWindow(dpy), XInternAtom(dpy, "_NET_ACTIVE_WINDOW", false), (IntPtr)33, 32, 0, ref data, 1);
            XFlush(dpy);
        }

        private static bool IsShown(IntPtr dpy, IntPtr window)
        {
            // map_state follows the colormap and map_installed in XWindowAttributes: at byte 92
            // with 64-bit pointers and longs, at byte 68 with 32-bit ones.
            IntPtr attributes = Marshal.AllocHGlobal(256);
            try
            {
                if (XGetWindowAttributes(dpy, window, attributes) == 0)
                {
                    return false;
                }
                int offset = IntPtr.Size == 8 ? 92 : 68;
                return Marshal.ReadInt32(attributes, offset) == IsViewable;
            }
            finally
            {
                Marshal.FreeHGlobal(attributes);
            }
        }

        private static string Name(IntPtr dpy, IntPtr window)
        {
            IntPtr name;
            if (XFetchName(dpy, window, out name) == 0 || name == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringAnsi(name);
            }
            finally
            {
                XFree(name);
            }
        }

        [DllImport("libX11")]
        private static extern IntPtr XOpenDisplay(IntPtr name);

        [DllImport("libX11")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libX11", CharSet = CharSet.Ansi)]
        private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

        [DllImport("libX11")]
        private static extern int XChangeProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr type, int format, int mode, ref IntPtr data, int count);

        [DllImport("libX11")]
        private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);

        [DllImport("libX11")]
        private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, IntPtr attributes);

        [DllImport("libX11")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

        [DllImport("libX11")]
        private static extern int XRaiseWindow(IntPtr display, IntPtr window);

        [DllImport("libX11")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libX11")]
        private static extern int XSync(IntPtr display, bool discard);
    }
}

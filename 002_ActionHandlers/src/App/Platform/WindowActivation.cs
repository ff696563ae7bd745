namespace App.Platform
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    /// <summary>
    /// On the device a second start of the program brings the first one's window to the front (the
    /// Compact Framework does this). Under Mono on an X display this class asks the window manager for
    /// it, as a task switcher does: a _NET_ACTIVE_WINDOW request for the managed window with the
    /// program's title. Elsewhere it does nothing.
    /// </summary>
    internal static class WindowActivation
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct ClientMessage
        {
            public int Type;
            public IntPtr Serial;
            public int SendEvent;
            public IntPtr Display;
            public IntPtr Window;
            public IntPtr MessageType;
            public int Format;
            public IntPtr Source, Time, Current, Data3, Data4;
        }

        private const int ClientMessageType = 33;
        private const int SubstructureMasks = (1 << 19) | (1 << 20);

        /// <summary>
        /// Brings the managed window with this title that another program owns to the front; false
        /// when there is none.
        /// </summary>
        public static bool ActivateOther(string title)
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix || Environment.GetEnvironmentVariable("DISPLAY") == null || title == null)
            {
                return false;
            }
            try
            {
                IntPtr dpy = XOpenDisplay(IntPtr.Zero);
                IntPtr root = XDefaultRootWindow(dpy);
                IntPtr type, windows;
                int format;
                IntPtr count, after;
                if (XGetWindowProperty(dpy, root, XInternAtom(dpy, "_NET_CLIENT_LIST", false), IntPtr.Zero, (IntPtr)1024, false, (IntPtr)33,
                    out type, out format, out count, out after, out windows) != 0 || windows == IntPtr.Zero)
                {
                    return false;
                }
                try
                {
                    // The list comes oldest first; the newest screen with the title is the one in front.
                    for (int i = (int)count - 1; i >= 0; i--)
                    {
                        IntPtr window = Marshal.ReadIntPtr(windows, i * IntPtr.Size);
                        if (Control.FromHandle(window) == null && title == Name(dpy, window))
                        {
                            ClientMessage request = new ClientMessage { Type = ClientMessageType, SendEvent = 1, Display = dpy, Window = window,
                                MessageType = XInternAtom(dpy, "_NET_ACTIVE_WINDOW", false), Format = 32, Source = (IntPtr)1 };
                            XSendEvent(dpy, root, false, (IntPtr)SubstructureMasks, ref request);
                            XFlush(dpy);
                            return true;
                        }
                    }
                }
                finally
                {
                    XFree(windows);
                }
            }
            catch (Exception)
            {
            }
            return false;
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
        private static extern int XGetWindowProperty(IntPtr display, IntPtr window, IntPtr property, IntPtr offset, IntPtr length, bool delete, IntPtr requestedType,
            out IntPtr actualType, out int actualFormat, out IntPtr count, out IntPtr bytesAfter, out IntPtr data);

        [DllImport("libX11")]
        private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr eventMask, ref ClientMessage message);

        [DllImport("libX11")]
        private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);

        [DllImport("libX11")]
        private static extern int XFree(IntPtr data);

        [DllImport("libX11")]
        private static extern int XFlush(IntPtr display);
    }
}

// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.MessageWindow: a hidden window that receives
// messages in WndProc. Each window gets a handle of its own; messages reach it through Dispatch, which the
// device stand-in (libcoredll) calls for PostMessage/SendMessage.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Microsoft.WindowsCE.Forms
{
    public class MessageWindow : IDisposable
    {
        private static readonly Dictionary<IntPtr, MessageWindow> windows = new Dictionary<IntPtr, MessageWindow>();
        private static int lastHandle = 0x10000;
        private readonly SynchronizationContext context;
        private readonly Queue<Message> posted = new Queue<Message>();
        private IntPtr hwnd;

        private delegate bool WindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, bool wait);
        private static readonly WindowProc windowProc = Dispatch;

        [DllImport("coredll")]
        private static extern void DeviceRegisterWindowProc(WindowProc proc);

        static MessageWindow()
        {
            DeviceRegisterWindowProc(windowProc);
        }

        public MessageWindow()
        {
            context = SynchronizationContext.Current;
            hwnd = new IntPtr(Interlocked.Increment(ref lastHandle));
            lock (windows) windows[hwnd] = this;
        }

        public IntPtr Hwnd
        {
            get { return hwnd; }
        }

        protected virtual void WndProc(ref Message m)
        {
        }

        /// <summary>Delivers a message to the window with that handle, on the thread that made it; false when none has it.</summary>
        public static bool Dispatch(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, bool wait)
        {
            MessageWindow window;
            lock (windows)
            {
                if (!windows.TryGetValue(hwnd, out window)) return false;
            }
            Message m = new Message { HWnd = hwnd, Msg = msg, WParam = wParam, LParam = lParam };
            SendOrPostCallback call = delegate { window.WndProc(ref m); };
            if (window.context == null) call(null);
            else if (wait) window.context.Send(call, null);
            else
            {
                // Posted messages keep their order, as in a window's message queue, whatever the context's own order.
                lock (window.posted)
                {
                    window.posted.Enqueue(m);
                    if (window.posted.Count > 1) return true;
                }
                window.context.Post(window.DeliverPosted, null);
            }
            return true;
        }

        private void DeliverPosted(object state)
        {
            while (true)
            {
                Message m;
                lock (posted)
                {
                    if (posted.Count == 0) return;
                    m = posted.Peek();
                }
                WndProc(ref m);
                lock (posted) posted.Dequeue();
            }
        }

        public void Dispose()
        {
            lock (windows) windows.Remove(hwnd);
            hwnd = IntPtr.Zero;
        }
    }
}

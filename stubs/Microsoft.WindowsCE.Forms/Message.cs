// Stand-in for the Compact Framework's Microsoft.WindowsCE.Forms.Message: a window message.
using System;

namespace Microsoft.WindowsCE.Forms
{
    public struct Message
    {
        public IntPtr HWnd;
        public int Msg;
        public IntPtr WParam;
        public IntPtr LParam;
        public IntPtr Result;
    }
}

using System;

namespace NativeInterop
{
    internal class RangeEventArgs : EventArgs
    {
        private uint start;
        private uint end;

        public uint NativeMethods
        {
            get { return start; }
        }

        public uint End
        {
            get { return end; }
        }

        public RangeEventArgs(uint start, uint end)
        {
            this.start = start;
            this.end = end;
        }
    }
}

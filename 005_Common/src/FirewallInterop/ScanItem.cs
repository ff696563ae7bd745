using System.Runtime.InteropServices;

namespace FirewallInterop
{
    [StructLayout(LayoutKind.Sequential)]
    public class ScanItem
    {
        private uint attributes;
        private uint size;

        public uint Attributes
        {
            get { return attributes; }
            set { attributes = value; }
        }

        public uint Size
        {
            get { return size; }
            set { size = value; }
        }
    }
}

namespace App.Crypto
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// Structures passed to the device's point-to-point message queue calls (MessageQueueApi).
    /// </summary>
    internal sealed class NativeTypes
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct MessageQueueOptions
        {
            public uint Size;
            public uint Flags;
            public uint MaxMessages;
            public uint MaxMessageSize;
            public int ReadAccess;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MessageQueueInfo
        {
            public uint Size;
            public uint Flags;
            public uint MaxMessages;
            public uint MaxMessageSize;
            public uint CurrentMessages;
            public uint MaxQueueMessages;
            public ushort Readers;
            public ushort Writers;
        }

        private NativeTypes()
        {
        }
    }
}

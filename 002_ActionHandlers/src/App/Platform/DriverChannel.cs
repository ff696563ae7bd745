namespace App.Platform
{
    using System;
    using System.ComponentModel;
    using App.Crypto;
    using MessageQueue;
    using Kernel = global::DeviceState.Kernel;

    /// <summary>
    /// The reading end of a named point-to-point message queue of the device.
    /// </summary>
    internal sealed class DriverChannel : IDisposable
    {
        private IntPtr queue;

        public DriverChannel(string name, ref NativeTypes.MessageQueueOptions options)
        {
            this.queue = MessageQueueApi.CreateQueue(name, ref options);
            if (this.queue == IntPtr.Zero)
            {
                throw new Win32Exception();
            }
        }

        public bool GetInfo(ref NativeTypes.MessageQueueInfo info)
        {
            return MessageQueueApi.GetQueueInfo(this.queue, ref info);
        }

        /// <returns>True when a message waits; false once the queue is closed.</returns>
        public bool WaitForMessage()
        {
            return this.queue != IntPtr.Zero && Kernel.WaitForSingleObject(this.queue, Kernel.Infinite) == Kernel.WaitObject0;
        }

        public bool IsEmpty()
        {
            NativeTypes.MessageQueueInfo info = new NativeTypes.MessageQueueInfo();
            info.Size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(info);
            return !this.GetInfo(ref info) || info.CurrentMessages == 0;
        }

        public bool Read(byte[] buffer, uint size, ref uint read, uint timeout, ref uint flags)
        {
            return MessageQueueApi.ReadQueue(this.queue, buffer, size, ref read, timeout, ref flags);
        }

        public void Dispose()
        {
            if (this.queue != IntPtr.Zero)
            {
                MessageQueueApi.CloseQueue(this.queue);
                this.queue = IntPtr.Zero;
            }
        }
    }
}

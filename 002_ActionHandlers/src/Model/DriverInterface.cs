namespace Model
{
    using System;
    using System.Runtime.InteropServices;
    using App.Crypto;
    using MessageQueue;

    /// <summary>
    /// What the engine's service sends the program: notifications on the engine's queue, and the
    /// service's own messages (activation results, licences, updates) on the program's queue.
    /// </summary>
    internal sealed class DriverInterface
    {
        /// <summary>
        /// The queue on which the service leaves its messages for the program.
        /// </summary>
        private const string MessageQueueName = "JalviBex.Mobile.AntiVirus.Calberen";

        private DriverInterface()
        {
        }

        /// <summary>
        /// Takes the next message of the service without waiting.
        /// </summary>
        /// <param name="buffer">Receives the message.</param>
        /// <param name="length">The buffer's size; on return, the message's length.</param>
        /// <returns>False when no message waits.</returns>
        public static bool ReadMessage(byte[] buffer, ref uint length)
        {
            NativeTypes.MessageQueueOptions options = new NativeTypes.MessageQueueOptions();
            options.Size = (uint)Marshal.SizeOf(options);
            options.MaxMessageSize = (uint)buffer.Length;
            options.ReadAccess = 1;
            IntPtr queue = MessageQueueApi.CreateQueue(MessageQueueName, ref options);
            if (queue == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                uint flags = 0;
                return MessageQueueApi.ReadQueue(queue, buffer, length, ref length, 0, ref flags);
            }
            finally
            {
                MessageQueueApi.CloseQueue(queue);
            }
        }

        /// <summary>
        /// One notification of the engine: its event code and two values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DriverMessage
        {
            private int code;
            private uint value1;
            private uint value2;

            public DriverMessage(int code, uint value1, uint value2)
            {
                this.code = code;
                this.value1 = value1;
                this.value2 = value2;
            }

            public int Code()
            {
                return this.code;
            }

            public uint Value1()
            {
                return this.value1;
            }

            public uint Value2()
            {
                return this.value2;
            }

            public void Parse(byte[] message)
            {
                this.code = BitConverter.ToInt32(message, 0);
                this.value1 = BitConverter.ToUInt32(message, 4);
                this.value2 = BitConverter.ToUInt32(message, 8);
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace MessageQueue
{
	internal sealed class MessageQueueApi
	{
		[DllImport("coredll", EntryPoint = "CreateMsgQueue", SetLastError = true)]
		public static extern IntPtr CreateQueue(string name, ref App.Crypto.NativeTypes.MessageQueueOptions options);

		[DllImport("coredll", EntryPoint = "CloseMsgQueue", SetLastError = true)]
		public static extern bool CloseQueue(IntPtr queue);

		[DllImport("coredll", EntryPoint = "ReadMsgQueue", SetLastError = true)]
		public static extern bool ReadQueue(IntPtr queue, byte[] buffer, uint bufferSize, ref uint bytesRead, uint timeout, ref uint flags);

		[DllImport("coredll", EntryPoint = "WriteMsgQueue", SetLastError = true)]
		public static extern bool WriteQueue(IntPtr queue, byte[] data, uint dataSize, uint timeout, uint flags);

		[DllImport("coredll", EntryPoint = "GetMsgQueueInfo", SetLastError = true)]
		public static extern bool GetQueueInfo(IntPtr queue, ref App.Crypto.NativeTypes.MessageQueueInfo info);

		private MessageQueueApi()
		{
		}
	}
}

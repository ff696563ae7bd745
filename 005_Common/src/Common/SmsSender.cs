/*
 * Sends one text message through the Windows CE SMS API. It opens the text SMS provider and builds
 * the destination address block and a provider data block in fixed byte buffers. It then sends the
 * message and, in the finally block, closes the handle whenever SmsOpen set one. Failures and
 * exceptions inside the try come back as false.
 */
namespace Common {
	using System;
	using System.IO;
	using System.Text;	
	using System.Windows.Forms;
	using System.Runtime.InteropServices;

	internal sealed class SmsSender {
		private SmsSender() {
		}

		public static bool SendSms(string address, string message) {
			IntPtr handle = IntPtr.Zero;

			int addressType = 0;
			// A null address throws here, before the try, so the caller gets the exception rather
			// than false.
			if (address.StartsWith("+", System.StringComparison.Ordinal)) {
				addressType = 1;
			}

			try {
				// open the object
				IntPtr phProvider = IntPtr.Zero;
				int result = NativeInterop.SmsApi.SmsOpen("Microsoft Text SMS Protocol", 2, ref handle, ref phProvider);

				// check the result
				if (result != 0) {
					return false;
				}

				// prepare the address
				byte[] options = new byte[Marshal.SizeOf(typeof(int)) + 256];
				// The stream cannot grow past the 260-byte array, so an address of more than 127
				// characters plus its terminator makes the write throw, and the catch returns
				// false.
				using (MemoryStream optStream = new MemoryStream(options, 0, options.Length, true, true)) {
					// set the address type
					optStream.Write(BitConverter.GetBytes(addressType), 0, 4);

					// set the address
					address = address + '\0';
					// address.Length now counts the terminator, so Length * 2 is the UTF-16 byte
					// count, e.g. 12 bytes for "+1234" plus its null.
					optStream.Write(Encoding.Unicode.GetBytes(address), 0, address.Length * 2);
				}

				// define the provider specific data
				byte[] addrBuffer = new byte[12];
				using (MemoryStream addrStream = new MemoryStream(addrBuffer, 0, addrBuffer.Length, true, true)) {
					// Only bytes 4 to 7 are written, holding the integer 1; the other eight bytes
					// stay zero.
					addrStream.Position = 4;
					addrStream.Write(BitConverter.GetBytes(1), 0, 4);
				}

				// send the message
				uint messageId = 0;
				// The size argument is the UTF-16 byte count of the message, without a terminator.
				result = NativeInterop.SmsApi.SmsSendMessage(handle, IntPtr.Zero, options, IntPtr.Zero, message, (uint)(message.Length * 2), addrBuffer, (uint)addrBuffer.Length, 
					0,	// dwEncoding
					0,	// dwOptions
					ref messageId);

				// check the result
				return (result == 0);
			}
			catch {
				return false;
			}
			finally {
				// cleanup
				if (handle != IntPtr.Zero) {
					NativeInterop.SmsApi.SmsClose(handle);
				}
			}
		}
	}
}

using System;
using System.Runtime.InteropServices;

using MTInterop = C.a;

namespace FileCleanup
{
	/// <summary>
	/// Contains logic to export files from the store.
	/// </summary>
	internal sealed class StreamCrypto
	{
		private const int chunkSize = 1000;
		private const int bufferSize = 1008;
		private const uint StoreFlags = 32771;
		private const uint FileFlags = 26114;

		/// <summary>
		/// Exports the file from the store (reads encrypted file).
		/// </summary>
		/// <param name="inputStream">Input file stream that is to be exported.</param>
		/// <param name="outputStream">Output file stream (to be exported to).</param>
		/// <param name="storeId">Store id as a byte array.</param>
		public static bool DecryptStream(System.IO.Stream inputStream, System.IO.Stream outputStream, byte[] storeId)
		{			
            uint CRContext = 0;
            uint HFileHandle = 0;                        
            uint pBuffer = 0;
            int i;
			byte[] buffer = new byte[bufferSize];
			bool fLast;
			uint bytesRead;
						
            try
            {
                /* Create a CR context for store */
                if (!MTInterop.A(out CRContext, "", "", 1u, 0u))
                {
                    Marshal.GetLastWin32Error();
                    return false;
                }

                if (!MTInterop.A(CRContext, StoreFlags, 0u, 0u, out pBuffer))
                {
					Marshal.GetLastWin32Error();
                    return false;
                }

                if (!MTInterop.A(pBuffer, storeId, (uint)storeId.Length, 0u))
                {
					Marshal.GetLastWin32Error();
					return false;
                }

                if (!MTInterop.iz(CRContext, FileFlags, pBuffer, 0u, out HFileHandle))
                {
					Marshal.GetLastWin32Error();
					return false;
                }

                do
                {
					bytesRead = (uint)inputStream.Read(buffer, 0, chunkSize);
                    if (bytesRead == 0)
                        break;

					fLast = bytesRead < chunkSize;

					if (!MTInterop.A(HFileHandle, 0u, fLast, 0u, buffer, ref bytesRead))
					{
						Marshal.GetLastWin32Error();
						return false;
					}

					outputStream.Write(buffer, 0, (int)bytesRead);
                } while (!fLast);
            }
            catch (System.Exception)
			{				
				return false;
			}
			catch
			{				
				return false;
			}
			finally
			{
                if (HFileHandle != 0)
                    MTInterop.A(HFileHandle);

                if (pBuffer != 0)
                    MTInterop.iz(pBuffer);

                if (CRContext != 0)
                    MTInterop.A(CRContext, 0u);

				for (i = 0; i < buffer.Length; ++i)
				{
					buffer[i] = 0;
				}
			}

			return true;
		}

		/// <summary>
		/// Exports the file from the store (reads encrypted file).
		/// </summary>
		/// <param name="inputFileName">Filename to export</param>
		/// <param name="outputFileName">Filename to export to</param>
		/// <param name="storeId">Store id as a byte array.</param>
		public static bool DecryptFile(string inputFileName, string outputFileName, byte[] storeId)
		{
			try
			{
				using (System.IO.FileStream input = new System.IO.FileStream(inputFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
				using (System.IO.FileStream output = new System.IO.FileStream(outputFileName, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
				{
					return DecryptStream(input, output, storeId);
				}
			}
			catch (System.Exception)
			{
				return false;
			}
			catch
			{
				return false;
			}
		}

		private StreamCrypto()
		{
		}
	}
}

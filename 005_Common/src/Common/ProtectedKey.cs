using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using Devices;
namespace Common
{
	public sealed class ProtectedKey
	{
		private const uint MPHASHSIZE = 20;
		private const uint SHA1HASHLEN = 16;
		private const uint IOCTL_HAL_GET_DEVICEID = 0x01010054;
		private const int ERROR_INSUFFICIENT_BUFFER = 122;
		private const int ERROR_NOTSUPPORTED = 50;
		private byte[] keyBytes;
		public string GetBase64()
		{
			return Convert.ToBase64String(keyBytes, 0, keyBytes.Length);
		}
		public ProtectedKey()
		{
			//the device id is unique for the device
			uint size;
			byte[] thumbprint = new byte[MPHASHSIZE];
			bool bSelected = false;
			bool bReturnHashToUse = false;
			bool bStat = false;
			while (!bStat)
			{
				//the first field holds the buffer size
				Array.Copy(BitConverter.GetBytes(thumbprint.Length), 0, thumbprint, 0, 4);
				bStat = WindowApi.KernelIoControl(IOCTL_HAL_GET_DEVICEID, 0, 0, thumbprint,
					(uint)thumbprint.Length, out size);
				//api failed, check for reason
				if (!bStat)
				{
					int err = Marshal.GetLastWin32Error();

					if (err == ERROR_INSUFFICIENT_BUFFER)
					{
						//one call to get the length
						if (bSelected)
						{
							throw new Win32Exception();
						}

						//the required buffer length is returned in the first field.
						uint reqSize = BitConverter.ToUInt32(thumbprint, 0);
						thumbprint = new byte[reqSize];

						bSelected = true;
					}
					else
					{
						thumbprint = new byte[SHA1HASHLEN];
						bStat = WindowApi.KernelIoControl(IOCTL_HAL_GET_DEVICEID, 0, 0, thumbprint,
							(uint)thumbprint.Length, out size);
						if (bStat)
						{
							bReturnHashToUse = true;
						}
						else
						{
							err = Marshal.GetLastWin32Error();
							if (err == ERROR_NOTSUPPORTED)
							{
								throw new NotSupportedException();
							}
							else
							{
								throw new Win32Exception();
							}
						}
					}
				}
			}
			if (bReturnHashToUse)
			{
				keyBytes = thumbprint;
			}
			else
			{
				//combine the preset and the platform parts of the device id
				int nTotalLength = BitConverter.ToInt32(thumbprint, 4);
				int nSHA1HashPartLength = BitConverter.ToInt32(thumbprint, 8);
				int nMPHashPartOffset = BitConverter.ToInt32(thumbprint, 12);
				int nMPHashPartLength = BitConverter.ToInt32(thumbprint, 16);
				keyBytes = new byte[nSHA1HashPartLength + nMPHashPartLength];
				Array.Copy(thumbprint, nTotalLength, keyBytes, 0, nSHA1HashPartLength);
				Array.Copy(thumbprint, nMPHashPartOffset, keyBytes, nSHA1HashPartLength, nMPHashPartLength);
			}
		}

		public override bool Equals(object obj)
		{
			ProtectedKey th = obj as ProtectedKey;
			if (th != null && keyBytes.Length == th.keyBytes.Length)
			{
				for (int i = 0; i < keyBytes.Length; i++)
				{
					if (keyBytes[i] != th.keyBytes[i])
						return false;
				}

				return true;
			}

			return false;
		}
		public override int GetHashCode()
		{
			return (new Guid(keyBytes)).GetHashCode();
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(keyBytes.Length * 2);

			for (int i = 0; i < keyBytes.Length; i++)
				sb.Append(keyBytes[i].ToString("X2", System.Globalization.CultureInfo.InvariantCulture));

			return sb.ToString();
		}
		public byte[] GetKeyBytes()
		{
			return keyBytes;
		}
		private void SetKeyBytes(byte[] thumbprint)
		{
			keyBytes = new byte[thumbprint.Length];
			Array.Copy(thumbprint, 0, keyBytes, 0, thumbprint.Length);
		}
	}
}

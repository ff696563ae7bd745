namespace App.Platform
{
    using System;
    using System.Text;
    using App.Device;
    using App.Process;

    /// <summary>
    /// What the program runs on: a device or a desktop, and the phone's identity from its line.
    /// </summary>
    internal sealed class DeviceEnvironment
    {
        private DeviceEnvironment()
        {
        }

        public static bool IsDevice()
        {
            return Environment.OSVersion.Platform == PlatformID.WinCE;
        }

        public static bool IsDesktop()
        {
            return !IsDevice();
        }

        /// <summary>
        /// True where the engine forwards incoming service messages to the program.
        /// </summary>
        public static bool IsReaderSupported()
        {
            return IsDevice();
        }

        public static string GetSimImsi()
        {
            return ReadLineInfo(11);
        }

        public static string GetHardwareId()
        {
            return ReadLineInfo(9);
        }

        /// <summary>
        /// Reads one text of the line's general information (LINEGENERALINFO); the index is that of
        /// the text's size field, its offset follows it. Null when the line gives none.
        /// </summary>
        private static string ReadLineInfo(int sizeField)
        {
            IntPtr lineApp = IntPtr.Zero;
            IntPtr line = IntPtr.Zero;
            try
            {
                if (SystemState.InitializeTelephony(ref lineApp, ref line) != 0)
                {
                    return null;
                }
                byte[] info = new byte[1024];
                BitConverter.GetBytes(info.Length).CopyTo(info, 0);
                if (TelephonyLineApi.GetGeneralInfo(line, info) != 0)
                {
                    return null;
                }
                int size = BitConverter.ToInt32(info, sizeField * 4);
                int offset = BitConverter.ToInt32(info, sizeField * 4 + 4);
                if (size <= 0 || offset + size > info.Length)
                {
                    return null;
                }
                return Encoding.Unicode.GetString(info, offset, size).TrimEnd('\0');
            }
            finally
            {
                if (line != IntPtr.Zero)
                {
                    TapiLineApi.CloseLine(line);
                }
                if (lineApp != IntPtr.Zero)
                {
                    TapiLineApi.ShutdownLine(lineApp);
                }
            }
        }
    }
}

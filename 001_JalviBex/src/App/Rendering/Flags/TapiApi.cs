using System;

using System.Runtime.InteropServices;

namespace App.Rendering.Flags
{
    internal sealed class TapiApi
    {
        public const uint ApiVersionFlags = 0x00020002;
        public const int ApiVersion = 2;
        public const uint ExtOne = 0x00000001;
        public const uint ExtTwo = 0x00000002;
        public const uint ExtFour = 0x00000004;
        public const uint ExtSixteen = 0x00000010;

        [StructLayout(LayoutKind.Sequential)]
        public struct InitParams
        {
            public uint Size;
            public uint Version;
            public uint Options;
            public uint Reserved;
            public IntPtr Module;
            public uint Count;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DeviceRange
        {
            public uint Size;
            public uint Flags;
            public uint Kind;
            public uint Count;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct NegotiateParams
        {
            public uint Size;
            public uint Flags;
            public uint Min;
            public uint Max;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OpenParams
        {
            public uint Slot01;
            public uint Slot02;
            public uint Slot03;
            public uint Slot04;
            public uint Slot05;
            public uint Slot06;
            public uint Slot07;
            public uint Slot08;
            public DeviceRange Range;
            public uint Slot09;
            public uint Slot10;
            public uint Slot11;
            public uint Slot12;
            public uint Slot13;
            public uint Slot14;
            public uint Slot15;
            public uint Slot16;
            public uint Slot17;
            public uint Slot18;
            public uint Slot19;
            public uint Slot20;
            public uint Slot21;
            public uint Slot22;
            public uint Slot23;
            public uint Slot24;
            public uint Slot25;
            public uint Slot26;
            public uint Slot27;
            public uint Slot28;
            public uint Slot29;
            public uint Slot30;
            public uint Slot31;
            public uint Slot32;
            public uint Slot33;
            public uint Slot34;
            public uint Slot35;
            public uint Slot36;
            public uint Slot37;
            public uint Slot38;
            public uint Slot39;
            public uint Slot40;
            public uint Slot41;
        }

        [DllImport("coredll.dll", EntryPoint = "lineInitializeEx", SetLastError = false)]
        public static extern int InitializeEx(
          ref IntPtr lphLineApp,
          IntPtr hInstance,
          IntPtr lpfnCallback,
          IntPtr lpszFriendlyAppName,
          ref uint lpdwNumDevs,
          ref uint lpdwAPIVersion,
          ref InitParams lpLineInitializeExParams
        );

        [DllImport("coredll.dll", EntryPoint = "lineNegotiateAPIVersion", SetLastError=false)]
        public static extern int NegotiateApiVersion(
          IntPtr hLineApp,
          uint dwDeviceID,
          uint dwAPILowVersion,
          uint dwAPIHighVersion,
          ref uint lpdwTAPIVersion,
          ref NegotiateParams lpLineExtensionID
        );

        [DllImport("coredll.dll", EntryPoint = "lineOpen", SetLastError = false)]
        public static extern int OpenLine(
          IntPtr hLineApp,
          uint dwDeviceID,
          ref IntPtr lphLine,
          uint dwAPIVersion,
          uint dwExtVersion,
          uint dwCallbackInstance,
          uint dwPrivileges,
          uint dwMediaModes,
          ref OpenParams lpCallParams
        );

        [DllImport("coredll.dll", EntryPoint = "lineShutdown", SetLastError = false)]
        public static extern int Shutdown(
          IntPtr hLineApp
        );

        [DllImport("coredll.dll", EntryPoint = "lineClose", SetLastError = false)]
        public static extern int CloseLine(
          IntPtr hLine
        );

        private TapiApi()
        {
        }
    }
}

using System;

using System.Runtime.InteropServices;
[module: DefaultCharSet(CharSet.Unicode)]

namespace Shell
{
    internal sealed class ShellApi
    {
        public const uint OptionEight = 8;
        public const uint Thousand = 1000;
        public const uint OptionOne = 1;
        public const uint OptionTwo = 2;
        public const uint MaskEight = 8;
        public const uint MaskSixteen = 16;

        public const uint FlagOne = 1;
        public const uint FlagTwo = 2;
        public const uint FlagFour = 4;
        public const uint FlagEight = 8;
        public const uint FlagSixteen = 16;
        public const uint FlagThirtyTwo = 32;
        public const uint FlagSixtyFour = 64;
        public const uint FlagOneTwentyEight = 128;
        public const uint FlagTwoFiftySix = 256;
        public const uint FlagFiveTwelve = 512;

        public const uint ModeNone = 0;
        public const uint ModeOne = 1;
        public const uint ModeTwo = 2;
        public const uint ModeFour = 4;
        public const uint ModeEight = 8;

        public const int CountTwo = 2;

        public const uint LevelOne = 1;
        public const uint LevelTwo = 2;
        public const uint LevelEight = 8;
        public const uint LevelSixteen = 16;
        public const uint LevelThirtyTwo = 32;
        public const uint LevelSixtyFour = 64;
        public const uint LevelOneTwentyEight = 128;
        public const uint LevelTwoFiftySix = 256;
        public const uint LevelFiveTwelve = 512;
        public const uint LevelOneKilo = 1024;

        [StructLayout(LayoutKind.Sequential)]
        public class AppInfo
        {
            public uint Size;
            public IntPtr Handle = IntPtr.Zero;
            public int X;
            public int Y;
            public uint Flags;
        }

        public struct CommandLine
        {
            public unsafe char* Text;
            public Coordinates Position;
        }

        public struct ConfigData
        {
            public uint Size;
            public uint Flags;
            public int Code;
            public uint Mode;
            public IntPtr Owner;
            public uint Timeout;
            public Guid Identifier;
            public IntPtr Context;
            public unsafe char* Path;
            public unsafe   char* Name;
            public int Count;
        }

        public struct Coordinates
        {
            public uint X;
            public uint Y;
        }

        public enum AppMessage
        {
            Started = 433,
            Stopped = 434,
        }

        [DllImport("aygshell", EntryPoint = "SHCloseApps", SetLastError=false)]
        public static extern bool CloseApps( uint memoryNeeded);
        [DllImport("aygshell.dll", EntryPoint = "#155", SetLastError = false)]
        public static extern int QueryShellState(ref ConfigData data);
        [DllImport("aygshell.dll", EntryPoint = "#158", SetLastError = false)]
        public static extern int SetShellState(uint flags, ref ConfigData data);
        [DllImport("aygshell.dll", EntryPoint = "#157", SetLastError = false)]
        public static extern int RegisterShellObject(ref System.Guid id, uint flags);
        [DllImport("aygshell.dll", EntryPoint = "DMProcessConfigXML", CharSet = CharSet.Unicode, SetLastError = false)]
        public static extern uint ProcessConfigXml(string configXml, uint flags, out IntPtr output);
        [DllImport("aygshell.dll", EntryPoint = "SHRecognizeGesture", SetLastError=false)]
        public static extern uint RecognizeGesture(AppInfo info);
        private ShellApi()
        {
        }
    }
}

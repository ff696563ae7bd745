using System;

using System.Runtime.InteropServices;


namespace App.Rendering.Scaling
{
    internal sealed class TelephonyLine
    {
        public const uint PhaseNone = 0;
        public const uint PhaseOne = 1;
        public const uint PhaseTwo = 2;
        public const uint PhaseFour = 4;
        public const uint PhaseEight = 8;
        public const uint PhaseSixteen = 0x00000010;

        public const uint KindOne = 0x00000001;
        public const uint KindTwo = 0x00000002;

        public const uint SizeOne = 0x00000001;
        public const uint SizeTwo = 0x00000002;
        public const uint SizeThree = 0x00000003;

        [DllImport("cellcore.dll", EntryPoint = "lineGetGeneralInfo", SetLastError = false)]
        public static extern int GetGeneralInfo(IntPtr hLine, byte[] lpGeneralInfo);
        [DllImport("cellcore.dll", EntryPoint = "lineGetCurrentSystemType", SetLastError = false)]
        public static extern int GetCurrentSystemType(IntPtr hLine, ref uint dwExtensionConstant);
        [DllImport("cellcore.dll", EntryPoint = "lineGetRadioPresence", SetLastError = false)]
        public static extern int GetRadioPresence(IntPtr hLine, ref uint dwState);
        [DllImport("cellcore.dll", EntryPoint = "lineGetEquipmentState", SetLastError = false)]
        public static extern int GetEquipmentState(IntPtr hLine, ref uint dwEquipmentState, ref uint dwTermsState);

        private TelephonyLine()
        {
        }
    }
}

/*
 * Declares P/Invoke bindings for extended TAPI line queries in cellcore.dll, together with the
 * values they report. Each function takes a line handle already opened through TAPI and returns 0
 * on success or a negative TAPI error code.
 */
using System;
using System.Runtime.InteropServices;

namespace Catalog
{
  internal sealed class CellularLine
  {
		// lineGetCurrentSystemType
		public const uint LINESYSTEMTYPE_NONE = 0x00000000;
		/// <summary>
		/// System types are single bits, so the value from LineGetCurrentSystemType should be
		/// tested with a mask; for example, 0x18 means GSM and GPRS.
		/// </summary>
		public const uint LINESYSTEMTYPE_IS95A = 0x00000001;
		public const uint LINESYSTEMTYPE_IS95B = 0x00000002;
		public const uint LINESYSTEMTYPE_1XRTTPACKET = 0x00000004;
		public const uint LINESYSTEMTYPE_GSM = 0x00000008;
		public const uint LINESYSTEMTYPE_GPRS = 0x00000010;

		// lineGetRadioPresence
		public const uint LINERADIOPRESENCE_PRESENT = 0x00000001;
		public const uint LINERADIOPRESENCE_NOTPRESENT = 0x00000002;

		// lineGetEquipmentState
		public const uint LINEEQUIPSTATE_MINIMUM = 0x00000001;
		public const uint LINEEQUIPSTATE_RXONLY = 0x00000002;
		public const uint LINEEQUIPSTATE_TXONLY = 0x00000003;

		/// <summary>
		/// pLineInfo is passed as a raw buffer, so the returned fields must be read out of the
		/// bytes by hand.
		/// </summary>
		[DllImport("cellcore.dll", EntryPoint="lineGetGeneralInfo")]
		public static extern int LineGetGeneralInfo(IntPtr hLine,
            byte[] pLineInfo);

		[DllImport("cellcore.dll", EntryPoint="lineGetCurrentSystemType")]
		public static extern int LineGetCurrentSystemType(IntPtr hLine,
            ref uint pdwType);
    
		[DllImport("cellcore.dll", EntryPoint = "lineGetRadioPresence")]
		public static extern int LineGetRadioPresence(IntPtr hLine,
            ref uint pdwRadio);

		[DllImport("cellcore.dll", EntryPoint = "lineGetEquipmentState")]
		public static extern int LineGetEquipmentState(
            IntPtr hLine, 
            ref uint pdwSetting, 
            ref uint pdwState);

		private CellularLine()
		{
		}
	}
}

/*
 * Declares P/Invoke bindings to four line-information functions in cellcore.dll, with the values
 * used to read their results. Each call returns an int status and fills either a caller-supplied
 * byte buffer or uint values passed by ref.
 */
using System;
using System.Runtime.InteropServices;

namespace C
{
	internal sealed class CellCore
	{
		/// <summary>
		/// The system-type values are distinct powers of two, so a returned systemType can carry
		/// several bits at once and is tested with bitwise AND; zero means none.
		/// </summary>
		public const uint SystemTypeNone = 0u;

		public const uint SystemTypeIs95A = 1u;

		public const uint SystemTypeIs95B = 2u;

		public const uint SystemType1xRttPacket = 4u;

		public const uint SystemTypeGsm = 8u;

		public const uint SystemTypeGprs = 16u;

		/// <summary>
		/// Presence values are separate bits, so a radio can report present without enabled.
		/// </summary>
		public const uint RadioPresencePresent = 1u;

		public const uint RadioPresenceEnabled = 2u;

		/// <summary>
		/// Equipment states are consecutive numbers rather than bits, so compare them for equality.
		/// </summary>
		public const uint EquipStateMinimum = 1u;

		public const uint EquipStateRxOnly = 2u;

		public const uint EquipStateTxOnly = 3u;

		/// <summary>
		/// The caller allocates generalInfo and reads its raw bytes; this binding does not describe
		/// their layout.
		/// </summary>
		[DllImport("cellcore.dll", EntryPoint = "lineGetGeneralInfo")]
		public static extern int LineGetGeneralInfo(IntPtr line, byte[] generalInfo);

		[DllImport("cellcore.dll", EntryPoint = "lineGetCurrentSystemType")]
		public static extern int LineGetCurrentSystemType(IntPtr line, ref uint systemType);

		[DllImport("cellcore.dll", EntryPoint = "lineGetRadioPresence")]
		public static extern int LineGetRadioPresence(IntPtr line, ref uint radioPresence);

		[DllImport("cellcore.dll", EntryPoint = "lineGetEquipmentState")]
		public static extern int LineGetEquipmentState(IntPtr line, ref uint equipmentState, ref uint radioSupport);

		private CellCore()
		{
		}
	}
}

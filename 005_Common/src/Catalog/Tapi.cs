/*
 * Declares the core TAPI line functions from coredll and the structures they exchange. A caller
 * first calls LineInitializeEx to get an application handle and a device count, then calls
 * LineNegotiateApiVersion for each device and opens a line with LineOpen. Later it releases the
 * line with LineClose, and LineShutdown then frees the application handle. Each function returns 0
 * on success or a negative TAPI error code.
 */
using System;
using System.Runtime.InteropServices;

namespace Catalog
{
  internal sealed class Tapi
  {
	/// <summary>
	/// A version word packs the major number in the high 16 bits and the minor number in the low 16
	/// bits, so 0x00020002 is 2.2. It serves as the upper bound when negotiating.
	/// </summary>
	public const uint TAPI_CURRENT_VERSION = 0x00020002;
	/// <summary>
	/// With this option, TAPI signals events through the handle returned in
	/// LineInitializeExParams.hEvent instead of through a callback.
	/// </summary>
	public const int LINEINITIALIZEEXOPTION_USEEVENT = 2;

	// Privileges for lineOpen()
	public const uint LINECALLPRIVILEGE_NONE = 0x00000001;
	public const uint LINECALLPRIVILEGE_MONITOR = 0x00000002;
	public const uint LINECALLPRIVILEGE_OWNER = 0x00000004;
	public const uint LINEMEDIAMODE_DATAMODEM = 0x00000010;

    /// <summary>
    /// hLineApp receives the application handle and pdwNumDevs the number of line devices.
    /// pdwAPIVersion goes in as the highest version the caller supports and comes back as the
    /// version TAPI will use.
    /// </summary>
    [DllImport("coredll.dll", EntryPoint = "lineInitializeEx")]
    public static extern
      int LineInitializeEx(ref IntPtr hLineApp, IntPtr hInstance,
            IntPtr pfnCallback, IntPtr psFriendlyAppName, ref uint
            pdwNumDevs, ref uint pdwAPIVersion,
            ref LineInitializeExParams pLineInitializeExParams);

    [DllImport("coredll.dll", EntryPoint = "lineNegotiateAPIVersion")]
    public static extern
      int LineNegotiateApiVersion(
            IntPtr hLineApp, uint
            dwDeviceID, uint dwAPILowVersion,
            uint dwAPIHighVersion,
            ref uint lpdwAPIVersion,
            ref LineExtensionId lineExtensionID);

    /// <summary>
    /// lphLine receives the line handle that LineClose and the CellularLine queries take.
    /// dwPrivileges and dwMediaModes take the LINECALLPRIVILEGE and LINEMEDIAMODE values above.
    /// </summary>
    [DllImport("coredll.dll", EntryPoint = "lineOpen")]
    public static extern
      int LineOpen(
            IntPtr hLineApp, uint
            dwDeviceID, ref IntPtr lphLine, uint
            dwAPIVersion,
            uint dwExtVersion, uint
            dwCallbackInstance, uint
            dwPrivileges,
            uint dwMediaModes,
            ref LineCallParams pCallParams);

    [DllImport("coredll.dll", EntryPoint = "lineShutdown")]
    public static extern 
      int LineShutdown(IntPtr hLineApp);

    [DllImport("coredll.dll", EntryPoint = "lineClose")]
    public static extern
        int LineClose(IntPtr hLine);

    private Tapi()
    {
    }

	public struct LineInitializeExParams
	{
		/// <summary>
		/// dwTotalSize must be set to the struct size before LineInitializeEx; TAPI fills
		/// dwNeededSize and dwUsedSize.
		/// </summary>
		public uint dwTotalSize;
		public uint dwNeededSize;
		public uint dwUsedSize;
		public uint dwOptions;
		public IntPtr hEvent;
		public uint dwCompletionKey;
	}


	public struct VarString
	{
		public uint dwTotalSize;
		public uint dwNeededSize;
		public uint dwUsedSize;
		public uint stringFormat;
	}

	public struct LineExtensionId
	{
		public uint dwTotalSize;
		public uint dwNeededSize;
		public uint dwUsedSize;
		public uint dwParameterSize;
	}


	public struct LineDialParams
	{
		public uint dwDialPause;
		public uint dwDialSpeed;
		public uint dwDigitDuration;
		public uint dwWaitForDialtone;
	}

	/// <summary>
	/// Each Size/Offset pair locates variable-length data placed after the fixed fields, with the
	/// offset counted from the start of the struct, and dwTotalSize must cover that data too.
	/// dialParams is embedded inline, matching the native layout.
	/// </summary>
	public struct LineCallParams  // Call Parameters
	{
		public uint dwTotalSize;
		public uint dwBearerMode;
		public uint dwMinRate;
		public uint dwMaxRate;
		public uint dwMediaMode;
		public uint dwCallParamFlags;
		public uint dwAddressMode;
		public uint dwAddressID;
		public LineDialParams dialParams;
		public uint dwOrigAddressSize;
		public uint dwOrigAddressOffset;
		public uint dwDisplayableAddressSize;
		public uint dwDisplayableAddressOffset;
		public uint dwCalledPartySize;
		public uint dwCalledPartyOffset;
		public uint dwCommentSize;
		public uint dwCommentOffset;
		public uint dwUserUserInfoSize;
		public uint dwUserUserInfoOffset;
		public uint dwHighLevelCompSize;
		public uint dwHighLevelCompOffset;
		public uint dwLowLevelCompSize;
		public uint dwLowLevelCompOffset;
		public uint dwDevSpecificSize;
		public uint dwDevSpecificOffset;
		public uint dwPredictiveAutoTransferStates;
		public uint dwTargetAddressSize;
		public uint dwTargetAddressOffset;
		public uint dwSendingFlowspecSize;
		public uint dwSendingFlowspecOffset;
		public uint dwReceivingFlowspecSize;
		public uint dwReceivingFlowspecOffset;
		public uint dwDeviceClassSize;
		public uint dwDeviceClassOffset;
		public uint dwDeviceConfigSize;
		public uint dwDeviceConfigOffset;
		public uint dwCallDataSize;
		public uint dwCallDataOffset;
		public uint dwNoAnswerTimeout;
		public uint dwCallingPartyIDSize;
		public uint dwCallingPartyIDOffset;
    }

  }
}

/*
 * Declares P/Invoke bindings to the Connection Manager API in cellcore.dll, together with its
 * parameter, status, type and subtype constants. A caller fills a ConnectionInfo and requests a
 * connection with EstablishConnection, which answers with a window message, or with
 * EstablishConnectionSync, which blocks. The caller then checks ConnectionStatus with the returned
 * handle and gives the handle back with ReleaseConnection. QueryDetailedStatus fills a raw byte
 * buffer, which ParseDetailedStatus turns into a DetailedStatus by reading fixed byte offsets.
 */
using System;
using System.Runtime.InteropServices;

namespace Devices
{
    // Structs and enums used by methods in this class can be found in Connmgr.h.
    internal sealed class ConnectionManager
    {
		// CONNMGR_CONNECTIONINFO parameters, flags and priority
		public const int CONNMGR_PARAM_GUIDDESTNET            = 0x01;
		/// <summary>
		/// PARAM and FLAG values overlap (both sets use 0x01 and 0x08) because they go into
		/// different fields: PARAM bits into ConnectionInfo.dwParams and FLAG bits into dwFlags.
		/// </summary>
		public const int CONNMGR_FLAG_PROXY_HTTP              = 0x01;
		public const int CONNMGR_PARAM_MAXCOST                = 0x02;
		public const int CONNMGR_PARAM_MINRCVBW               = 0x04;
		public const int CONNMGR_PARAM_MAXCONNLATENCY         = 0x08;
		public const int CONNMGR_FLAG_PROXY_SOCKS5            = 0x08;
		public const int CONNMGR_PRIORITY_USERINTERACTIVE     = 0x8000;

		// Connection status
		public const int CONNMGR_STATUS_UNKNOWN                 = 0x00;
		/// <summary>
		/// Statuses are grouped by their high bits: 0x20 to 0x26 are disconnected states, 0x40 to
		/// 0x42 are still connecting and 0x80 to 0x81 are disconnecting. A test such as (status
		/// &amp; 0x40) != 0 therefore picks out every waiting-to-connect value.
		/// </summary>
		public const int CONNMGR_STATUS_CONNECTED               = 0x10;
		public const int CONNMGR_STATUS_DISCONNECTED            = 0x20;
		public const int CONNMGR_STATUS_CONNECTIONFAILED        = 0x21;
		public const int CONNMGR_STATUS_CONNECTIONCANCELED      = 0x22;
		public const int CONNMGR_STATUS_CONNECTIONDISABLED      = 0x23;
		public const int CONNMGR_STATUS_NOPATHTODESTINATION     = 0x24;
		public const int CONNMGR_STATUS_WAITINGFORPATH          = 0x25;
		public const int CONNMGR_STATUS_WAITINGFORPHONE         = 0x26;
		public const int CONNMGR_STATUS_WAITINGCONNECTION       = 0x40;
		public const int CONNMGR_STATUS_WAITINGFORRESOURCE      = 0x41;
		public const int CONNMGR_STATUS_WAITINGFORNETWORK       = 0x42;
		public const int CONNMGR_STATUS_WAITINGDISCONNECTION    = 0x80;
		public const int CONNMGR_STATUS_WAITINGCONNECTIONABORT  = 0x81;

		// Connection types
		public const int CM_CONNTYPE_UNKNOWN    = 0;
		public const int CM_CONNTYPE_CELLULAR   = 1;
		public const int CM_CONNTYPE_NIC        = 2;
		public const int CM_CONNTYPE_BLUETOOTH  = 3;
		public const int CM_CONNTYPE_UNIMODEM   = 4;
		public const int CM_CONNTYPE_VPN        = 5;
		public const int CM_CONNTYPE_PROXY      = 6;
		public const int CM_CONNTYPE_PC         = 7;
		/// <summary>
		/// MAX is one past the last type, 7, so it can serve as an exclusive upper bound.
		/// </summary>
		public const int CM_CONNTYPE_MAX        = 8;

		// Cellular connection subtypes
		public const int CM_CONNSUBTYPE_CELLULAR_UNKNOWN  = 0;
		public const int CM_CONNSUBTYPE_CELLULAR_CSD      = 1;
		public const int CM_CONNSUBTYPE_CELLULAR_GPRS     = 2;
		public const int CM_CONNSUBTYPE_CELLULAR_1XRTT    = 3;
		public const int CM_CONNSUBTYPE_CELLULAR_1XEVDO   = 4;
		public const int CM_CONNSUBTYPE_CELLULAR_1XEVDV   = 5;
		public const int CM_CONNSUBTYPE_CELLULAR_EDGE     = 6;
		public const int CM_CONNSUBTYPE_CELLULAR_UMTS     = 7;
		public const int CM_CONNSUBTYPE_CELLULAR_VOICE    = 8;
		public const int CM_CONNSUBTYPE_CELLULAR_PTT      = 9;
		public const int CM_CONNSUBTYPE_CELLULAR_HSDPA    = 10;
		/// <summary>
		/// As with the types, MAX is one past the last subtype, HSDPA at 10.
		/// </summary>
		public const int CM_CONNSUBTYPE_CELLULAR_MAX      = 11;

        /// <summary>
        /// 0x288 is 648 bytes, the buffer size to hand to QueryDetailedStatus; ParseDetailedStatus
        /// reads only the first 96 bytes of it.
        /// </summary>
        public const int DETAILED_STATUS_BUFFER_SIZE = 0x288;

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrProviderMessage")]
        public static extern int ProviderMessage(IntPtr hwnd, 
                                     ref Guid providerID, 
                                     IntPtr message, 
                                     uint cmd, 
                                     uint msgSize, 
                                     byte[] msg, 
                                     uint msgResponseSize);

        /// <summary>
        /// Returns at once. The outcome is posted as ConnectionInfo.uMsg to ConnectionInfo.hWnd,
        /// and phConnection receives a handle that stays valid until ReleaseConnection.
        /// </summary>
        [DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnection")]
        public static extern int EstablishConnection(ref ConnectionInfo  pConnInfo, 
                                     ref IntPtr phConnection);

        /// <summary>
        /// Blocks for at most dwTimeout milliseconds and writes the final CONNMGR_STATUS value to
        /// pdwStatus, for example CONNMGR_STATUS_CONNECTED (0x10) on success.
        /// </summary>
        [DllImport("cellcore.dll", EntryPoint = "ConnMgrEstablishConnectionSync")]
        public static extern int EstablishConnectionSync(ref ConnectionInfo  pConnInfo, 
															ref IntPtr phConnection, 
															uint dwTimeout, 
															ref uint  pdwStatus);

        [DllImport("cellcore.dll", EntryPoint = "ConnMgrConnectionStatus")]
        public static extern int ConnectionStatus(IntPtr hConnection, 
                                     ref uint pdwStatus);

        /// <summary>
        /// A nonzero bCache lets the Connection Manager keep the connection for reuse instead of
        /// dropping it at once.
        /// </summary>
        [DllImport("cellcore.dll", EntryPoint = "ConnMgrReleaseConnection")]
        public static extern int ReleaseConnection(IntPtr hConnection, 
                                     int bCache);

        /// <summary>
        /// Yields a GUID for ConnectionInfo.guidDestNet; CONNMGR_PARAM_GUIDDESTNET must also be set
        /// in dwParams for that GUID to be read.
        /// </summary>
        [DllImport("cellcore.dll", EntryPoint = "ConnMgrMapConRef")]
        public static extern int MapConRef(int dwType, 
                                     string pszDeviceName, 
                                     out Guid GUID);

		/// <summary>
		/// pdwBufferSize goes in as the length of pBuffer and comes back as the number of bytes
		/// written or needed.
		/// </summary>
		[DllImport("cellcore.dll", EntryPoint = "ConnMgrQueryDetailedStatus")]
		public static extern int QueryDetailedStatus(byte[] pBuffer,
													ref uint pdwBufferSize);

		// convert byte array to structure
		public static DetailedStatus ParseDetailedStatus(byte[] buffer)
		{
			// Fields are read at fixed offsets: seven 32-bit values at 0 to 24, two GUIDs at 28
			// and 44, three 32-bit values at 60 to 68, eight 16-bit values at 72 to 86, and 32-bit
			// values at 88 and 92. The buffer must therefore hold at least 96 bytes, or the reads
			// throw.
			DetailedStatus result= new DetailedStatus();
			// Handles are read as 32-bit values, so this parsing expects 32-bit pointers in the
			// native buffer.
			result.msg = (IntPtr)BitConverter.ToUInt32(buffer, 0); // hwnd
			result.wMsgID = BitConverter.ToUInt32(buffer, 4);
			result.wCmd = BitConverter.ToUInt32(buffer, 8);
			result.dwFlags = BitConverter.ToUInt32(buffer, 12);
			result.dwParam = BitConverter.ToUInt32(buffer, 16);
			result.dwUserData = BitConverter.ToUInt32(buffer, 20);
			result.dwDetailedStatus = BitConverter.ToUInt32(buffer, 24);
			// tmp is reused for the second GUID after the first Guid has been built from it.
			byte[] tmp = new byte[16];
			Array.Copy(buffer, 28, tmp, 0, 16);
			result.guid = new Guid(tmp);
			Array.Copy(buffer, 44, tmp, 0, 16);
			result.guidTranslationDestination = new Guid(tmp);
			result.hSourceConnection = (IntPtr)BitConverter.ToUInt32(buffer, 60);
			result.hDestConnection = (IntPtr)BitConverter.ToUInt32(buffer, 64);
			result.hrDetailed = BitConverter.ToUInt32(buffer, 68);
			result.optionFlags = BitConverter.ToUInt16(buffer, 72);
			result.parity = BitConverter.ToUInt16(buffer, 74);
			result.ArgumentCount = BitConverter.ToUInt16(buffer, 76);
			result.srcPort = BitConverter.ToUInt16(buffer, 78);
			result.destPort = BitConverter.ToUInt16(buffer, 80);
			result.fromPort = BitConverter.ToUInt16(buffer, 82);
			result.toPort = BitConverter.ToUInt16(buffer, 84);
			result.reserve = BitConverter.ToUInt16(buffer, 86);
			result.dwFlags2 = BitConverter.ToUInt32(buffer, 88);
			result.hSourceTranslationConnection = (IntPtr)BitConverter.ToUInt32(buffer, 92);
			return result;
		}

		private ConnectionManager()
		{
		}

		/// <summary>
		/// Guid cannot be a const, so these fixed identifiers are static readonly fields, created
		/// once when the class is first used.
		/// </summary>
		public readonly static Guid CONNMC_GUID_TAPI_DEV                = new Guid("436EF144-B4FB-4863-A041-8F905A62C572");
		public readonly static Guid CONNMC_GUID_DEVSPECIFIC             = new Guid("A1182988-0D73-439e-87AD-2A5B369F808B");
		public readonly static Guid CONNMC_GUID_CAPABILITIES            = new Guid("adb0b001-10b5-3f39-27c6-9742e785fcd4");
		public readonly static Guid CONNMC_GUID_SETTINGS                = new Guid("af96b0bd-a481-482c-a094-a8448767a0c0");

		// The ConnectionInfo structure contains connection information for the connection
		// you want to establish. This is a client structure used for ConnMgrEstablishConnection.
		public struct ConnectionInfo
		{
			/// <summary>
			/// cbSize must be set to Marshal.SizeOf(ConnectionInfo) before the struct is passed in.
			/// </summary>
			public uint cbSize;	 // Specifies the size, in bytes, of the data structure. 
			/// <summary>
			/// Bits from the CONNMGR_PARAM constants say which of guidDestNet, ulMaxCost,
			/// ulMinRcvBw and ulMaxConnLatency hold meaningful values.
			/// </summary>
			public uint dwParams;
			public uint dwFlags;
			public uint dwPriority;
			/// <summary>
			/// Declared as int because the native BOOL is 4 bytes wide.
			/// </summary>
			public int bExclusive; // should you have exclusive control of the connection?
			public int bDisabled; // should the connection manager disable this connection during a roam operation?
			public Guid guidDestNet; // type of connection GUID
			public IntPtr hWnd; // Windows Handle to receive Response message during ConnMgrEstablishConnection
			public uint uMsg; // Response message that should be posted to hWnd.
			public IntPtr lParam; // contains data that is passed back with the response message.
			public uint ulMaxCost;		// maximum cost acceptable for making a connection. 
			public uint ulMinRcvBw; // minimum receive bandwidth, in bits per second, that the connection must support. 
			public uint ulMaxConnLatency; // maximum connection latency that is acceptable to the caller.
		}

		/// <summary>
		/// ParseDetailedStatus fills this struct field by field from the raw buffer, so its own
		/// layout is not used for marshaling.
		/// </summary>
		public struct DetailedStatus
		{
			public IntPtr msg;
			public uint wMsgID;
			public uint wCmd;
			public uint dwFlags;
			public uint dwParam;
			public uint dwUserData;
			public uint dwDetailedStatus;
			public Guid guid;
			public Guid guidTranslationDestination;
			public IntPtr hSourceConnection;
			public IntPtr hDestConnection;
			public uint hrDetailed;
			public ushort optionFlags;
			public ushort parity;
			public ushort ArgumentCount;
			public ushort srcPort;
			public ushort destPort;
			public ushort fromPort;
			public ushort toPort;
			public ushort reserve;
			public uint dwFlags2;
			public IntPtr hSourceTranslationConnection;
		}
	}
}

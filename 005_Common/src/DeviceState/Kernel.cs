/*
 * Declares coredll imports for libraries, processes, events, waits, files, device control,
 * resources, and memory and disk status, with the constants and structures they take. The
 * module-level DefaultCharSet makes string parameters marshal as UTF-16 in this module's imports
 * that name no character set. Handles from CreateFile, CreateEvent, OpenProcess and CreateProcess
 * are closed with CloseHandle. Depending on the call, failure shows up as IntPtr.Zero or as
 * InvalidHandle.
 */
using System;
using System.Runtime.InteropServices;
[module: DefaultCharSet(CharSet.Unicode)]

namespace DeviceState {
    public sealed class Kernel {

        // Fields
        public const uint DebugOnlyThisProcess = 2;
        public const uint DebugProcess = 1;
        /// <summary>
        /// The -1 handle that CreateFile and FindFirstFile return on failure.
        /// </summary>
        public static readonly IntPtr InvalidHandle = new IntPtr(-1);
        public const uint DetachedProcess = 8;
        public const uint CreateNewConsole = 0x10;
        /// <summary>
        /// GetExitCodeProcess reports this code while the process runs, so a process that exits
        /// with 259 (0x103) still looks alive.
        /// </summary>
        public const long StillActive = 0x103L;
        /// <summary>
        /// Function codes for EventModify: pulse, reset or set the event.
        /// </summary>
        public const uint EventPulse = 1;
        public const uint EventReset = 2;
        public const uint EventSet = 3;
        /// <summary>
        /// Wait results: WaitObject0 plus the index of the signaled handle, or WaitTimeout (0x102)
        /// when the interval ran out; Infinite waits with no limit.
        /// </summary>
        public const uint WaitObject0 = 0;
        public const uint FileAttributeNormal = 0x80;
        public const uint DefaultFileFlags = 0x80;
        public const uint Infinite = 0xffffffff;
        public const uint WaitTimeout = 0x102;
        /// <summary>
        /// GetFileAttributes returns 0xffffffff when the file is absent or cannot be queried, so
        /// compare against this before testing attribute bits.
        /// </summary>
        public const uint InvalidFileAttributes = 0xffffffff;
        /// <summary>
        /// Access, share and creation-disposition values for CreateFile.
        /// </summary>
        public const uint GenericRead = 0x80000000;
        public const uint GenericWrite = 0x40000000;
        public const uint FileShareRead = 1;
        public const uint FileShareWrite = 2;
        public const uint CreateNew = 1;
        public const uint CreateAlways = 2;
        public const uint OpenExisting = 3;
        public const uint OpenAlways = 4;
        public const uint TruncateExisting = 5;

        [DllImport("coredll", EntryPoint="LoadLibraryEx")]
        public static extern IntPtr LoadLibraryEx(string fileName, IntPtr file, uint flags);
        [DllImport("coredll", EntryPoint="LoadLibrary")]
        public static extern IntPtr LoadLibrary(string fileName);
        [DllImport("coredll", EntryPoint="FreeLibrary")]
        public static extern IntPtr FreeLibrary(IntPtr module);
        /// <summary>
        /// Returns non-zero on success; processInformation then holds a process handle and a thread
        /// handle, and both are closed with CloseHandle.
        /// </summary>
        [DllImport("coredll", EntryPoint="CreateProcess")]
        public static extern int CreateProcess(string imageName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes, int inheritHandles, uint creationFlags, IntPtr environment, IntPtr currentDirectory, IntPtr startupInfo, out ProcessInformation processInformation);
        [DllImport("coredll", EntryPoint="OpenProcess")]
        public static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, uint processId);
        [DllImport("coredll", EntryPoint="TerminateProcess")]
        public static extern bool TerminateProcess(IntPtr process, uint exitCode);
        [DllImport("coredll", EntryPoint="GetExitCodeProcess")]
        public static extern bool GetExitCodeProcess(IntPtr process, out uint exitCode);
        /// <summary>
        /// Returns IntPtr.Zero on failure; with a name, an existing event of that name is opened
        /// rather than created.
        /// </summary>
        [DllImport("coredll", EntryPoint="CreateEvent", SetLastError=true)]
        public static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);
        [DllImport("coredll", EntryPoint="EventModify")]
        public static extern bool EventModify(IntPtr handle, uint function);
        [DllImport("coredll", EntryPoint="SetEventData")]
        public static extern bool SetEventData(IntPtr handle, uint data);
        [DllImport("coredll", EntryPoint="WaitForSingleObject", SetLastError=true)]
        public static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds) ;
        [DllImport("coredll", EntryPoint="WaitForMultipleObjects", SetLastError=true)]
        public static extern unsafe uint WaitForMultipleObjects(uint count, IntPtr* handles, bool waitAll, uint milliseconds);
        /// <summary>
        /// findData is a caller-allocated buffer that the call fills with the raw find record,
        /// which the caller reads by offset; a returned handle other than InvalidHandle is ended
        /// with FindClose.
        /// </summary>
        [DllImport("coredll", EntryPoint="FindFirstFile")]
        public static extern IntPtr FindFirstFile(string fileName, byte[] findData);
        [DllImport("coredll", EntryPoint="FindNextFile")]
        public static extern bool FindNextFile(IntPtr findHandle, byte[] findData);
        [DllImport("coredll", EntryPoint="FindClose")]
        public static extern bool FindClose(IntPtr findHandle);
        [DllImport("coredll", EntryPoint="GetFileAttributes")]
        public static extern uint GetFileAttributes(string fileName);
        [DllImport("coredll", EntryPoint="CreateFile", SetLastError=true)]
        public static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);
        /// <summary>
        /// The caller allocates and frees the raw buffers; bytesReturned tells how much of
        /// outBuffer was written.
        /// </summary>
        [DllImport("coredll", EntryPoint="DeviceIoControl", SetLastError=true)]
        public static extern bool DeviceIoControl(IntPtr device, uint ioControlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, out uint bytesReturned, IntPtr overlapped);
        [DllImport("coredll", EntryPoint="CloseHandle")]
        public static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// The handle from FindResource feeds both LoadResource and SizeofResource.
        /// </summary>
        [DllImport("coredll", EntryPoint="FindResource")]
        public static extern IntPtr FindResource(IntPtr module, string name, string type);
        [DllImport("coredll", EntryPoint="LoadResource", SetLastError=true)]
        public static extern IntPtr LoadResource(IntPtr module, IntPtr resourceInfo);
        [DllImport("coredll", EntryPoint="SizeofResource", SetLastError=true)]
        public static extern uint SizeofResource(IntPtr module, IntPtr resourceInfo);

        [DllImport("coredll.dll", EntryPoint="LocalFree")]
        public static extern IntPtr LocalFree(IntPtr memory);

        /// <summary>
        /// Fills the struct in place through ref; the sizes are 32-bit, so amounts of 4 GB or more
        /// cannot be represented.
        /// </summary>
        [DllImport("coredll", EntryPoint="GlobalMemoryStatus")]
        public static extern void GlobalMemoryStatus(ref MemoryStatus buffer);
        /// <summary>
        /// LoadLibraryEx flags: LoadAsDataFile maps a module only to read its resources, and
        /// DontResolveReferences loads it without resolving its imports.
        /// </summary>
        public const uint LoadAsDataFile = 2;
        /// <summary>
        /// freeBytesAvailable can be less than totalFreeBytes because it counts only the space open
        /// to the caller.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetDiskFreeSpaceEx")]
        public static extern bool GetDiskFreeSpaceEx(string directoryName, out ulong freeBytesAvailable, out ulong totalBytes, out ulong totalFreeBytes);
        public const uint DontResolveReferences = 1;

        private Kernel() {
        }

        // Nested Types
        public struct MemoryStatus {
            public uint Length;
            public uint MemoryLoad;
            public uint TotalPhysical;
            public uint AvailablePhysical;
            public uint TotalPageFile;
            public uint AvailablePageFile;
            public uint TotalVirtual;
            public uint AvailableVirtual;
        }

        public struct DiskInfo {
            public uint TotalSectors;
            public uint BytesPerSector;
            public uint Cylinders;
            public uint Heads;
            public uint Sectors;
            public uint Flags;
            public ushort ReservedLow;
            public ushort ReservedHigh;
        }

        /// <summary>
        /// Receives the handles and ids of the process and thread that CreateProcess starts.
        /// </summary>
        public struct ProcessInformation {
            public IntPtr ProcessHandle;
            public IntPtr ThreadHandle;
            public uint ProcessId;
            public uint ThreadId;
        }

        public struct Rect2 {
            public uint Left;
            public uint Top;
            public uint Right;
            public uint Bottom;
            public int Flags;
        }

        /// <summary>
        /// The time fields use the nested Kernel.Point2, a low/high pair, not Geometry.Point2,
        /// because the nested type is the nearer Point2 in scope.
        /// </summary>
        public struct ProcessInfo {
            public uint Size;
            public Point2 CreationTime;
            public Point2 ExitTime;
            public Point2 KernelTime;
            public uint Priority;
            public uint ThreadCount;
            public uint Flags;
        }

        /// <summary>
        /// Date and time in the native field order; DayOfWeek sits between Month and Day.
        /// </summary>
        public struct SystemTime {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }

        /// <summary>
        /// Two 32-bit halves of one 64-bit value, High * 2^32 + Low: High 1 with Low 0 means
        /// 4294967296.
        /// </summary>
        public struct Point2 {
            public uint Low;
            public uint High;
        }
    }
}

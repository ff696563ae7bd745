using System;
using System.Runtime.InteropServices;
using Common;
using DeviceState;

namespace NativeInterop
{
    /// <summary>
    /// Typed calls to the antivirus engine through its device "FSS0:". The request and the response go
    /// to DeviceIoControl as its in and out buffers; the engine writes its answers into both, and both
    /// are read back into the objects after the call.
    /// </summary>
    public class DeviceControl
    {
        private static IntPtr device = Kernel.InvalidHandle;

        /// <summary>Runs one engine function; the Win32 error, 0 when it succeeded.</summary>
        public static int Send(uint function, object request, object response)
        {
            lock (typeof(DeviceControl))
            {
                if (device == Kernel.InvalidHandle)
                {
                    device = Kernel.CreateFile("FSS0:", Kernel.GenericRead | Kernel.GenericWrite, 0, IntPtr.Zero, Kernel.OpenExisting, 0, IntPtr.Zero);
                    if (device == Kernel.InvalidHandle)
                    {
                        return Marshal.GetLastWin32Error();
                    }
                }
            }
            IntPtr input = ToNative(request);
            IntPtr output = ToNative(response);
            try
            {
                uint returned;
                // CTL_CODE(FILE_DEVICE_UNKNOWN, function, METHOD_BUFFERED, FILE_ANY_ACCESS)
                if (!Kernel.DeviceIoControl(device, 0x220000 | (function << 2), input, Size(request), output, Size(response), out returned, IntPtr.Zero))
                {
                    int error = Marshal.GetLastWin32Error();
                    return error != 0 ? error : 31;
                }
                FromNative(input, request);
                FromNative(output, response);
                return 0;
            }
            finally
            {
                Free(input, request);
                Free(output, response);
            }
        }

        public static void Control(ControlCode code, object request, object response)
        {
            int error = Send((uint)code, request, response);
            if (error != 0)
            {
                throw new ErrorCodeException(error);
            }
        }

        private static uint Size(object value)
        {
            return value == null ? 0 : (uint)Marshal.SizeOf(value);
        }

        private static IntPtr ToNative(object value)
        {
            if (value == null)
            {
                return IntPtr.Zero;
            }
            IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(value));
            Marshal.StructureToPtr(value, buffer, false);
            return buffer;
        }

        private static void FromNative(IntPtr buffer, object value)
        {
            if (value != null)
            {
                Marshal.PtrToStructure(buffer, value);
            }
        }

        private static void Free(IntPtr buffer, object value)
        {
            if (value != null)
            {
                Marshal.DestroyStructure(buffer, value.GetType());
                Marshal.FreeHGlobal(buffer);
            }
        }

        /// <summary>Engine functions (the function number of the IOCTL code); the main program's NativeApi uses the same numbers.</summary>
        public enum ControlCode : uint
        {
            SetAbort = 2048, ScanFile, StartSession, SetMode, QueryReady, IsScanActive, OpenSession, CloseSession, SetOption, GetVersion,
            GetTotal = 2058, GetLimit, ReadItems, QueryName, GetAttributes, ReadString, Detach, SetPriority,
            QuerySupport = 2066, SetVisibility, SetLocked, QueryTimestamp, CheckStatus,
            Code2077 = 2077, Code2080 = 2080, Code2081, Code2082, Code2083, Code2084, Code2085, Code2086, Code2087,
            QueryConnection = 2088, GetDetails, Restart, IsPresent, GetStatus, IsSecure, IsEnabled, SetServiceLocked, SetAutoStart, Initialize, IsVerified, Shutdown, IsLoaded, IsInstalled,
            BeginPreferences = 2102, EndPreferences, GetFlag, GetNumber, ReadText, ReadBlock, SetFlag, SetNumber, SetText, WriteBlock, GetTextFlag, GetTextNumber, ReadTextWithLength, ReadBlockWithLength,
            GetUpdateStatus = 2125, InstallUpdate, ReportUpdateResult, ClearActivation, StartUpdate,
        }

        // Responses: Result != 0 is success or "yes".
        [StructLayout(LayoutKind.Sequential)] public class Response { public int Result; }
        [StructLayout(LayoutKind.Sequential)] public class ScanActiveResponse { public int Active; }
        [StructLayout(LayoutKind.Sequential)] public class ReadyResponse { public int Ready; }
        [StructLayout(LayoutKind.Sequential)] public class StartSessionResponse { public int State; }
        [StructLayout(LayoutKind.Sequential)] public class ScanFileResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TotalResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class LimitResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadItemsResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class QueryNameResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class AttributesResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadStringResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class DetachResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetPriorityResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SupportResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class VisibilityResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class LockResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TimestampResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class StatusResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsEnabledOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class DeleteRuleOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class RuleListOutput : Response { public uint Count; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class SaveRulesOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class VersionOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SettingsOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class RefreshOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class EnableOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class EnabledStateOutput : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ConnectionResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class DetailsResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class PresenceResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ServiceStatusResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SecureResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class EnabledResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ServiceLockResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class AutoStartResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class InitializeResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class VerifiedResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class LoadedResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class InstalledResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetFlagResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetNumberResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadTextResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetFlagResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetNumberResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetTextResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class WriteBlockResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetTextFlagResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetTextNumberResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadTextWithLengthResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockWithLengthResponse : Response { }

        // Requests: inputs set by the caller, outputs written by the engine. Texts are UTF-16, buffer lengths in characters.
        [StructLayout(LayoutKind.Sequential)] public class AbortRequest { public int Abort; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ScanFileRequest { public string Path; public uint Found; public uint Detail; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class DeviceName { public string Name; public int flags; public string User; public string Password; }
        [StructLayout(LayoutKind.Sequential)] public class SetModeRequest { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class SetOptionRequest { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class Rectangle2 { public uint Major; public uint Minor; public uint Build; public uint Revision; }
        [StructLayout(LayoutKind.Sequential)] public class TotalRequest { public uint Total; }
        [StructLayout(LayoutKind.Sequential)] public class LimitRequest { public uint Limit; }
        [StructLayout(LayoutKind.Sequential)] public class ReadItemsRequest { public uint Capacity; public uint Count; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class QueryNameRequest { public uint First; public uint Second; public uint Length; public IntPtr Buffer; public int FirstFlag; public int SecondFlag; }
        [StructLayout(LayoutKind.Sequential)] public class AttributesRequest { public uint First; public uint Second; public uint Attributes; public int Flag; }
        [StructLayout(LayoutKind.Sequential)] public class ReadStringRequest { public uint First; public uint Second; public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class DetachRequest { public uint First; public uint Second; }
        [StructLayout(LayoutKind.Sequential)] public class SetPriorityRequest { public uint Id; public int Type; }
        [StructLayout(LayoutKind.Sequential)] public class VisibilityRequest { public int Visible; }
        [StructLayout(LayoutKind.Sequential)] public class LockRequest { public int Locked; }
        [StructLayout(LayoutKind.Sequential)] public class TimestampRequest { public uint Length; public IntPtr Buffer; public uint Scanned; public uint Found; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class DeleteRuleInput { public string Name; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class RuleListInput { public string Name; public int Reload; public uint NameLength; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class SaveRulesInput { public string Name; public uint NameSize; public uint RuleCount; public IntPtr Rules; }
        [StructLayout(LayoutKind.Sequential)] public class VersionData { public uint Major; public uint Minor; public uint Build; }
        [StructLayout(LayoutKind.Sequential)] public class SettingsData { public uint Value1; public uint Value2; public uint Value3; public uint Value4; public uint Value5; public uint Value6; public uint Value7; public uint Value8; }
        [StructLayout(LayoutKind.Sequential)] public class EnableInput { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class EnabledStateData { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class ConnectionRequest { public int Connected; }
        [StructLayout(LayoutKind.Sequential)] public class DetailsRequest { public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class ServiceStatusRequest { public int Running; public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class ServiceLockRequest { public int Locked; }
        [StructLayout(LayoutKind.Sequential)] public class AutoStartRequest { public int Enabled; public int Reserved; }
        [StructLayout(LayoutKind.Sequential)] public class GetFlagRequest { public uint Key; public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class GetNumberRequest { public uint Key; public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class ReadTextRequest { public uint Key; public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockRequest { public uint Key; public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class SetFlagRequest { public uint Key; public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class SetNumberRequest { public uint Key; public int Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class SetTextRequest { public uint Key; public string Value; }
        [StructLayout(LayoutKind.Sequential)] public class WriteBlockRequest { public uint Key; public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class GetTextFlagRequest { public uint Key; public string Name; public int Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class GetTextNumberRequest { public uint Key; public string Name; public int Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ReadTextWithLengthRequest { public uint Key; public string Name; public uint Length; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ReadBlockWithLengthRequest { public uint Key; public string Name; public uint Length; public IntPtr Buffer; }
    }
}

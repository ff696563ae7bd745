using System;
using System.Runtime.InteropServices;
using NativeInterop;

namespace MessageQueue
{
    /// <summary>
    /// Typed calls to the antivirus engine: the same functions and message layouts as Common's
    /// DeviceControl, sent through its transport. Outputs are written into the request, the status into the response.
    /// </summary>
    public class NativeApi
    {
        public static void Call(NativeOperation operation, object request, object response)
        {
            uint function = (uint)operation;
            // SetEnabled serves two requests: the scanner option (SetEnabledRequest) and browsing protection (SetEnabledData).
            if (operation == NativeOperation.SetEnabled && request is SetEnabledData)
            {
                function = (uint)DeviceControl.ControlCode.SetVisibility;
            }
            int error = DeviceControl.Send(function, request, response);
            if (error != 0)
            {
                throw new NativeException(error);
            }
        }

        /// <summary>Engine functions, numbered as DeviceControl.ControlCode (same order, same layouts).</summary>
        public enum NativeOperation : uint
        {
            SetAbort = 2048, ScanFile, NativeScan, SetCapture, IsAvailable, QueryRunning, Pause, Resume, SetEnabled, GetVolumeInfo,
            GetLimit = 2058, GetPosition, ListEntries, GetPathInfo, GetSize, GetLinkTarget, SetTimes, SetFlags,
            HasLicense = 2066, SetVisible = 2068, GetServerTime, IsActivated,
            IsRunning = 2077, Register = 2080, GetList, PushEntries, GetVersion, GetStatistics, Close, SetFlag, GetFlag,
            IsConnected = 2088, GetInfo, Connect, HasFeature, GetStates, IsSupported, Enable, SetMode, SetPower, Detect, IsActive, IsOnline = 2100, IsPresent,
            Start = Connect,
            Reset = 2102, Refresh, TrySetMode, TryGetCount, ReadName, ReadBlock, WriteFlag, WriteValue, WriteText, WriteBlock, TryWriteCheck, TryWriteCount, ReadText, ReadBlockWithName,
            StringOperation = 2116, SecondStringOperation, NoArgOperation, FlagsOperation, BoolOperation, BoolOperationAlt, BoolOperationThird, BoolStringOperation, QueryTimestamps,
            StartUpdate = 2129,
        }

        // Responses: Result != 0 is success or "yes".
        [StructLayout(LayoutKind.Sequential)] public class Response { public int Result; }
        [StructLayout(LayoutKind.Sequential)] public class NativeScanResponse { public int Status; }
        [StructLayout(LayoutKind.Sequential)] public class ScanFileResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class AvailabilityResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class QueryRunningResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class LimitResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class PositionResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class EntriesResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class PathInfoResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SizeResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class LinkTargetResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TimesResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class FlagsResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class HasLicenseResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetEnabledResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetVisibleResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ServerTimeResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsActivatedResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsRunningResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class RegisterResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ListResult : Response { public uint Count; public IntPtr Entries; }
        [StructLayout(LayoutKind.Sequential)] public class PushEntriesResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class VersionResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class StatisticsResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class CloseResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetFlagResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetFlagResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsConnectedResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetInfoResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class HasFeatureResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class GetStatesResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsSupportedResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class EnableResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetModeResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SetPowerResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class DetectResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsActiveResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsOnlineResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class IsPresentResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TrySetModeResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TryGetCountResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadNameResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class WriteFlagResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class WriteValueResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class WriteTextResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class WriteBlockResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TryWriteCheckResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TryWriteCountResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadTextResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockWithNameResult : Response { }
        [StructLayout(LayoutKind.Sequential)] public class StringOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class SecondStringOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class NoArgOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class FlagsOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationAltResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationThirdResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class BoolStringOperationResponse : Response { }
        [StructLayout(LayoutKind.Sequential)] public class TimestampsResponse : Response { }

        // Requests: inputs set by the caller, outputs written by the engine. Texts are UTF-16, buffer lengths in characters.
        [StructLayout(LayoutKind.Sequential)] public class AbortRequest { public int Abort; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ScanFileRequest { public string Path; public uint LowerBound; public uint UpperBound; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class NativeScanRequest { public string Path; public int Interactive; public string FirstArgument; public string SecondArgument; }
        [StructLayout(LayoutKind.Sequential)] public class CaptureRequest { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class SetEnabledRequest { public int Enabled; }
        [StructLayout(LayoutKind.Sequential)] public class VolumeInfo { public uint First; public uint Second; public uint Third; public uint Fourth; }
        [StructLayout(LayoutKind.Sequential)] public class LimitRequest { public uint Limit; }
        [StructLayout(LayoutKind.Sequential)] public class PositionRequest { public uint Position; }
        [StructLayout(LayoutKind.Sequential)] public class EntriesRequest { public uint Capacity; public uint Count; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class PathInfoRequest { public uint Index; public uint SubIndex; public uint BufferLength; public IntPtr Buffer; public int FirstFlag; public int SecondFlag; }
        [StructLayout(LayoutKind.Sequential)] public class SizeRequest { public uint Index; public uint SubIndex; public uint Size; public int Flag; }
        [StructLayout(LayoutKind.Sequential)] public class LinkTargetRequest { public uint Index; public uint SubIndex; public uint BufferLength; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class TimesRequest { public uint First; public uint Second; }
        [StructLayout(LayoutKind.Sequential)] public class FlagsRequest { public uint Index; public int Channel; }
        [StructLayout(LayoutKind.Sequential)] public class SetEnabledData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class SetVisibleData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class ServerTimeData { public uint Size; public IntPtr Buffer; public uint Value1; public uint Value2; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class RegisterData { public string Name; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ListData { public string Name; public int Refresh; public uint NameLength; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class PushEntriesData { public string Name; public uint NameSize; public uint Count; public IntPtr Entries; }
        [StructLayout(LayoutKind.Sequential)] public class VersionData { public uint Major; public uint Minor; public uint Build; }
        [StructLayout(LayoutKind.Sequential)] public class StatisticsData { public uint Value1; public uint Value2; public uint Value3; public uint Value4; public uint Value5; public uint Value6; public uint Value7; public uint Value8; }
        [StructLayout(LayoutKind.Sequential)] public class SetFlagData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class GetFlagData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class IsConnectedData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class GetInfoData { public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class GetStatesData { public int First; public int Second; }
        [StructLayout(LayoutKind.Sequential)] public class SetModeData { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class SetPowerData { public int Value; public int Reserved; }
        [StructLayout(LayoutKind.Sequential)] public class TrySetModeData { public uint Channel; public int Flag; }
        [StructLayout(LayoutKind.Sequential)] public class TryGetCountData { public uint Channel; public int Count; }
        [StructLayout(LayoutKind.Sequential)] public class ReadNameData { public uint Channel; public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class ReadBlockData { public uint Channel; public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential)] public class WriteFlagData { public uint Channel; public int Flag; }
        [StructLayout(LayoutKind.Sequential)] public class WriteValueData { public uint Channel; public int Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class WriteTextData { public uint Channel; public string Text; }
        [StructLayout(LayoutKind.Sequential)] public class WriteBlockData { public uint Channel; public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class TryWriteCheckData { public uint Channel; public string Key; public int Flag; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class TryWriteCountData { public uint Channel; public string Key; public int Count; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ReadTextData { public uint Channel; public string Key; public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class ReadBlockWithNameData { public uint Channel; public string Key; public uint Size; public IntPtr Buffer; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class StringOperationRequest { public string Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class SecondStringOperationRequest { public string Value; }
        [StructLayout(LayoutKind.Sequential)] public class FlagsOperationRequest { public uint Flags; }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationRequest { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationAltRequest { public int Value; }
        [StructLayout(LayoutKind.Sequential)] public class BoolOperationThirdRequest { public int Value; }
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)] public class BoolStringOperationRequest { public int Flag; public string Text; }
        [StructLayout(LayoutKind.Sequential)] public class StartUpdateRequest { public int SecurityUpdate; public int QuietMode; public int SoftwareUpdate; }
        [StructLayout(LayoutKind.Sequential)] public class TimestampsRequest { public uint BufferLength; public IntPtr FirstBuffer; public IntPtr SecondBuffer; public IntPtr ThirdBuffer; public int Action; }
    }
}

namespace Common
{
    using System.Runtime.InteropServices;
    using Devices;
    using Interop.Shell;
    using NativeInterop;

    /// <summary>
    /// The antivirus service as the Updater sees it: its databases, its version and its update state.
    /// </summary>
    internal sealed class ScannerService
    {
        private static ScannerService instance;
        private ServiceControlApi service = new ServiceControlApi();

        private ScannerService()
        {
        }

        public static ScannerService Instance()
        {
            if (instance == null)
            {
                instance = new ScannerService();
            }
            return instance;
        }

        /// <summary>
        /// Attaches the settings and the feature flags to the engine's store and initializes the engine.
        /// </summary>
        public static void InitializeDatabases()
        {
            NativeHandleApi store = new NativeHandleApi();
            SettingsStore.GetInstance().SetBackend(store);
            FeatureFlags.Instance().SetProvider(store);
            Instance().service.Initialize();
        }

        /// <summary>
        /// The service is on the device (whether or not its agent runs): its agent can be unloaded and loaded again.
        /// </summary>
        public static bool IsLoaded
        {
            get { return Instance().service.IsInstalled(); }
        }

        public static bool IsAvailable()
        {
            DeviceControl.ReadyResponse response = new DeviceControl.ReadyResponse();
            DeviceControl.Control(DeviceControl.ControlCode.QueryReady, null, response);
            return response.Ready != 0;
        }

        public bool IsEnabled()
        {
            return service.IsEnabled();
        }

        public void GetVersion(out uint major, out uint minor, out uint build, out uint definitionsCounter)
        {
            DeviceControl.Rectangle2 version = new DeviceControl.Rectangle2();
            DeviceControl.Control(DeviceControl.ControlCode.GetVersion, version, null);
            major = version.Major;
            minor = version.Minor;
            build = version.Build;
            definitionsCounter = version.Revision;
        }

        public void UnloadAgent()
        {
            service.Shutdown();
        }

        public void UnloadPlugin()
        {
            service.Shutdown();
        }

        public void LoadPlugin()
        {
            service.Restart();
        }

        public void Suspend()
        {
            DeviceControl.Control(DeviceControl.ControlCode.OpenSession, null, null);
        }

        public void Resume()
        {
            DeviceControl.Control(DeviceControl.ControlCode.CloseSession, null, null);
        }

        /// <summary>
        /// How the Updater was started: security (activation) update, quiet, software update.
        /// </summary>
        public void GetUpdateStatus(out bool securityUpdate, out bool quietMode, out bool softwareUpdate)
        {
            UpdateStatusRequest request = new UpdateStatusRequest();
            DeviceControl.Control(DeviceControl.ControlCode.GetUpdateStatus, request, null);
            securityUpdate = request.SecurityUpdate != 0;
            quietMode = request.QuietMode != 0;
            softwareUpdate = request.SoftwareUpdate != 0;
        }

        /// <summary>
        /// Installs a downloaded virus database with the licence keys it was fetched with.
        /// </summary>
        public bool InstallUpdate(string path, bool replace, string key, string previousKey)
        {
            InstallUpdateRequest request = new InstallUpdateRequest();
            request.Path = path;
            request.Replace = replace ? 1 : 0;
            request.Key = key;
            request.PreviousKey = previousKey;
            DeviceControl.Response response = new DeviceControl.Response();
            DeviceControl.Control(DeviceControl.ControlCode.InstallUpdate, request, response);
            return response.Result != 0;
        }

        /// <summary>
        /// Tells the service how the run ended (0 failed, 1 cancelled, 2 succeeded).
        /// </summary>
        public void ReportUpdateResult(int result, bool silent, bool downloaded)
        {
            UpdateResultRequest request = new UpdateResultRequest();
            request.Result = result;
            request.Silent = silent ? 1 : 0;
            request.Downloaded = downloaded ? 1 : 0;
            DeviceControl.Control(DeviceControl.ControlCode.ReportUpdateResult, request, null);
        }

        public void ClearActivation()
        {
            DeviceControl.Control(DeviceControl.ControlCode.ClearActivation, null, null);
        }

        [StructLayout(LayoutKind.Sequential)]
        private class UpdateStatusRequest
        {
            public int SecurityUpdate;
            public int QuietMode;
            public int SoftwareUpdate;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class InstallUpdateRequest
        {
            public string Path;
            public int Replace;
            public string Key;
            public string PreviousKey;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class UpdateResultRequest
        {
            public int Result;
            public int Silent;
            public int Downloaded;
        }
    }
}

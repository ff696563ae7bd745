[assembly: System.Reflection.AssemblyVersion("6.1.16361.0")]
namespace Platform {
    internal class PlatformHelper : global::Platform.IScanSettings {
        public PlatformHelper() {
        }
        public bool IsXpOrLater() {
            return (((System.Environment.OSVersion.Version.Major == 5) 
                        && (System.Environment.OSVersion.Version.Minor > 1)) 
                        || (System.Environment.OSVersion.Version.Major > 5));
        }
        public bool ExecuteStringOperation(string value) {
            global::MessageQueue.NativeApi.StringOperationRequest request = new global::MessageQueue.NativeApi.StringOperationRequest();
            request.Value = value;
            global::MessageQueue.NativeApi.StringOperationResponse response = new global::MessageQueue.NativeApi.StringOperationResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.StringOperation, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteSecondStringOperation(string value) {
            global::MessageQueue.NativeApi.SecondStringOperationRequest request = new global::MessageQueue.NativeApi.SecondStringOperationRequest();
            request.Value = value;
            global::MessageQueue.NativeApi.SecondStringOperationResponse response = new global::MessageQueue.NativeApi.SecondStringOperationResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SecondStringOperation, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteNoArgOperation() {
            global::MessageQueue.NativeApi.NoArgOperationResponse response = new global::MessageQueue.NativeApi.NoArgOperationResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.NoArgOperation, null, response);
            return (response.Result != 0);
        }
        public bool ExecuteFlagsOperation(PlatformHelper.AccessFlags value) {
            global::MessageQueue.NativeApi.FlagsOperationRequest request = new global::MessageQueue.NativeApi.FlagsOperationRequest();
            request.Flags = ((uint)(value));
            global::MessageQueue.NativeApi.FlagsOperationResponse response = new global::MessageQueue.NativeApi.FlagsOperationResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.FlagsOperation, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteBoolOperation(bool value) {
            global::MessageQueue.NativeApi.BoolOperationRequest request = new global::MessageQueue.NativeApi.BoolOperationRequest();
            request.Value = (value ? 1 : 0);
            global::MessageQueue.NativeApi.BoolOperationResponse response = new global::MessageQueue.NativeApi.BoolOperationResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.BoolOperation, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteBoolOperationAlt(bool value) {
            global::MessageQueue.NativeApi.BoolOperationAltRequest request = new global::MessageQueue.NativeApi.BoolOperationAltRequest();
            request.Value = (value ? 1 : 0);
            global::MessageQueue.NativeApi.BoolOperationAltResponse response = new global::MessageQueue.NativeApi.BoolOperationAltResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.BoolOperationAlt, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteBoolOperationThird(bool value) {
            global::MessageQueue.NativeApi.BoolOperationThirdRequest request = new global::MessageQueue.NativeApi.BoolOperationThirdRequest();
            request.Value = (value ? 1 : 0);
            global::MessageQueue.NativeApi.BoolOperationThirdResponse response = new global::MessageQueue.NativeApi.BoolOperationThirdResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.BoolOperationThird, request, response);
            return (response.Result != 0);
        }
        public bool ExecuteBoolStringOperation(bool flag, string text) {
            global::MessageQueue.NativeApi.BoolStringOperationRequest request = new global::MessageQueue.NativeApi.BoolStringOperationRequest();
            request.Flag = (flag ? 1 : 0);
            request.Text = text;
            global::MessageQueue.NativeApi.BoolStringOperationResponse response = new global::MessageQueue.NativeApi.BoolStringOperationResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.BoolStringOperation, request, response);
            return (response.Result != 0);
        }
        public bool QueryTimestamps(out global::System.Nullable<global::System.DateTime> firstTimestamp, out global::App.Crypto.ScanAction action, out global::System.Nullable<global::System.DateTime> secondTimestamp, out global::System.Nullable<global::System.DateTime> thirdTimestamp) {
            global::MessageQueue.NativeApi.TimestampsRequest request = new global::MessageQueue.NativeApi.TimestampsRequest();
            request.BufferLength = 100;
            global::MessageQueue.NativeApi.TimestampsResponse response = new global::MessageQueue.NativeApi.TimestampsResponse();
            firstTimestamp = default(global::System.Nullable<global::System.DateTime>);
            action = global::App.Crypto.ScanAction.None;
            secondTimestamp = default(global::System.Nullable<global::System.DateTime>);
            thirdTimestamp = default(global::System.Nullable<global::System.DateTime>);
            string text = global::System.String.Empty;
            try {
                request.FirstBuffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(((((int)(request.BufferLength)) + 1) * 2));
                request.SecondBuffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(((((int)(request.BufferLength)) + 1) * 2));
                request.ThirdBuffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(((((int)(request.BufferLength)) + 1) * 2));
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.QueryTimestamps, request, response);
                if ((response.Result != 0)) {
                    text = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(request.FirstBuffer);
                    if ((text.Length > 0)) {
                        firstTimestamp = new global::System.Nullable<global::System.DateTime>(global::System.DateTime.Parse(text, global::System.Globalization.CultureInfo.InvariantCulture).ToLocalTime());
                    }
                    if (global::System.Enum.IsDefined(typeof(global::App.Crypto.ScanAction), request.Action)) {
                        action = ((global::App.Crypto.ScanAction)(request.Action));
                    }
                    else {
                        action = global::App.Crypto.ScanAction.None;
                    }
                    text = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(request.SecondBuffer);
                    if ((text.Length > 0)) {
                        secondTimestamp = new global::System.Nullable<global::System.DateTime>(global::System.DateTime.Parse(text, global::System.Globalization.CultureInfo.InvariantCulture).ToLocalTime());
                    }
                    text = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(request.ThirdBuffer);
                    if ((text.Length > 0)) {
                        thirdTimestamp = new global::System.Nullable<global::System.DateTime>(global::System.DateTime.Parse(text, global::System.Globalization.CultureInfo.InvariantCulture).ToLocalTime());
                    }
                }
            }
            catch (global::System.FormatException ) {
            }
            finally {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.FirstBuffer);
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.SecondBuffer);
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.ThirdBuffer);
            }
            return (response.Result != 0);
        }
        public enum AccessFlags : uint {
            None = 0,
            Read = 1,
            Write = 2,
            Execute = 4,
        }
    }
}
namespace App.Process {
    internal class DirectoryScanner : global::App.Crypto.IScanController, global::System.IDisposable {
        private const uint ExcludedAttributes = 8256;
        private global::System.EventHandler started;
        private global::System.EventHandler completed;
        private global::System.EventHandler idle;
        private global::System.EventHandler itemScanned;
        private bool disposed;
        private string scanPath;
        private bool scanRecursive;
        private bool scanning;
        private bool abortRequested;
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddStarted(global::System.EventHandler value) {
            this.started = ((global::System.EventHandler)(global::System.Delegate.Combine(this.started, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveStarted(global::System.EventHandler value) {
            this.started = ((global::System.EventHandler)(global::System.Delegate.Remove(this.started, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddCompleted(global::System.EventHandler value) {
            this.completed = ((global::System.EventHandler)(global::System.Delegate.Combine(this.completed, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveCompleted(global::System.EventHandler value) {
            this.completed = ((global::System.EventHandler)(global::System.Delegate.Remove(this.completed, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddIdle(global::System.EventHandler value) {
            this.idle = ((global::System.EventHandler)(global::System.Delegate.Combine(this.idle, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveIdle(global::System.EventHandler value) {
            this.idle = ((global::System.EventHandler)(global::System.Delegate.Remove(this.idle, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void AddItemScanned(global::System.EventHandler value) {
            this.itemScanned = ((global::System.EventHandler)(global::System.Delegate.Combine(this.itemScanned, value)));
        }
        [global::System.Runtime.CompilerServices.MethodImplAttribute(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void RemoveItemScanned(global::System.EventHandler value) {
            this.itemScanned = ((global::System.EventHandler)(global::System.Delegate.Remove(this.itemScanned, value)));
        }
        public bool QueryRunning() {
            global::MessageQueue.NativeApi.QueryRunningResponse response = new global::MessageQueue.NativeApi.QueryRunningResponse();
            response.Result = 0;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.QueryRunning, null, response);
            return (response.Result != 0);
        }
        private global::Platform2.DeviceEventArgs itemArgs = new global::Platform2.DeviceEventArgs();
        private global::App.Platform.EventDispatcher dispatcher = new global::App.Platform.EventDispatcher();
        public void Dispose() {
            this.ReleaseResources(true);
            global::System.GC.SuppressFinalize(this);
        }
        public void Pause() {
            try {
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.Pause, null, null);
            }
            catch {
            }
        }
        public void Resume() {
            try {
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.Resume, null, null);
            }
            catch {
            }
        }
        public bool SetEnabledFlag(bool enabled) {
            try {
                global::MessageQueue.NativeApi.SetEnabledRequest request = new global::MessageQueue.NativeApi.SetEnabledRequest();
                request.Enabled = (enabled ? 1 : 0);
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetEnabled, request, null);
            }
            catch {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanError, new string[] {
                            "7"});
                return false;
            }
            return true;
        }
        public bool RunNativeScan(string path, bool interactive, string firstArgument, string secondArgument) {
            try {
                global::MessageQueue.NativeApi.NativeScanRequest request = new global::MessageQueue.NativeApi.NativeScanRequest();
                request.Path = path;
                request.Interactive = (interactive ? 1 : 0);
                request.FirstArgument = firstArgument;
                request.SecondArgument = secondArgument;
                global::MessageQueue.NativeApi.NativeScanResponse response = new global::MessageQueue.NativeApi.NativeScanResponse();
                response.Status = 3;
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.NativeScan, request, response);
                global::Commands.ProductKind result = ((global::Commands.ProductKind)(response.Status));
                if ((result == global::Commands.ProductKind.Succeeded)) {
                    this.OnScanSucceeded(interactive);
                    return true;
                }
                if ((result == global::Commands.ProductKind.Failed)) {
                    return false;
                }
                if ((result == global::Commands.ProductKind.Forced)) {
                    this.OnScanSucceeded();
                    return true;
                }
                if ((result == global::Commands.ProductKind.Postponed)) {
                    this.OnScanPostponed(interactive);
                    return false;
                }
                if ((result == global::Commands.ProductKind.Declined)) {
                    this.OnScanDeclined(interactive);
                    return false;
                }
                this.ReportFailure(result);
                return false;
            }
            catch (global::System.Exception ) {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanError, new string[] {
                            "-1"});
            }
            catch {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanError, new string[] {
                            "-1"});
            }
            return false;
        }
        public void BeginScanAsync(string path, bool recursive) {
            this.scanPath = path;
            this.scanRecursive = recursive;
            global::System.Threading.ThreadStart start = new global::System.Threading.ThreadStart(this.ScanThreadProc);
            global::System.Threading.Thread thread = new global::System.Threading.Thread(start);
            thread.Start();
        }
        public void Abort() {
            try {
                global::MessageQueue.NativeApi.AbortRequest request = new global::MessageQueue.NativeApi.AbortRequest();
                request.Abort = 1;
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetAbort, request, null);
            }
            catch {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanError, new string[] {
                            "8"});
            }
            this.abortRequested = true;
        }
        public void SetCapture(bool enabled) {
            global::MessageQueue.NativeApi.CaptureRequest request = new global::MessageQueue.NativeApi.CaptureRequest();
            request.Enabled = (enabled ? 1 : 0);
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetCapture, request, null);
        }
        public bool IsAvailable() {
            global::MessageQueue.NativeApi.AvailabilityResponse response = new global::MessageQueue.NativeApi.AvailabilityResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.IsAvailable, null, response);
            return (response.Result != 0);
        }
        public bool GetLimit(out uint limit) {
            global::MessageQueue.NativeApi.LimitRequest request = new global::MessageQueue.NativeApi.LimitRequest();
            global::MessageQueue.NativeApi.LimitResponse response = new global::MessageQueue.NativeApi.LimitResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetLimit, request, response);
            limit = request.Limit;
            return (response.Result != 0);
        }
        public bool GetPosition(out uint position) {
            global::MessageQueue.NativeApi.PositionRequest request = new global::MessageQueue.NativeApi.PositionRequest();
            global::MessageQueue.NativeApi.PositionResponse response = new global::MessageQueue.NativeApi.PositionResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetPosition, request, response);
            position = request.Position;
            return (response.Result != 0);
        }
        public bool GetPathInfo(uint index, uint subIndex, out string path, out bool firstFlag, out bool secondFlag) {
            global::MessageQueue.NativeApi.PathInfoRequest request = new global::MessageQueue.NativeApi.PathInfoRequest();
            request.Index = index;
            request.SubIndex = subIndex;
            request.BufferLength = 261;
            global::MessageQueue.NativeApi.PathInfoResponse response = new global::MessageQueue.NativeApi.PathInfoResponse();
            try {
                request.Buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal((((int)(request.BufferLength)) * 2));
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetPathInfo, request, response);
                path = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(request.Buffer);
                firstFlag = (request.FirstFlag != 0);
                secondFlag = (request.SecondFlag != 0);
            }
            finally {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.Buffer);
            }
            return (response.Result != 0);
        }
        public bool GetSize(uint index, uint subIndex, out uint size, out bool flag) {
            global::MessageQueue.NativeApi.SizeRequest request = new global::MessageQueue.NativeApi.SizeRequest();
            request.Index = index;
            request.SubIndex = subIndex;
            global::MessageQueue.NativeApi.SizeResponse response = new global::MessageQueue.NativeApi.SizeResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetSize, request, response);
            size = request.Size;
            flag = (request.Flag == 1);
            return (response.Result != 0);
        }
        public bool GetLinkTarget(uint index, uint subIndex, uint length, out string target) {
            global::MessageQueue.NativeApi.LinkTargetRequest request = new global::MessageQueue.NativeApi.LinkTargetRequest();
            request.Index = index;
            request.SubIndex = subIndex;
            request.BufferLength = (length + 1);
            global::MessageQueue.NativeApi.LinkTargetResponse response = new global::MessageQueue.NativeApi.LinkTargetResponse();
            try {
                request.Buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal((((int)(request.BufferLength)) * 2));
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetLinkTarget, request, response);
                target = global::System.Runtime.InteropServices.Marshal.PtrToStringUni(request.Buffer);
            }
            finally {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.Buffer);
            }
            return (response.Result != 0);
        }
        public bool SetTimes(uint first, uint second) {
            global::MessageQueue.NativeApi.TimesRequest request = new global::MessageQueue.NativeApi.TimesRequest();
            request.First = first;
            request.Second = second;
            global::MessageQueue.NativeApi.TimesResponse response = new global::MessageQueue.NativeApi.TimesResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetTimes, request, response);
            return (response.Result != 0);
        }
        public bool ListEntries(global::System.Collections.Generic.List<global::App.Device.FileEntry> entries) {
            entries.Clear();
            uint count = 0;
            if ((false == this.GetLimit(out count))) {
                return false;
            }
            if ((count == 0)) {
                return true;
            }
            global::MessageQueue.NativeApi.EntriesRequest request = new global::MessageQueue.NativeApi.EntriesRequest();
            global::MessageQueue.NativeApi.EntriesResponse response = new global::MessageQueue.NativeApi.EntriesResponse();
            try {
                global::App.Device.FileEntry sample = new global::App.Device.FileEntry();
                int entrySize = global::System.Runtime.InteropServices.Marshal.SizeOf(sample);
                request.Buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal((((int)(count)) * entrySize));
                request.Capacity = count;
                global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.ListEntries, request, response);
                if ((response.Result != 0)) {
                    count = request.Count;
                    if ((entries.Capacity < count)) {
                        entries.Capacity = ((int)(count));
                    }
                    long address = ((long)(request.Buffer));
                    int offset = 0;
                    for (int i = 0; (i < count); i = (i + 1)) {
                        entries.Add(((global::App.Device.FileEntry)(global::System.Runtime.InteropServices.Marshal.PtrToStructure(((global::System.IntPtr)((address + offset))), typeof(global::App.Device.FileEntry)))));
                        offset = (offset + entrySize);
                    }
                }
            }
            finally {
                global::System.Runtime.InteropServices.Marshal.FreeHGlobal(request.Buffer);
            }
            return (response.Result != 0);
        }
        public void GetVolumeInfo(out uint first, out uint second, out uint third, out uint fourth) {
            global::MessageQueue.NativeApi.VolumeInfo info = new global::MessageQueue.NativeApi.VolumeInfo();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.GetVolumeInfo, info, null);
            first = info.First;
            second = info.Second;
            third = info.Third;
            fourth = info.Fourth;
        }
        public bool SetFlags(uint index, global::App.Shell.Channel channel) {
            global::MessageQueue.NativeApi.FlagsRequest request = new global::MessageQueue.NativeApi.FlagsRequest();
            request.Index = index;
            request.Channel = ((int)(channel));
            global::MessageQueue.NativeApi.FlagsResponse response = new global::MessageQueue.NativeApi.FlagsResponse();
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetFlags, request, response);
            return (response.Result != 0);
        }
        protected virtual void ReleaseResources(bool disposing) {
            if ((this.disposed == false)) {
                if (disposing) {
                    if (this.scanning) {
                        this.Abort();
                    }
                    if ((null != this.dispatcher)) {
                        this.dispatcher.Dispose();
                        this.dispatcher = null;
                    }
                }
                this.disposed = true;
            }
        }
        private void OnScanSucceeded(bool interactive) {
            if ((false == interactive)) {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanCompleted, null);
                if ((false == global::App.Device.Dispatcher.GetInstance().IsProtectionActive())) {
                    global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.RestartRequired, null);
                }
            }
        }
        private void OnScanSucceeded() {
            global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanCompleted, null);
            if ((false == global::App.Device.Dispatcher.GetInstance().IsProtectionActive())) {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.RestartRequired, null);
            }
        }
        private void OnScanPostponed(bool interactive) {
            if (interactive) {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanSkipped, null);
            }
        }
        private void OnScanDeclined(bool interactive) {
            if (interactive) {
                global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanSkipped, null);
            }
        }
        private void ReportFailure(global::Commands.ProductKind result) {
            global::App.Device.Dispatcher.GetInstance().Add(global::Model.ExitCode.ScanError, new string[] {
                        ((uint)(result)).ToString(global::System.Globalization.CultureInfo.InvariantCulture)});
        }
        private void RunScan(string path, bool recursive) {
            lock (this) {
                global::System.Threading.Timer timer = null;
                global::Model.SessionEventArgs session = new global::Model.SessionEventArgs();
                try {
                    try {
                        session.Owner = global::Model.Priority.Started;
                        // Each event gets its own argument object: the handlers run later on the
                        // user interface thread, when the scan may have changed the shared one.
                        this.RaiseCompleted(new global::Model.SessionEventArgs(session.Owner));
                        this.scanning = true;
                        timer = new global::System.Threading.Timer(new global::System.Threading.TimerCallback(this.OnTimer), null, 0, 5000);
                        this.abortRequested = false;
                        global::MessageQueue.NativeApi.AbortRequest request = new global::MessageQueue.NativeApi.AbortRequest();
                        request.Abort = 0;
                        global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.SetAbort, request, null);
                        this.ScanDirectoryTree(path, recursive);
                        if (this.abortRequested) {
                            session.Owner = global::Model.Priority.Aborted;
                        }
                        else {
                            session.Owner = global::Model.Priority.Completed;
                        }
                    }
                    catch (global::System.Exception ) {
                        session.Owner = global::Model.Priority.Failed;
                    }
                    catch {
                        session.Owner = global::Model.Priority.Failed;
                    }
                }
                finally {
                    if ((null != timer)) {
                        timer.Dispose();
                    }
                    this.RaiseCompleted(new global::Model.SessionEventArgs(session.Owner));
                    this.RaiseIdle();
                    this.scanning = false;
                    this.SetCapture((false == this.abortRequested));
                }
            }
        }
        private void ScanThreadProc() {
            this.RunScan(this.scanPath, this.scanRecursive);
        }
        private bool ScanDirectoryTree(string path, bool recursive) {
            if (this.abortRequested) {
                return false;
            }
            bool endsWithSeparator = path.EndsWith("\\", global::System.StringComparison.Ordinal);
            if ((false == endsWithSeparator)) {
                path = (path + "\\");
            }
            if ((false == this.ScanDirectory(path))) {
                return false;
            }
            if (recursive) {
                try {
                    string[] directories = global::System.IO.Directory.GetDirectories(path);
                    foreach (string directory in directories) {
                        if ((false == this.ScanDirectoryTree(directory, recursive))) {
                            return false;
                        }
                    }
                }
                catch {
                }
            }
            return (this.abortRequested == false);
        }
        private bool ScanDirectory(string path) {
            bool endsWithSeparator = path.EndsWith("\\", global::System.StringComparison.Ordinal);
            if ((false == endsWithSeparator)) {
                path = (path + "\\");
            }
            byte[] findData = new byte[((global::System.Runtime.InteropServices.Marshal.SizeOf(default(global::DeviceState.Kernel.ProcessInfo)) + 520) + 2)];
            global::System.IntPtr handle = global::DeviceState.Kernel.FindFirstFile((path + "*.*"), findData);
            if ((handle != global::DeviceState.Kernel.InvalidHandle)) {
                try {
                    do {
                        uint attributes = global::System.BitConverter.ToUInt32(findData, 0);
                        string name = global::System.Text.Encoding.Unicode.GetString(findData, 40, 520);
                        int end = name.IndexOf('\0');
                        name = (path + name.Substring(0, end));
                        if ((((attributes & 16) == 0) 
                                    && ((attributes & ExcludedAttributes) == 0) 
                                    && (false == this.ScanFile(name)))) {
                            return false;
                        }
                    }
                    while (global::DeviceState.Kernel.FindNextFile(handle, findData));
                }
                finally {
                    global::DeviceState.Kernel.FindClose(handle);
                }
            }
            return (this.abortRequested == false);
        }
        private bool ScanFile(string path) {
            if (this.abortRequested) {
                return false;
            }
            this.itemArgs.Target = global::MessageQueue.Stage.Scanning;
            this.itemArgs.Label = path;
            this.RaiseStarted(this.CopyItemArgs());
            if (this.abortRequested) {
                return false;
            }
            uint lower;
            uint upper;
            DirectoryScanner.ScanResult result = DirectoryScanner.ScanSingleFile(path, out lower, out upper);
            if (this.abortRequested) {
                return false;
            }
            switch (result) {
                case DirectoryScanner.ScanResult.Proceed:
                    if ((lower == 0)) {
                        this.itemArgs.Target = global::MessageQueue.Stage.Clean;
                    }
                    else {
                        this.itemArgs.Target = global::MessageQueue.Stage.Infected;
                        this.RaiseItemScanned(new global::Platform2.RangeEventArgs(lower, upper));
                    }
                    break;
                case DirectoryScanner.ScanResult.Abort:
                    return false;
                case DirectoryScanner.ScanResult.Ignore:
                    this.itemArgs.Target = global::MessageQueue.Stage.Failed;
                    break;
                default:
                    this.itemArgs.Target = global::MessageQueue.Stage.Failed;
                    break;
            }
            if ((false == this.abortRequested)) {
                this.RaiseStarted(this.CopyItemArgs());
            }
            return (this.abortRequested == false);
        }
        private global::Platform2.DeviceEventArgs CopyItemArgs() {
            global::Platform2.DeviceEventArgs copy = new global::Platform2.DeviceEventArgs();
            copy.Target = this.itemArgs.Target;
            copy.Label = this.itemArgs.Label;
            return copy;
        }
        private void OnTimer(object state) {
            global::DeviceState.NativeMethods.SystemIdleTimerReset();
        }
        private void RaiseStarted(global::Platform2.DeviceEventArgs args) {
            if ((null != this.started)) {
                this.dispatcher.Raise(this.started, this, args);
            }
        }
        private void RaiseCompleted(global::Model.SessionEventArgs args) {
            if ((null != this.completed)) {
                this.dispatcher.Raise(this.completed, this, args);
            }
        }
        private void RaiseIdle() {
            if ((null != this.idle)) {
                this.dispatcher.Raise(this.idle);
            }
        }
        private void RaiseItemScanned(global::Platform2.RangeEventArgs args) {
            if ((null != this.itemScanned)) {
                this.dispatcher.Raise(this.itemScanned, this, args);
            }
        }
        private static DirectoryScanner.ScanResult ScanSingleFile(string path, out uint lower, out uint upper) {
            global::MessageQueue.NativeApi.ScanFileRequest request = new global::MessageQueue.NativeApi.ScanFileRequest();
            request.Path = path;
            global::MessageQueue.NativeApi.ScanFileResponse response = new global::MessageQueue.NativeApi.ScanFileResponse();
            response.Result = 2;
            global::MessageQueue.NativeApi.Call(global::MessageQueue.NativeApi.NativeOperation.ScanFile, request, response);
            lower = request.LowerBound;
            upper = request.UpperBound;
            return ((DirectoryScanner.ScanResult)(response.Result));
        }
        private enum ScanResult : int {
            Proceed = 0,
            Abort = 1,
            Ignore = 2,
        }
    }
}
namespace App.Device {
    // One entry of the engine's list of infected items, as the engine writes it: two numbers in
    // this order.
    [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential)]
    public class FileEntry {
        private uint size;
        private uint offset;
        public uint GetSize() {
            return this.size;
        }
        public void SetSize(uint value) {
            this.size = value;
        }
        public uint GetOffset() {
            return this.offset;
        }
        public void SetOffset(uint value) {
            this.offset = value;
        }
    }
}

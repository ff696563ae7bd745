using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Common;
using Catalog;
using Crypto;
using DeviceState;
using Devices;
using FirewallInterop;
using NativeInterop;

namespace Interop.Shell
{
    /// <summary>
    /// Scans files on the device through the native scanning service.
    /// </summary>
    internal class FileScanner : ISessionEvents, IDisposable
    {
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x00000010;
        private const uint FILE_ATTRIBUTE_SKIP      = 0x00002040;

        private enum ScanResult { Completed = 0, Cancelled = 1, Failed = 2 };

        #region Private variables

        private EventHandler progress;
        private EventHandler statusChanged;
        private EventHandler finished;
        private EventHandler itemFound;

        private bool disposed = false;
        private string scanPath;
        private bool recursive;
        private bool scanning;
        private bool aborted;

        private ActionEventArgs progressArgs = new ActionEventArgs();
        private CallbackWindow disposeInvoker = new CallbackWindow();

        #endregion

        #region EventHandler thread management

        public event EventHandler Progress
        {
            add { lock (this) { progress += value; } }
            remove { lock (this) { progress -= value; } }
        }

        public event EventHandler StatusChanged
        {
            add { lock (this) { statusChanged += value; } }
            remove { lock (this) { statusChanged -= value; } }
        }

        public event EventHandler Finished
        {
            add { lock (this) { finished += value; } }
            remove { lock (this) { finished -= value; } }
        }

        public event EventHandler ItemFound
        {
            add { lock (this) { itemFound += value; } }
            remove { lock (this) { itemFound -= value; } }
        }

        // threadCallback
        private void OnProgress(ActionEventArgs e)
        {
            if (null != progress)
            {
                disposeInvoker.SendEvent(progress, this, e);
            }
        }

        // threadCallback
        private void OnStatusChanged(StatusEventArgs e)
        {
            if (null != statusChanged)
            {
                disposeInvoker.SendEvent(statusChanged, this, e);
            }
        }

        // threadCallback
        private void OnFinished()
        {
            if (null != finished)
            {
                disposeInvoker.SendEvent(finished);
            }
        }

        // threadCallback
        private void OnItemFound(RangeEventArgs e)
        {
            if (null != itemFound)
            {
                disposeInvoker.SendEvent(itemFound, this, e);
            }
        }
        #endregion

        #region public methods

        public bool IsActive
        {
            get
            {
                DeviceControl.ScanActiveResponse response = new DeviceControl.ScanActiveResponse();
                response.Active = 0;
                DeviceControl.Control(DeviceControl.ControlCode.IsScanActive, null, response);
                return response.Active != 0;
            }
        }

        public void Dispose()
        {
            // Dispose of unmanaged resources.
            ReleaseResources(true);
            // Suppress finalization.
            GC.SuppressFinalize(this);
        }

        public void Open()
        {
            try
            {
                DeviceControl.Control(DeviceControl.ControlCode.OpenSession, null, null);
            }
            catch
            {
            }
        }

        public void Close()
        {
            try
            {
                DeviceControl.Control(DeviceControl.ControlCode.CloseSession, null, null);
            }
            catch
            {
            }
        }

        public bool SetOption(bool enabled)
        {
            try
            {
                DeviceControl.SetOptionRequest request = new DeviceControl.SetOptionRequest();
                request.Enabled = enabled ? 1 : 0;
                DeviceControl.Control(DeviceControl.ControlCode.SetOption, request, null);
            }
            catch
            {
                IStatusRules rules = ServiceLocator.Rules();
                rules.Report(FileType.SessionFailed, new string[] { "7" });
                return false;
            }
            return true;
        }

        public bool StartSession(string name, bool automatic, string username, string password)
        {
            try
            {
                DeviceControl.DeviceName request = new DeviceControl.DeviceName();
                request.Name = name;
                request.flags = automatic ? 1 : 0;
                request.User = username;
                request.Password = password;

                DeviceControl.StartSessionResponse response = new DeviceControl.StartSessionResponse();
                response.State = 3;
                DeviceControl.Control(DeviceControl.ControlCode.StartSession, request, response);

                ScanState state = (ScanState)response.State;
                if (ScanState.Success == state)
                {
                    LogStarted(automatic);
                    return true;
                }
                if (ScanState.Rejected == state)
                {
                    return false;
                }
                if (ScanState.Restarted == state)
                {
                    LogStarted();
                    return true;
                }
                if (ScanState.Busy == state)
                {
                    LogBusy(automatic);
                    return false;
                }
                if (ScanState.Locked == state)
                {
                    LogLocked(automatic);
                    return false;
                }
                LogUnexpectedState(state);
                return false;
            }
            catch (Exception)
            {
                IStatusRules rules = ServiceLocator.Rules();
                rules.Report(FileType.SessionFailed, new string[] { "-1" });
            }
            catch
            {
                IStatusRules rules = ServiceLocator.Rules();
                rules.Report(FileType.SessionFailed, new string[] { "-1" });
            }
            return false;
        }

        public void StartScanAsync(string path, bool recursive)
        {
            scanPath = path;
            this.recursive = recursive;
            Thread thread = new Thread(new ThreadStart(ScanThread));
            thread.Start();
        }

        public void Abort()
        {
            try
            {
                DeviceControl.AbortRequest request = new DeviceControl.AbortRequest();
                request.Abort = 1;
                DeviceControl.Control(DeviceControl.ControlCode.SetAbort, request, null);
            }
            catch
            {
                IStatusRules rules = ServiceLocator.Rules();
                rules.Report(FileType.SessionFailed, new string[] { "8" });
            }
            aborted = true;
        }

        public void SetMode(bool enabled)
        {
            DeviceControl.SetModeRequest request = new DeviceControl.SetModeRequest();
            request.Enabled = enabled ? 1 : 0;
            DeviceControl.Control(DeviceControl.ControlCode.SetMode, request, null);
        }

        public bool IsReady()
        {
            DeviceControl.ReadyResponse response = new DeviceControl.ReadyResponse();
            DeviceControl.Control(DeviceControl.ControlCode.QueryReady, null, response);
            return response.Ready != 0;
        }

        public bool TryGetTotal(out uint total)
        {
            DeviceControl.TotalRequest request = new DeviceControl.TotalRequest();
            DeviceControl.TotalResponse response = new DeviceControl.TotalResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetTotal, request, response);
            total = request.Total;
            return response.Result != 0;
        }

        public bool TryGetLimit(out uint limit)
        {
            DeviceControl.LimitRequest request = new DeviceControl.LimitRequest();
            DeviceControl.LimitResponse response = new DeviceControl.LimitResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetLimit, request, response);
            limit = request.Limit;
            return response.Result != 0;
        }

        public bool QueryName(uint id, uint index, out string name, out bool firstFlag, out bool secondFlag)
        {
            DeviceControl.QueryNameRequest request = new DeviceControl.QueryNameRequest();
            request.First = id;
            request.Second = index;
            request.Length = 261;
            DeviceControl.QueryNameResponse response = new DeviceControl.QueryNameResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal((int)request.Length * 2);
                DeviceControl.Control(DeviceControl.ControlCode.QueryName, request, response);
                name = Marshal.PtrToStringUni(request.Buffer);
                firstFlag = request.FirstFlag != 0;
                secondFlag = request.SecondFlag != 0;
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool GetAttributes(uint id, uint index, out uint attributes, out bool flag)
        {
            DeviceControl.AttributesRequest request = new DeviceControl.AttributesRequest();
            request.First = id;
            request.Second = index;
            DeviceControl.AttributesResponse response = new DeviceControl.AttributesResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetAttributes, request, response);
            attributes = request.Attributes;
            flag = request.Flag == 1;
            return response.Result != 0;
        }

        public bool ReadString(uint id, uint index, uint length, out string text)
        {
            DeviceControl.ReadStringRequest request = new DeviceControl.ReadStringRequest();
            request.First = id;
            request.Second = index;
            request.Length = length + 1;
            DeviceControl.ReadStringResponse response = new DeviceControl.ReadStringResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal((int)request.Length * 2);
                DeviceControl.Control(DeviceControl.ControlCode.ReadString, request, response);
                text = Marshal.PtrToStringUni(request.Buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool Detach(uint id, uint index)
        {
            DeviceControl.DetachRequest request = new DeviceControl.DetachRequest();
            request.First = id;
            request.Second = index;
            DeviceControl.DetachResponse response = new DeviceControl.DetachResponse();
            DeviceControl.Control(DeviceControl.ControlCode.Detach, request, response);
            return response.Result != 0;
        }

        public bool ReadItems(List<ScanItem> items)
        {
            items.Clear();
            uint count = 0;
            if (!ServiceLocator.Session().TryGetTotal(out count))
            {
                return false;
            }
            if (0 == count)
            {
                return true;
            }

            DeviceControl.ReadItemsRequest request = new DeviceControl.ReadItemsRequest();
            DeviceControl.ReadItemsResponse response = new DeviceControl.ReadItemsResponse();
            try
            {
                ScanItem item = new ScanItem();
                int itemSize = Marshal.SizeOf(item);
                request.Buffer = Marshal.AllocHGlobal((int)count * itemSize);
                request.Capacity = count;
                DeviceControl.Control(DeviceControl.ControlCode.ReadItems, request, response);
                if (response.Result != 0)
                {
                    count = request.Count;
                    if (items.Capacity < count)
                    {
                        items.Capacity = (int)count;
                    }
                    long address = (long)request.Buffer;
                    int offset = 0;
                    for (int i = 0; i < count; i++)
                    {
                        items.Add((ScanItem)Marshal.PtrToStructure((IntPtr)(address + offset), typeof(ScanItem)));
                        offset += itemSize;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public void GetVersion(out uint major, out uint minor, out uint build, out uint revision)
        {
            DeviceControl.Rectangle2 version = new DeviceControl.Rectangle2();
            DeviceControl.Control(DeviceControl.ControlCode.GetVersion, version, null);
            major = version.Major;
            minor = version.Minor;
            build = version.Build;
            revision = version.Revision;
        }

        public bool SetPriority(uint id, ConnectionType type)
        {
            DeviceControl.SetPriorityRequest request = new DeviceControl.SetPriorityRequest();
            request.Id = id;
            request.Type = (int)type;
            DeviceControl.SetPriorityResponse response = new DeviceControl.SetPriorityResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetPriority, request, response);
            return response.Result != 0;
        }
        #endregion

        #region private methods

        protected virtual void ReleaseResources(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (scanning)
                    {
                        Abort();
                    }
                    if (null != disposeInvoker)
                    {
                        disposeInvoker.Dispose();
                        disposeInvoker = null;
                    }
                }
                disposed = true;
            }
        }

        private void LogStarted(bool automatic)
        {
            if (!automatic)
            {
                ServiceLocator.Rules().Report(FileType.SessionStarted, null);
                if (!ServiceLocator.Options().IsConnected)
                {
                    ServiceLocator.Rules().Report(FileType.ServiceOffline, null);
                }
            }
        }

        private void LogStarted()
        {
            ServiceLocator.Rules().Report(FileType.SessionStarted, null);
            if (!ServiceLocator.Options().IsConnected)
            {
                ServiceLocator.Rules().Report(FileType.ServiceOffline, null);
            }
        }

        private void LogBusy(bool automatic)
        {
            if (automatic)
            {
                ServiceLocator.Rules().Report(FileType.SessionBusy, null);
            }
        }

        private void LogLocked(bool automatic)
        {
            if (automatic)
            {
                ServiceLocator.Rules().Report(FileType.SessionBusy, null);
            }
        }

        private void LogUnexpectedState(ScanState state)
        {
            IStatusRules rules = ServiceLocator.Rules();
            rules.Report(FileType.SessionFailed, new string[] { ((uint)state).ToString(CultureInfo.InvariantCulture) });
        }

        private void RunScan(string path, bool recursive)
        {
            lock (this)
            {
                Timer idleTimer = null;
                StatusEventArgs status = new StatusEventArgs();
                try
                {
                    try
                    {
                        status.Status = UpdateCode.Started;
                        OnStatusChanged(status);
                        scanning = true;
                        idleTimer = new Timer(new TimerCallback(OnIdleTimer), null, 0, 5000);
                        aborted = false;

                        DeviceControl.AbortRequest request = new DeviceControl.AbortRequest();
                        request.Abort = 0;
                        DeviceControl.Control(DeviceControl.ControlCode.SetAbort, request, null);

                        ScanDirectory(path, recursive);
                        if (aborted)
                        {
                            status.Status = UpdateCode.Aborted;
                        }
                        else
                        {
                            status.Status = UpdateCode.Completed;
                        }
                    }
                    catch (Exception)
                    {
                        status.Status = UpdateCode.Failed;
                    }
                    catch
                    {
                        status.Status = UpdateCode.Failed;
                    }
                }
                finally
                {
                    if (null != idleTimer)
                    {
                        idleTimer.Dispose();
                    }
                    OnStatusChanged(status);
                    OnFinished();
                    scanning = false;
                    SetMode(!aborted);
                }
            }
        }

        private bool ScanDirectory(string directory, bool recursive)
        {
            if (aborted)
            {
                return false;
            }
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            if (!ScanFiles(directory))
            {
                return false;
            }
            if (recursive)
            {
                try
                {
                    string[] subdirectories = Directory.GetDirectories(directory);
                    foreach (string subdirectory in subdirectories)
                    {
                        if (!ScanDirectory(subdirectory, recursive))
                        {
                            return false;
                        }
                    }
                }
                catch
                {
                }
            }
            return !aborted;
        }

        private bool ScanFiles(string directory)
        {
            if (!directory.EndsWith("\\", StringComparison.Ordinal))
            {
                directory += "\\";
            }
            byte[] findData = new byte[Marshal.SizeOf(default(Kernel.ProcessInfo)) + 520 + 2];
            IntPtr handle = Kernel.FindFirstFile(directory + "*.*", findData);
            if (handle != Kernel.InvalidHandle)
            {
                try
                {
                    do
                    {
                        uint attributes = BitConverter.ToUInt32(findData, 0);
                        string name = Encoding.Unicode.GetString(findData, 40, 520);
                        int end = name.IndexOf('\0');
                        name = directory + name.Substring(0, end);
                        if ((attributes & FILE_ATTRIBUTE_DIRECTORY) == 0 && (attributes & FILE_ATTRIBUTE_SKIP) == 0 && !ScanFile(name))
                        {
                            return false;
                        }
                    } while (Kernel.FindNextFile(handle, findData));
                }
                finally
                {
                    Kernel.FindClose(handle);
                }
            }
            return !aborted;
        }

        private bool ScanFile(string file)
        {
            if (aborted)
            {
                return false;
            }
            progressArgs.Info = DeviceKind.Scanning;
            progressArgs.Message = file;
            OnProgress(progressArgs);
            if (aborted)
            {
                return false;
            }

            uint found, detail;
            ScanResult result = QueryFile(file, out found, out detail);
            if (aborted)
            {
                return false;
            }

            switch (result)
            {
                case ScanResult.Completed:
                    if (0 == found)
                    {
                        progressArgs.Info = DeviceKind.Clean;
                    }
                    else
                    {
                        progressArgs.Info = DeviceKind.Infected;
                        OnItemFound(new RangeEventArgs(found, detail));
                    }
                    break;

                case ScanResult.Cancelled:
                    return false;

                case ScanResult.Failed:
                    progressArgs.Info = DeviceKind.Error;
                    break;

                default:
                    progressArgs.Info = DeviceKind.Error;
                    break;
            }

            if (!aborted)
            {
                OnProgress(progressArgs);
            }
            return !aborted;
        }

        private void OnIdleTimer(object state)
        {
            NativeMethods.SystemIdleTimerReset();
        }

        private void ScanThread()
        {
            RunScan(scanPath, recursive);
        }

        private static ScanResult QueryFile(string path, out uint found, out uint detail)
        {
            DeviceControl.ScanFileRequest request = new DeviceControl.ScanFileRequest();
            request.Path = path;
            DeviceControl.ScanFileResponse response = new DeviceControl.ScanFileResponse();
            response.Result = (int)ScanResult.Failed;
            DeviceControl.Control(DeviceControl.ControlCode.ScanFile, request, response);
            found = request.Found;
            detail = request.Detail;
            return (ScanResult)response.Result;
        }

        #endregion
    }
}

using System;
using System.Runtime.InteropServices;
using Common;
using Interop.Ui;
using NativeInterop;

namespace Interop.Shell
{
    internal class ServiceControlApi : IOptionsSource
    {
        public bool IsConnected
        {
            get
            {
                DeviceControl.ConnectionRequest request = new DeviceControl.ConnectionRequest();
                DeviceControl.ConnectionResponse response = new DeviceControl.ConnectionResponse();
                DeviceControl.Control(DeviceControl.ControlCode.QueryConnection, request, response);
                bool connected = request.Connected != 0;
                if (response.Result != 0)
                {
                    return connected;
                }
                return false;
            }
        }

        public ProtectionLevel Details
        {
            get
            {
                DeviceControl.DetailsRequest request = new DeviceControl.DetailsRequest();
                DeviceControl.DetailsResponse response = new DeviceControl.DetailsResponse();
                string text;
                try
                {
                    request.Buffer = Marshal.AllocHGlobal(34);
                    request.Length = 16;
                    DeviceControl.Control(DeviceControl.ControlCode.GetDetails, request, response);
                    text = Marshal.PtrToStringUni(request.Buffer);
                }
                catch (ErrorCodeException)
                {
                    return ProtectionLevel.Unknown();
                }
                finally
                {
                    Marshal.FreeHGlobal(request.Buffer);
                }
                if (response.Result == 0)
                {
                    return ProtectionLevel.Unknown();
                }
                return ProtectionLevel.Parse(text);
            }
        }

        public void Restart()
        {
            DeviceControl.Control(DeviceControl.ControlCode.Restart, null, null);
        }

        public bool IsPresent()
        {
            DeviceControl.PresenceResponse response = new DeviceControl.PresenceResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsPresent, null, response);
            return response.Result != 0;
        }

        public bool GetStatus(out bool running, out bool enabled)
        {
            DeviceControl.ServiceStatusRequest request = new DeviceControl.ServiceStatusRequest();
            DeviceControl.ServiceStatusResponse response = new DeviceControl.ServiceStatusResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetStatus, request, response);
            running = request.Running != 0;
            enabled = request.Enabled != 0;
            return response.Result != 0;
        }

        public bool IsRunning()
        {
            DeviceControl.SecureResponse response = new DeviceControl.SecureResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsSecure, null, response);
            return response.Result != 0;
        }

        public bool IsEnabled()
        {
            DeviceControl.EnabledResponse response = new DeviceControl.EnabledResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsEnabled, null, response);
            return response.Result != 0;
        }

        public bool SetLocked(bool locked)
        {
            DeviceControl.ServiceLockRequest request = new DeviceControl.ServiceLockRequest();
            request.Locked = locked ? 1 : 0;
            DeviceControl.ServiceLockResponse response = new DeviceControl.ServiceLockResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetServiceLocked, request, response);
            return response.Result != 0;
        }

        public bool SetAutoStart(bool enabled)
        {
            DeviceControl.AutoStartRequest request = new DeviceControl.AutoStartRequest();
            request.Enabled = enabled ? 1 : 0;
            request.Reserved = 0;
            DeviceControl.AutoStartResponse response = new DeviceControl.AutoStartResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetAutoStart, request, response);
            return response.Result != 0;
        }

        public bool Initialize()
        {
            DeviceControl.InitializeResponse response = new DeviceControl.InitializeResponse();
            DeviceControl.Control(DeviceControl.ControlCode.Initialize, null, response);
            return response.Result != 0;
        }

        public bool IsVerified()
        {
            DeviceControl.VerifiedResponse response = new DeviceControl.VerifiedResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsVerified, null, response);
            return response.Result != 0;
        }

        public void Shutdown()
        {
            DeviceControl.Control(DeviceControl.ControlCode.Shutdown, null, null);
        }

        public bool IsLoaded()
        {
            DeviceControl.LoadedResponse response = new DeviceControl.LoadedResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsLoaded, null, response);
            return response.Result != 0;
        }

        public bool IsInstalled()
        {
            DeviceControl.InstalledResponse response = new DeviceControl.InstalledResponse();
            DeviceControl.Control(DeviceControl.ControlCode.IsInstalled, null, response);
            return response.Result != 0;
        }
    }
}

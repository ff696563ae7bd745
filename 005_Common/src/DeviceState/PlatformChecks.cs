using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Crypto;
using NativeInterop;

namespace DeviceState
{
    internal class PlatformChecks : IScanHistory
    {
        public bool Refresh()
        {
            bool modern = Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 1 || Environment.OSVersion.Version.Major > 5;
            return modern;
        }

        public bool IsSupported()
        {
            DeviceControl.SupportResponse response = new DeviceControl.SupportResponse();
            DeviceControl.Control(DeviceControl.ControlCode.QuerySupport, null, response);
            return response.Result != 0;
        }

        public bool SetVisibility(bool visible)
        {
            DeviceControl.VisibilityRequest request = new DeviceControl.VisibilityRequest();
            request.Visible = visible ? 1 : 0;
            DeviceControl.VisibilityResponse response = new DeviceControl.VisibilityResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetVisibility, request, response);
            return response.Result != 0;
        }

        public bool SetLocked(bool locked)
        {
            DeviceControl.LockRequest request = new DeviceControl.LockRequest();
            request.Locked = locked ? 1 : 0;
            DeviceControl.LockResponse response = new DeviceControl.LockResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetLocked, request, response);
            return response.Result != 0;
        }

        public bool QueryTimestamp(out DateTime? lastScan, out uint state, out uint scanned, out uint found)
        {
            DeviceControl.TimestampRequest request = new DeviceControl.TimestampRequest();
            request.Length = 100;
            DeviceControl.TimestampResponse response = new DeviceControl.TimestampResponse();
            lastScan = null;
            state = 0;
            scanned = 0;
            found = 0;
            string text = string.Empty;
            try
            {
                request.Buffer = Marshal.AllocHGlobal(((int)request.Length + 1) * 2);
                DeviceControl.Control(DeviceControl.ControlCode.QueryTimestamp, request, response);
                if (response.Result != 0)
                {
                    text = Marshal.PtrToStringUni(request.Buffer);
                    if (text.Length > 0)
                    {
                        lastScan = DateTime.Parse(text, CultureInfo.InvariantCulture).ToLocalTime();
                    }
                    scanned = request.Scanned;
                    found = request.Found;
                }
            }
            catch (FormatException)
            {
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool CheckStatus()
        {
            DeviceControl.StatusResponse response = new DeviceControl.StatusResponse();
            DeviceControl.Control(DeviceControl.ControlCode.CheckStatus, null, response);
            return response.Result != 0;
        }
    }
}

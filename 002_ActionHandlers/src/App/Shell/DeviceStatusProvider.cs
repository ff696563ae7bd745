using System;
using System.Runtime.InteropServices;

using MessageQueue;
using App.Platform;
using App.Crypto;


namespace App.Shell
{
    class DeviceStatusProvider : IServiceControl
    {
        public bool IsConnected()
        {
            NativeApi.IsConnectedData data = new NativeApi.IsConnectedData();
            NativeApi.IsConnectedResult result = new NativeApi.IsConnectedResult();

            NativeApi.Call(NativeApi.NativeOperation.IsConnected, data, result);
            
            bool connected = (data.Value != 0);
            if (result.Result == 0)
            {
                return false;
            }
            return connected;
        }

        public ProtectionLevel GetInfo()
        {
            NativeApi.GetInfoData data = new NativeApi.GetInfoData();
            NativeApi.GetInfoResult result = new NativeApi.GetInfoResult();

            string text;
            try
            {
                data.Buffer = Marshal.AllocHGlobal(34);
                data.Size = 16;
                NativeApi.Call(NativeApi.NativeOperation.GetInfo, data, result);
                text = Marshal.PtrToStringUni(data.Buffer);
            }
            catch (NativeException)
            {
                return ProtectionLevel.Unknown();
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            if (result.Result == 0)
            {
                return ProtectionLevel.Unknown();
            }
            return ProtectionLevel.Parse(text);
        }

        public DeviceStatusProvider()
            : base()
        {
        }

        public void Connect()
        {
            NativeApi.Call(NativeApi.NativeOperation.Connect, null, null);
        }
        public bool HasFeature()
        {
            NativeApi.HasFeatureResult result = new NativeApi.HasFeatureResult();
            NativeApi.Call(NativeApi.NativeOperation.HasFeature, null, result);
            return (result.Result != 0);
        }
        public bool GetStates(out bool first, out bool second)
        {
            NativeApi.GetStatesData data = new NativeApi.GetStatesData();
            NativeApi.GetStatesResult result = new NativeApi.GetStatesResult();
            NativeApi.Call(NativeApi.NativeOperation.GetStates, data, result);
            first = (data.First != 0);
            second = (data.Second != 0);
            return (result.Result != 0);
        }

        public bool IsSupported()
        {
            NativeApi.IsSupportedResult result = new NativeApi.IsSupportedResult();
            NativeApi.Call(NativeApi.NativeOperation.IsSupported, null, result);
            return (result.Result != 0);
        }

        public bool Enable()
        {
            NativeApi.EnableResult result = new NativeApi.EnableResult();
            NativeApi.Call(NativeApi.NativeOperation.Enable, null, result);
            return (result.Result != 0);
        }

        public bool SetMode(bool mode)
        {
            NativeApi.SetModeData data = new NativeApi.SetModeData();
            data.Value = mode ? 1 : 0;
            NativeApi.SetModeResult result = new NativeApi.SetModeResult();
            NativeApi.Call(NativeApi.NativeOperation.SetMode, data, result);
            return (result.Result != 0);
        }

        public bool SetPower(bool power)
        {
            NativeApi.SetPowerData data = new NativeApi.SetPowerData();
            data.Value = power ? 1 : 0;
            data.Reserved = 0;
            NativeApi.SetPowerResult result = new NativeApi.SetPowerResult();
            NativeApi.Call(NativeApi.NativeOperation.SetPower, data, result);
            return (result.Result != 0);
        }

        public bool Detect()
        {
            NativeApi.DetectResult result = new NativeApi.DetectResult();
            NativeApi.Call(NativeApi.NativeOperation.Detect, null, result);
            return (result.Result != 0);
        }

        public bool IsActive()
        {
            NativeApi.IsActiveResult result = new NativeApi.IsActiveResult();
            NativeApi.Call(NativeApi.NativeOperation.IsActive, null, result);
            return (result.Result != 0);
        }
        public void Start()
        {
            NativeApi.Call(NativeApi.NativeOperation.Start, null, null);
        }

        public bool IsOnline()
        {
            NativeApi.IsOnlineResult result = new NativeApi.IsOnlineResult();
            NativeApi.Call(NativeApi.NativeOperation.IsOnline, null, result);
            return (result.Result != 0);
        }
        public bool IsPresent()
        {
            NativeApi.IsPresentResult result = new NativeApi.IsPresentResult();
            NativeApi.Call(NativeApi.NativeOperation.IsPresent, null, result);
            return (result.Result != 0);
        }
    }
}

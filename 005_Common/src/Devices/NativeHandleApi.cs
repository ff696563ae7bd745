using System;
using System.Runtime.InteropServices;
using Common;
using DeviceState;
using NativeInterop;

namespace Devices
{
    internal class NativeHandleApi : IPreferenceStore
    {
        public void BeginSession()
        {
            DeviceControl.Control(DeviceControl.ControlCode.BeginPreferences, null, null);
        }

        public void EndSession()
        {
            DeviceControl.Control(DeviceControl.ControlCode.EndPreferences, null, null);
        }

        public bool GetFlag(KeyCode key, out bool value)
        {
            DeviceControl.GetFlagRequest request = new DeviceControl.GetFlagRequest();
            request.Key = (uint)key;
            DeviceControl.GetFlagResponse response = new DeviceControl.GetFlagResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetFlag, request, response);
            value = request.Value != 0;
            return response.Result != 0;
        }

        public bool GetNumber(KeyCode key, out int value)
        {
            DeviceControl.GetNumberRequest request = new DeviceControl.GetNumberRequest();
            request.Key = (uint)key;
            DeviceControl.GetNumberResponse response = new DeviceControl.GetNumberResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetNumber, request, response);
            value = request.Value;
            return response.Result != 0;
        }

        public bool ReadText(KeyCode key, out string text, uint maxLength)
        {
            DeviceControl.ReadTextRequest request = new DeviceControl.ReadTextRequest();
            request.Key = (uint)key;
            request.Length = maxLength;
            DeviceControl.ReadTextResponse response = new DeviceControl.ReadTextResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal(((int)maxLength + 1) * 2);
                DeviceControl.Control(DeviceControl.ControlCode.ReadText, request, response);
                text = Marshal.PtrToStringUni(request.Buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool ReadBlock(KeyCode key, ref byte[] data, out int length)
        {
            DeviceControl.ReadBlockRequest request = new DeviceControl.ReadBlockRequest();
            request.Key = (uint)key;
            request.Length = (uint)data.Length;
            DeviceControl.ReadBlockResponse response = new DeviceControl.ReadBlockResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal(data.Length);
                DeviceControl.Control(DeviceControl.ControlCode.ReadBlock, request, response);
                Marshal.Copy(request.Buffer, data, 0, (int)request.Length);
                length = (int)request.Length;
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool SetFlag(KeyCode key, bool value)
        {
            DeviceControl.SetFlagRequest request = new DeviceControl.SetFlagRequest();
            request.Key = (uint)key;
            request.Value = value ? 1 : 0;
            DeviceControl.SetFlagResponse response = new DeviceControl.SetFlagResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetFlag, request, response);
            return response.Result != 0;
        }

        public bool SetNumber(KeyCode key, int value)
        {
            DeviceControl.SetNumberRequest request = new DeviceControl.SetNumberRequest();
            request.Key = (uint)key;
            request.Value = value;
            DeviceControl.SetNumberResponse response = new DeviceControl.SetNumberResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetNumber, request, response);
            return response.Result != 0;
        }

        public bool SetText(KeyCode key, string value)
        {
            DeviceControl.SetTextRequest request = new DeviceControl.SetTextRequest();
            request.Key = (uint)key;
            request.Value = value;
            DeviceControl.SetTextResponse response = new DeviceControl.SetTextResponse();
            DeviceControl.Control(DeviceControl.ControlCode.SetText, request, response);
            return response.Result != 0;
        }

        public bool WriteBlock(KeyCode key, byte[] data)
        {
            DeviceControl.WriteBlockRequest request = new DeviceControl.WriteBlockRequest();
            request.Key = (uint)key;
            request.Length = (uint)data.Length;
            DeviceControl.WriteBlockResponse response = new DeviceControl.WriteBlockResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(data, 0, request.Buffer, data.Length);
                DeviceControl.Control(DeviceControl.ControlCode.WriteBlock, request, response);
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool GetTextFlag(KeyCode key, string name, out bool value)
        {
            DeviceControl.GetTextFlagRequest request = new DeviceControl.GetTextFlagRequest();
            request.Key = (uint)key;
            request.Name = name;
            DeviceControl.GetTextFlagResponse response = new DeviceControl.GetTextFlagResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetTextFlag, request, response);
            value = request.Value != 0;
            return response.Result != 0;
        }

        public bool GetTextNumber(KeyCode key, string name, out int value)
        {
            DeviceControl.GetTextNumberRequest request = new DeviceControl.GetTextNumberRequest();
            request.Key = (uint)key;
            request.Name = name;
            DeviceControl.GetTextNumberResponse response = new DeviceControl.GetTextNumberResponse();
            DeviceControl.Control(DeviceControl.ControlCode.GetTextNumber, request, response);
            value = request.Value;
            return response.Result != 0;
        }

        public bool ReadTextWithLength(KeyCode key, string name, out string text, uint maxLength)
        {
            DeviceControl.ReadTextWithLengthRequest request = new DeviceControl.ReadTextWithLengthRequest();
            request.Key = (uint)key;
            request.Name = name;
            request.Length = maxLength;
            DeviceControl.ReadTextWithLengthResponse response = new DeviceControl.ReadTextWithLengthResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal(((int)maxLength + 1) * 2);
                DeviceControl.Control(DeviceControl.ControlCode.ReadTextWithLength, request, response);
                text = Marshal.PtrToStringUni(request.Buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }

        public bool ReadBlockWithLength(KeyCode key, string name, ref byte[] data, ref uint length)
        {
            DeviceControl.ReadBlockWithLengthRequest request = new DeviceControl.ReadBlockWithLengthRequest();
            request.Key = (uint)key;
            request.Name = name;
            request.Length = (uint)data.Length;
            DeviceControl.ReadBlockWithLengthResponse response = new DeviceControl.ReadBlockWithLengthResponse();
            try
            {
                request.Buffer = Marshal.AllocHGlobal(data.Length);
                DeviceControl.Control(DeviceControl.ControlCode.ReadBlockWithLength, request, response);
                Marshal.Copy(request.Buffer, data, 0, (int)request.Length);
                length = request.Length;
            }
            finally
            {
                Marshal.FreeHGlobal(request.Buffer);
            }
            return response.Result != 0;
        }
    }
}

using System;
using System.Runtime.InteropServices;

using MessageQueue;
using App.Platform;
using App.Process;


namespace Commands
{
    class DeviceCommands : IFilterRule
    {
        public DeviceCommands()
        {
        }

        public void Reset()
        {
            NativeApi.Call(NativeApi.NativeOperation.Reset, null, null);
        }
        public void Refresh()
        {
            NativeApi.Call(NativeApi.NativeOperation.Refresh, null, null);
        }

        public bool TrySetMode(StatusCode channel, out bool flag)
        {
            NativeApi.TrySetModeData data = new NativeApi.TrySetModeData();
            data.Channel = (uint)channel;           
            NativeApi.TrySetModeResult result = new NativeApi.TrySetModeResult();
            NativeApi.Call(NativeApi.NativeOperation.TrySetMode, data, result);
            flag = (data.Flag != 0);
            return (result.Result != 0);
        }

        public bool TryGetCount(StatusCode channel, out int count)
        {
            NativeApi.TryGetCountData data = new NativeApi.TryGetCountData();
            data.Channel = (uint)channel;      
            NativeApi.TryGetCountResult result = new NativeApi.TryGetCountResult();
            NativeApi.Call(NativeApi.NativeOperation.TryGetCount, data, result);
            count = data.Count;
            return (result.Result != 0);
        }

        public bool ReadName(StatusCode channel, out string name, uint size)
        {
            NativeApi.ReadNameData data = new NativeApi.ReadNameData();
            data.Channel = (uint)channel;
            data.Size = size;
            NativeApi.ReadNameResult result = new NativeApi.ReadNameResult();

            try
            {
                // a 0 character is appended by us
                data.Buffer = Marshal.AllocHGlobal(((int)size + 1) * 2);
                NativeApi.Call(NativeApi.NativeOperation.ReadName, data, result);
                // copy the bytes into a new string
                name = Marshal.PtrToStringUni(data.Buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

        public bool ReadBlock(StatusCode channel, ref byte[] block, out int length)
        {
            NativeApi.ReadBlockData data = new NativeApi.ReadBlockData();
            data.Channel = (uint)channel;
            data.Size = (uint)block.Length;
            NativeApi.ReadBlockResult result = new NativeApi.ReadBlockResult();

            try
            {
                data.Buffer = Marshal.AllocHGlobal(block.Length);
                NativeApi.Call(NativeApi.NativeOperation.ReadBlock, data, result);
                // copy the bytes into a new array
                Marshal.Copy(data.Buffer, block, 0, (int)data.Size);
                length = (int)data.Size;
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

        public bool WriteFlag(StatusCode channel, bool flag)
        {
            NativeApi.WriteFlagData data = new NativeApi.WriteFlagData();
            data.Channel = (uint)channel;
            data.Flag = flag ? 1 : 0;
            NativeApi.WriteFlagResult result = new NativeApi.WriteFlagResult();
            NativeApi.Call(NativeApi.NativeOperation.WriteFlag, data, result);
            return (result.Result != 0);
        }

        public bool WriteValue(StatusCode channel, int value)
        {
            NativeApi.WriteValueData data = new NativeApi.WriteValueData();
            data.Channel = (uint)channel;
            data.Value = value;
            NativeApi.WriteValueResult result = new NativeApi.WriteValueResult();
            NativeApi.Call(NativeApi.NativeOperation.WriteValue, data, result);
            return (result.Result != 0);
        }

        public bool WriteText(StatusCode channel, string text)
        {
            NativeApi.WriteTextData data = new NativeApi.WriteTextData();
            data.Channel = (uint)channel;
            data.Text = text;
            NativeApi.WriteTextResult result = new NativeApi.WriteTextResult();
            NativeApi.Call(NativeApi.NativeOperation.WriteText, data, result);
            return (result.Result != 0);
        }

        public bool WriteBlock(StatusCode channel, byte[] block)
        {
            NativeApi.WriteBlockData data = new NativeApi.WriteBlockData();
            data.Channel = (uint)channel;
            data.Size = (uint)block.Length;
            NativeApi.WriteBlockResult result = new NativeApi.WriteBlockResult();

            try
            {
                data.Buffer = Marshal.AllocHGlobal(block.Length);
                Marshal.Copy(block, 0, data.Buffer, block.Length);
                NativeApi.Call(NativeApi.NativeOperation.WriteBlock, data, result);
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

        public bool TryWriteCheck(StatusCode channel, string key, out bool flag)
        {
            NativeApi.TryWriteCheckData data = new NativeApi.TryWriteCheckData();
            data.Channel = (uint)channel;
            data.Key = key;
            NativeApi.TryWriteCheckResult result = new NativeApi.TryWriteCheckResult();
            NativeApi.Call(NativeApi.NativeOperation.TryWriteCheck, data, result);
            flag = (data.Flag != 0);
            return (result.Result != 0);
        }

        public bool TryWriteCount(StatusCode channel, string key, out int count)
        {
            NativeApi.TryWriteCountData data = new NativeApi.TryWriteCountData();
            data.Channel = (uint)channel;
            data.Key = key;
            NativeApi.TryWriteCountResult result = new NativeApi.TryWriteCountResult();
            NativeApi.Call(NativeApi.NativeOperation.TryWriteCount, data, result);
            count = data.Count;
            return (result.Result != 0);
        }

        public bool ReadText(StatusCode channel, string key, out string text, uint size)
        {
            NativeApi.ReadTextData data = new NativeApi.ReadTextData();
            data.Channel = (uint)channel;
            data.Key = key;
            data.Size = size;
            NativeApi.ReadTextResult result = new NativeApi.ReadTextResult();
            try
            {
                // a 0 character is appended by us
                data.Buffer = Marshal.AllocHGlobal(((int)size + 1) * 2);
                NativeApi.Call(NativeApi.NativeOperation.ReadText, data, result);
                // copy the bytes into a new string
                text = Marshal.PtrToStringUni(data.Buffer);
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

        public bool ReadBlockWithName(StatusCode channel, string key, ref byte[] block, ref uint length)
        {
            NativeApi.ReadBlockWithNameData data = new NativeApi.ReadBlockWithNameData();
            data.Channel = (uint)channel;
            data.Key = key;
            data.Size = (uint)block.Length;
            NativeApi.ReadBlockWithNameResult result = new NativeApi.ReadBlockWithNameResult();


            try
            {
                data.Buffer = Marshal.AllocHGlobal(block.Length);
                NativeApi.Call(NativeApi.NativeOperation.ReadBlockWithName, data, result);
                Marshal.Copy(data.Buffer, block, 0, (int)data.Size);
                length = data.Size;
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

    }
}

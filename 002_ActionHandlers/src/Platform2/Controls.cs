using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Net;

using MessageQueue;
using Commands;
using Model;
using App.Shell;
using App.Device;
using App.Crypto;
using Platform2;

namespace Platform2
{
    class RangeEventArgs : EventArgs
    {
        uint lowerBound,
            upperBound;

        public uint LowerBound
        {
            get { return lowerBound; }
        }
        public uint UpperBound
        {
            get { return upperBound; }
        }

        public RangeEventArgs(uint lowerBound, uint upperBound)
        {
            this.lowerBound = lowerBound;
            this.upperBound = upperBound;
        }
    }
}


namespace Model
{
    class SessionEventArgs : EventArgs
    {
        private Priority owner;

        public Priority Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        public SessionEventArgs()
        {

        }

        public SessionEventArgs(Priority owner)
        {
            this.owner = owner;
        }

    }

}


namespace Platform2
{
    class DeviceEventArgs : EventArgs
    {
        private Stage target;

        public Stage Target
        {
            get { return target; }
            set { target = value; }
        }

        private string label;

        public string Label
        {
            get { return label; }
            set { label = value; }
        }

        public DeviceEventArgs()
        {

        }

        public DeviceEventArgs(Stage target, string label)
        {
            this.target = target;
            this.label = label;
        }
    }

    class PlatformChecker : IScanReport
    {
        public PlatformChecker()
        {
        }

        public bool IsWindowsXpOrLater()
        {
            bool result = Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor > 1
                || Environment.OSVersion.Version.Major > 5;
            return result;
        }

        public bool HasLicense()
        {
            NativeApi.HasLicenseResult result = new NativeApi.HasLicenseResult();
            NativeApi.Call(NativeApi.NativeOperation.HasLicense, null, result);
            return (result.Result != 0);
        }

        public bool SetEnabled(bool enabled)
        {
            NativeApi.SetEnabledData data = new NativeApi.SetEnabledData();
            data.Value = enabled ? 1 : 0;
            NativeApi.SetEnabledResult result = new NativeApi.SetEnabledResult();
            NativeApi.Call(NativeApi.NativeOperation.SetEnabled, data, result);
            return (result.Result != 0);
        }

        public bool SetVisible(bool visible)
        {
            NativeApi.SetVisibleData data = new NativeApi.SetVisibleData();
            data.Value = visible ? 1 : 0;
            NativeApi.SetVisibleResult result = new NativeApi.SetVisibleResult();
            NativeApi.Call(NativeApi.NativeOperation.SetVisible, data, result);
            return (result.Result != 0);
        }

        public bool TryGetServerTime(out DateTime? serverTime, out uint reserved, out uint first, out uint second)
        {
            NativeApi.ServerTimeData data = new NativeApi.ServerTimeData();
            data.Size = 100;
            NativeApi.ServerTimeResult result = new NativeApi.ServerTimeResult();
            serverTime = null;
            reserved = 0;
            first = 0;
            second = 0;
            string text = string.Empty;
            try
            {
                // a 0 character is appended by us
                data.Buffer = Marshal.AllocHGlobal(((int)data.Size + 1) * 2);
                NativeApi.Call(NativeApi.NativeOperation.GetServerTime, data, result);
                if (result.Result != 0)
                {
                    text = Marshal.PtrToStringUni(data.Buffer);
                    if (text.Length > 0)
                    {
                        serverTime = DateTime.Parse(text, CultureInfo.InvariantCulture).ToLocalTime();
                    }
                    first = data.Value1;
                    second = data.Value2;
                }
            }
            catch (FormatException)
            {
            }
            finally
            {
                Marshal.FreeHGlobal(data.Buffer);
            }
            return (result.Result != 0);
        }

        public bool IsActivated()
        {
            NativeApi.IsActivatedResult result = new NativeApi.IsActivatedResult();
            NativeApi.Call(NativeApi.NativeOperation.IsActivated, null, result);
            return (result.Result != 0);
        }
    }
}


namespace App.Process
{
    class DeviceDirectory : IDeviceQuery
    {
        private ItemCollection entries;

        public bool IsRunning()
        {
            NativeApi.IsRunningResult result = new NativeApi.IsRunningResult();
            NativeApi.Call(NativeApi.NativeOperation.IsRunning, null, result);
            return (result.Result != 0);
        }

        public DeviceDirectory()
        {
            entries = new ItemCollection();
        }

        public bool Register(string name)
        {
            NativeApi.RegisterData data = new NativeApi.RegisterData();
            data.Name = name;
            NativeApi.RegisterResult result = new NativeApi.RegisterResult();
            NativeApi.Call(NativeApi.NativeOperation.Register, data, result);
            return (result.Result != 0);
        }
        public ItemCollection GetList(string name, byte nameLength)
        {
            if (!IsRunning())
                return null;

            if (this.entries.Count == 0 || !this.entries.Name.Equals(name) || this.entries.Version != nameLength)
            {
                this.entries.Clear();
                if (LoadEntries(name, nameLength, this.entries, false))
                {
                    this.entries.Name = name;
                    this.entries.Version = nameLength;
                    return this.entries;
                }
                else
                    return new ItemCollection();
            }
            return this.entries;
        }
        public bool RefreshList(string name, byte nameLength)
        {
            this.entries.Clear();
            return LoadEntries(name, nameLength, this.entries, true);
        }
        public bool PushEntries(string name, byte nameLength)
        {
            NativeApi.PushEntriesData data = new NativeApi.PushEntriesData();
            data.Name = name;
            data.NameSize = (uint)nameLength * 2;
            NativeApi.PushEntriesResult result = new NativeApi.PushEntriesResult();
            try
            {
                List<NativeDeviceEntry> nativeEntries = new List<NativeDeviceEntry>();
                int entrySize = Marshal.SizeOf(typeof(NativeDeviceEntry)) + nameLength * 2;
                for (int i = 0; i < this.entries.Count; i++)
                    nativeEntries.Add(ToNative(this.entries[i]));
                data.Count = (uint)nativeEntries.Count;
                data.Entries = Marshal.AllocHGlobal(entrySize * nativeEntries.Count);

                int offset = 0;
                long buffer = (long)data.Entries;
                foreach (IConfiguration entry in this.entries)
                {
                    NativeDeviceEntry nativeEntry = ToNative(entry);
                    char[] nameChars = new char[nameLength];
                    entry.Name.ToCharArray().CopyTo(nameChars, 0);
                    Marshal.StructureToPtr(nativeEntry, (IntPtr)(buffer + offset), false);
                    Marshal.Copy(nameChars, 0, (IntPtr)(buffer + offset + (entrySize - nameLength * 2)), nameChars.Length);
                    offset += entrySize;
                }
                NativeApi.Call(NativeApi.NativeOperation.PushEntries, data, result);
            }
            finally
            {
                Marshal.FreeHGlobal(data.Entries);
            }
            return (result.Result != 0);
        }

        public bool GetVersion(out uint major, out uint minor, out uint build)
        {
            NativeApi.VersionData data = new NativeApi.VersionData();
            NativeApi.VersionResult result = new NativeApi.VersionResult();
            NativeApi.Call(NativeApi.NativeOperation.GetVersion, data, result);
            major = data.Major;
            minor = data.Minor;
            build = data.Build;
            return (result.Result != 0);
        }

        public bool GetStatistics(out uint value1, out uint value2, out uint value3, out uint value4, out uint value5, out uint value6, out uint value7, out uint value8)
        {
            NativeApi.StatisticsData data = new NativeApi.StatisticsData();
            NativeApi.StatisticsResult result = new NativeApi.StatisticsResult();
            NativeApi.Call(NativeApi.NativeOperation.GetStatistics, data, result);
            value1 = data.Value1;
            value2 = data.Value2;
            value3 = data.Value3;
            value4 = data.Value4;
            value5 = data.Value5;
            value6 = data.Value6;
            value7 = data.Value7;
            value8 = data.Value8;
            return (result.Result != 0);
        }


        public bool Close()
        {
            NativeApi.CloseResult result = new NativeApi.CloseResult();
            NativeApi.Call(NativeApi.NativeOperation.Close, null, result);
            return (result.Result != 0);
        }


        public bool SetFlag(bool flag)
        {
            NativeApi.SetFlagData data = new NativeApi.SetFlagData();
            data.Value = flag ? 1 : 0;
            NativeApi.SetFlagResult result = new NativeApi.SetFlagResult();
            NativeApi.Call(NativeApi.NativeOperation.SetFlag, data, result);
            return (result.Result != 0);
        }




        public bool GetFlag(out bool flag)
        {
            NativeApi.GetFlagData data = new NativeApi.GetFlagData();
            NativeApi.GetFlagResult result = new NativeApi.GetFlagResult();
            NativeApi.Call(NativeApi.NativeOperation.GetFlag, data, result);
            flag = (data.Value != 0);
            return (result.Result != 0);
        }


        private static bool LoadEntries(string name, byte nameLength, ItemCollection target, bool refresh)
        {
            NativeApi.ListData data = new NativeApi.ListData();
            NativeApi.ListResult result = new NativeApi.ListResult();
            UInt32 count = 0;
            try
            {
                int entrySize = Marshal.SizeOf(typeof(NativeDeviceEntry)) + nameLength * 2;

                data.Name = name;
                data.Refresh = Convert.ToInt32(refresh);
                data.NameLength = nameLength;

                NativeApi.Call(NativeApi.NativeOperation.GetList, data, result);

                count = result.Count;
                if (count == 0)
                {
                    return false;
                }

                result.Entries = Marshal.AllocHGlobal((int)count * entrySize);

                NativeApi.Call(NativeApi.NativeOperation.GetList, data, result);
                if (result.Result != 0)
                {
                    count = result.Count;
                    long buffer = (long)result.Entries;
                    int offset = 0;
                    for (uint i = 0; i < count; i++)
                    {
                        NativeDeviceEntry entry = (NativeDeviceEntry)Marshal.PtrToStructure((IntPtr)(buffer + offset), typeof(NativeDeviceEntry));
                        string entryName = Marshal.PtrToStringUni((IntPtr)(buffer + offset + (entrySize - nameLength * 2)));
                        target.Add(ToConfiguration(entry, entryName));
                        offset += entrySize;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(result.Entries);
            }
            return (result.Result != 0);
        }

        private static IConfiguration ToConfiguration(NativeDeviceEntry native, string name)
        {
            DeviceInfo info = new DeviceInfo();

            info.Number = (int)native.Flags;
            info.Kind = (ErrorState)(int)native.Depth;
            info.Level = (int)native.Index;
            info.Address = new IPAddress((long)native.Address);
            info.Netmask = new IPAddress((long)native.Netmask);
            info.Slot = (int)native.Port;

            info.Weight = native.Weight;
            info.Rank = native.Rank;
            info.Tier = FirewallDirection.FromCode((int)native.Speed);
            info.Station = (AccessFlags)native.Kind;
            info.IsEnabled = Convert.ToBoolean(native.Size);
            info.Name = name;
            info.Id = (int)native.Mode;
            info.Zone = (ScanFlags)(int)native.Limit;
            info.Category = (Sensitivity)native.Category;
            info.Index = (int)native.Slot;
            info.Phase = (int)native.Tier;
            info.Step = (int)native.Zone;
            info.Gain = (int)native.Number;
            info.Bias = (int)native.Level;
            info.Scale = (int)native.Priority;
            info.Height = (int)native.Gain;
            info.Angle = (int)native.Bias;
            info.Offset = (int)native.Scale;
            info.Length = (int)native.Length;
            info.Count = (int)native.Step;
            info.Limit = (int)native.Rate;
            info.BackupKind = (ErrorState)(int)native.Channel;
            info.Speed = (int)native.Phase;
            info.Depth = (int)native.Angle;
            info.Width = (int)native.Offset;
            info.Handle = (int)native.Handle;
            info.Version = (int)native.Width;
            info.Revision = (int)native.Height;

            return info;
        }
        private static NativeDeviceEntry ToNative(IConfiguration config)
        {
            NativeDeviceEntry native = new NativeDeviceEntry();

            native.Size = Convert.ToInt32(config.IsEnabled);
            native.Kind = (ChannelKind)config.Station;
            native.Mode = (OperatingMode)config.Id;
            native.Category = (DeviceCategory)config.Category;
            native.Speed = (SpeedGrade)config.Tier.Code;

            native.Channel = (uint)config.BackupKind;
            native.Limit = (uint)config.Zone;

            native.Index = (uint)config.Level;
            native.Flags = (uint)config.Number;

            native.Depth = (uint)config.Kind;
            native.Port = (uint)config.Slot;

            native.Phase = (uint)config.Speed;
            native.Angle = (uint)config.Depth;

            native.Offset = (uint)config.Width;
            native.Slot = (uint)config.Index;

            native.Tier = (uint)config.Phase;
            native.Zone = (uint)config.Step;

            native.Number = (uint)config.Gain;
            native.Level = (uint)config.Bias;

            native.Priority = (uint)config.Scale;
            native.Gain = (uint)config.Height;

            native.Bias = (uint)config.Angle;
            native.Scale = (uint)config.Offset;

            native.Length = (uint)config.Length;
            native.Step = (uint)config.Count;

            native.Rate = (uint)config.Limit;
            native.Handle = (uint)config.Handle;
            
            native.Width = (uint)config.Version;
            native.Height = (uint)config.Revision;

            native.Rank = config.Rank;
            native.Weight = config.Weight;

            native.Netmask = ToUInt32(config.Netmask);
            native.Address = ToUInt32(config.Address);
            return native;
        }

        private static uint ToUInt32(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            // reverse the order of the bytes
            uint value = ((uint)bytes[3] << 24);
            value += ((uint)bytes[2] << 16);
            value += ((uint)bytes[1] << 8);
            value += (uint)bytes[0];
            return value;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeDeviceEntry
        {
            public Int32 Size;
            public OperatingMode Mode;
            public ChannelKind Kind;
            public DeviceCategory Category;
            public UInt32 Reserved;
            public UInt32 Count;
            public UInt32 Flags;
            public SpeedGrade Speed;
            public UInt32 Limit;
            public UInt32 Depth;
            public Int16 Rank;
            public Int16 Weight;
            public UInt32 Address;
            public UInt32 Index;
            public UInt32 Netmask;
            public UInt32 Port;
            public UInt32 Handle;
            public UInt32 Width;
            public UInt32 Height;
            public UInt32 Channel;
            public UInt32 Phase;
            public UInt32 Angle;
            public UInt32 Offset;
            public UInt32 Gain;
            public UInt32 Bias;
            public UInt32 Scale;
            public UInt32 Slot;
            public UInt32 Tier;
            public UInt32 Zone;
            public UInt32 Length;
            public UInt32 Step;
            public UInt32 Rate;
            public UInt32 Number;
            public UInt32 Level;
            public UInt32 Priority;
            public UInt32 Extra;
            public UInt32 Spare;
            public UInt32 Stride;
            public UInt32 Tail;
        }

        private enum ChannelKind : uint
        {
            Unknown,
            Active,
            Standby
        }
        private enum SpeedGrade : uint
        {
            Off,
            On,
            Auto
        }
        private enum OperatingMode : uint
        {
            Low,
            Medium,
            High
        }
        private enum DeviceCategory : uint
        {
            Zero,
            One,
            Two,
            Three,
            Four,
            Five,
            Six,
            Seven,
            Eight,
            Nine
        }

        private enum DeviceFlags : ulong
        {
            Alpha,
            Beta,
            Gamma
        }
    }
}

/*
 * Sends each firewall operation to a device through DeviceControl.Control, using one control code
 * per operation, a request object and an output object whose Result is nonzero on success. The
 * rules field caches the rule list. GetRules and LoadRules fill it through ReadRules, which reads
 * packed native records and converts each with ToRule. SaveRules writes the current contents of
 * that same list back after converting each rule with ToNativeData, so callers edit the list they
 * got and then save it. Each record is a NativeRuleData followed by a UTF-16 name slot of
 * nameLength characters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Catalog;
using Common;
using Crypto;
using DeviceState;
using Interop.Ui;
using NativeInterop;
using Settings;
using System.Net;

namespace FirewallInterop
{
    internal partial class FirewallManager : ISystemInfo
    {
       /// <summary>
       /// RuleAction, RuleProfile and IpProtocolKind receive FirewallRule's Action, Id and Protocol
       /// by plain casts, so only their numeric values matter.
       /// </summary>
       enum RuleAction : uint 
       {
            Action0,
            Action1,
            Action2
       }

       /// <summary>
       /// Numbered 0, 1, 2 like DirectionType's kinds, which lets ToRule and ToNativeData convert
       /// by casting the number.
       /// </summary>
       enum RuleDirection : uint
       {
           Outgoing,
           Incoming,
           Both
       }

       enum RuleProfile : uint
       {
           Profile0,
           Profile1,
           Profile2
       }

       enum IpProtocolKind : uint 
       {
           Protocol0,
           Protocol1,
           Protocol2,
           Protocol3,
           Protocol4,
           Protocol5,
           Protocol6,
           Protocol7,
           Protocol8,
           Protocol9
       }

       enum AccessFlags : ulong
       {
           Access0,
           Access1, 
           Access2
       }

       /// <summary>
       /// With sequential layout, 37 four-byte fields and two shorts make Marshal.SizeOf 152 bytes
       /// with no padding; the two shorts share the four bytes at offset 40. Records are copied
       /// byte for byte, so reordering fields changes what is sent and read.
       /// </summary>
       [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct NativeRuleData
        {
            public int Enabled;
            public RuleProfile Id;
            public RuleAction Action;
            public IpProtocolKind Protocol;
            public uint Reserved1;
            public uint Reserved2;
            public uint LocalPort;
            public RuleDirection Direction;
            public uint InterfaceType;
            public uint TransportProtocol;
            public short IcmpType;
            public short IcmpCode;
            /// <summary>
            /// IPv4 address packed by ToUInt32, with the first octet in the lowest byte.
            /// </summary>
            public uint LocalAddress;
            public uint Profiles;
            public uint RemoteAddress;
            public uint EdgeTraversal;
            public uint Extra1;
            public uint Extra2;
            public uint Extra3;
            public uint IcmpProtocol;
            public uint Extra4;
            public uint Extra5;
            public uint Extra6;
            public uint Extra7;
            public uint Extra8;
            public uint Extra9;
            public uint Extra13;
            public uint Extra14;
            public uint Extra15;
            public uint Extra10;
            public uint Extra11;
            public uint Extra12;
            public uint Extra16;
            public uint Extra17;
            public uint Extra18;
            public uint Reserved3;
            public uint Reserved4;
            public uint Reserved5;
            public uint Reserved6;
        }

        /// <summary>
        /// Here Result carries the answer itself rather than a success flag, and no request object
        /// is sent.
        /// </summary>
        public bool IsEnabled()
        {
            DeviceControl.IsEnabledOutput o_res = new DeviceControl.IsEnabledOutput();

            DeviceControl.Control(DeviceControl.ControlCode.Code2077, null, o_res);
            return (o_res.Result != 0);
        }

        /// <summary>
        /// Cached rule list, and also the list SaveRules writes. Its Name and Kind hold the name
        /// and nameLength that GetRules last read it with.
        /// </summary>
        private ItemList rules;

        public FirewallManager()
        {
            rules = new ItemList();
        }

        /// <summary>
        /// Removes the named rule on the device only. The cached list is not touched, so it can
        /// still hold the rule until it is read again.
        /// </summary>
        public bool DeleteRule(string name)
        {
            DeviceControl.DeleteRuleInput imagePathStruct = new DeviceControl.DeleteRuleInput();
            imagePathStruct.Name = name;
            DeviceControl.DeleteRuleOutput imageLoaded = new DeviceControl.DeleteRuleOutput();

            DeviceControl.Control(DeviceControl.ControlCode.Code2080, imagePathStruct, imageLoaded);
            return imageLoaded.Result != 0;
        }

        /// <summary>
        /// Returns null when the device reports disabled and a new empty list when reading fails.
        /// Otherwise it returns the cached list itself, so the caller's changes are what SaveRules
        /// later writes.
        /// </summary>
        public ItemList GetRules(string name, byte nameLength)
        {
            if (!IsEnabled())
                return null;

            // Re-reads only when the cache is empty or was read for another name or nameLength.
            // For example, GetRules("a", 32) twice reads once, and a following GetRules("a", 16)
            // reads again.
            if (rules.Count == 0 || rules.Name.Equals(name) == false || rules.Kind != nameLength)
            {
                rules.Clear();
                
                if (ReadRules(name, nameLength, rules, false))
                {
                    rules.Name = name;
                    rules.Kind = nameLength;
                    return rules;
                }
                else
                    return (new ItemList());
            }
            return rules;
        }

        /// <summary>
        /// Always re-reads, passing reload as true. Unlike GetRules it leaves rules.Name and
        /// rules.Kind unchanged.
        /// </summary>
        public bool LoadRules(string name, byte nameLength)
        {
            rules.Clear();
            return (ReadRules(name, nameLength, rules, true));
        }

        public bool SaveRules(string name, byte nameLength)
        {
            DeviceControl.SaveRulesInput processesStruct = new DeviceControl.SaveRulesInput();
            processesStruct.Name = name;
            // Size of the name slot in bytes, two per UTF-16 character.
            processesStruct.NameSize = (uint)(nameLength * 2);
            DeviceControl.SaveRulesOutput processesListed = new DeviceControl.SaveRulesOutput();
            try
            {
                List<NativeRuleData> processesByteList = new List<NativeRuleData>();
                // Bytes per record are the struct plus the name slot, e.g. 152 + 2 × 32 = 216 for
                // nameLength 32. The buffer holds one record per rule.
                int ifiSize = Marshal.SizeOf(new NativeRuleData()) + (nameLength * 2);
                for (int i = 0; i < rules.Count; i++)
                {
                    processesByteList.Add(ToNativeData(rules[i]));
                }

                processesStruct.RuleCount = (uint)processesByteList.Count;
                processesStruct.Rules = Marshal.AllocHGlobal(ifiSize * processesByteList.Count);
                int offset = 0;
                Int64 basePtr = (Int64)processesStruct.Rules;
                foreach (IDeviceSettings Proc in rules)
                {
                    // marshal the managed struct into the unmanaged memory
                    NativeRuleData ifi = ToNativeData(Proc);
                    char[] charArray = new char[nameLength];
                    // CopyTo throws ArgumentException if the name is longer than nameLength.
                    // Shorter names are followed by the zero chars the new array starts with.
                    Proc.Name().ToCharArray().CopyTo(charArray, 0);
                    // fDeleteOld is false because the unmanaged block is fresh and holds no
                    // earlier structure to release.
                    Marshal.StructureToPtr(ifi, new IntPtr(basePtr + offset), false);
                    // The name slot starts at ifiSize - nameLength*2, which equals
                    // SizeOf(NativeRuleData), inside each record.
                    Marshal.Copy(charArray, 0, new IntPtr(basePtr + offset + (ifiSize - nameLength * 2)), charArray.Length);
                    //do not forget the name at the end of the structure
                    offset += ifiSize;
                }
                DeviceControl.Control(DeviceControl.ControlCode.Code2082, processesStruct, processesListed);
            }
            finally
            {
                // Runs even if marshalling or the control call throws, so the block allocated
                // above is released.
                Marshal.FreeHGlobal(processesStruct.Rules);
            }
            return (processesListed.Result != 0);
        }

        public bool GetCounters(out uint major, out uint minor, out uint build)
        {
            DeviceControl.VersionData filteringStatus = new DeviceControl.VersionData();
            DeviceControl.VersionOutput filteringStatusReturn = new DeviceControl.VersionOutput();
            // The version numbers are read from the request object after the call, not from the
            // output object. They are assigned even when Result is 0.
            DeviceControl.Control(DeviceControl.ControlCode.Code2083, filteringStatus, filteringStatusReturn);

            major = filteringStatus.Major;
            minor = filteringStatus.Minor;
            build = filteringStatus.Build;

            return (filteringStatusReturn.Result != 0);
        }

        public bool GetSettings(out uint value1, out uint value2, out uint value3, out uint value4, out uint value5, out uint value6, out uint value7, out uint value8)
        {
            DeviceControl.SettingsData _ifiPorStruct = new DeviceControl.SettingsData();
            DeviceControl.SettingsOutput returnStats = new DeviceControl.SettingsOutput();
            DeviceControl.Control(DeviceControl.ControlCode.Code2084, _ifiPorStruct, returnStats);

            // As in GetCounters, the values come from the request object and are set whatever
            // Result says.
            value1 = _ifiPorStruct.Value1;
            value2 = _ifiPorStruct.Value2;
            value3 = _ifiPorStruct.Value3;
            value4 = _ifiPorStruct.Value4;
            value5 = _ifiPorStruct.Value5;
            value6 = _ifiPorStruct.Value6;
            value7 = _ifiPorStruct.Value7;
            value8 = _ifiPorStruct.Value8;

            return (returnStats.Result != 0);
        }

        public bool Refresh()
        {
            DeviceControl.RefreshOutput _returnSync = new DeviceControl.RefreshOutput();
            DeviceControl.Control(DeviceControl.ControlCode.Code2085, null, _returnSync);
            return (0 != _returnSync.Result);
        }

        public bool SetEnabled(bool enabled)
        {
            DeviceControl.EnableInput statePacket = new DeviceControl.EnableInput();
            statePacket.Enabled = enabled ? 1 : 0;
            DeviceControl.EnableOutput returnState = new DeviceControl.EnableOutput();

            DeviceControl.Control(DeviceControl.ControlCode.Code2086, statePacket, returnState);
            return (returnState.Result != 0);
        }

        public bool TryGetEnabled(out bool enabled)
        {
            DeviceControl.EnabledStateData stateTo = new DeviceControl.EnabledStateData();
            DeviceControl.EnabledStateOutput returnState = new DeviceControl.EnabledStateOutput();

            DeviceControl.Control(DeviceControl.ControlCode.Code2087, stateTo, returnState);

            // Taken from the request object; any nonzero value counts as true.
            enabled = stateTo.Enabled != 0 ? true : false;
            return (returnState.Result != 0);
        }

        void OnProductChanged(object sender, EventArgs e)
        {
            // Resets the stored product setting to ProtectionLevel.Default(), whatever the event
            // carries.
            SettingsStore.GetInstance().Product = Common.ProtectionLevel.Default();
        }

        /// <summary>
        /// Reads in two calls with the same request. The first asks only for a count; if it is
        /// zero, the method returns false with the list untouched. The second supplies a buffer of
        /// count records for the device to fill. reload goes out as 1 or 0.
        /// </summary>
        static bool ReadRules(string name, byte nameLength, ItemList list, bool reload)
        {
            DeviceControl.RuleListInput procListGet = new DeviceControl.RuleListInput();
            DeviceControl.RuleListOutput procListed = new DeviceControl.RuleListOutput();
            uint count = 0;
            
            try
            {
                int ifiSize = Marshal.SizeOf(new NativeRuleData()) + (nameLength * 2);

                procListGet.Name = name;
                procListGet.Reload = Convert.ToInt32(reload);
                procListGet.NameLength = nameLength;
                DeviceControl.Control(DeviceControl.ControlCode.Code2081, procListGet, procListed);
                
                count = procListed.Count;
                if (count == 0)
                    return false;

                // For example, 3 rules with nameLength 32 need 3 × 216 = 648 bytes.
                procListed.Buffer = Marshal.AllocHGlobal((int)count * ifiSize);
                DeviceControl.Control(DeviceControl.ControlCode.Code2081, procListGet, procListed);

                if (procListed.Result != 0)
                {
                    count = procListed.Count;
                    Int64 basePtr = (Int64)procListed.Buffer;
                    int offset = 0;
                    for (int i = 0; i < count; i++)
                    {
                        // read in our structure
                        NativeRuleData ifi = (NativeRuleData)Marshal.PtrToStructure(new IntPtr(basePtr + offset), typeof(NativeRuleData));
                        // Reads a zero-terminated UTF-16 string starting right after the struct.
                        String processName = Marshal.PtrToStringUni(new IntPtr(basePtr + offset + (ifiSize - nameLength * 2)));
                        list.Add(ToRule(ifi, processName));
                        offset += ifiSize;
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(procListed.Buffer);
            }
            // Also false when the second call fails, in which case nothing is added.
            return (0 != procListed.Result);
        }

        static IDeviceSettings ToRule(NativeRuleData data, string name)
        {
            FirewallRule Process = new FirewallRule();
            
            Process.SetLocalPort((int)data.LocalPort);
            Process.SetTransportProtocol((ExitCode)(int)data.TransportProtocol);
            Process.SetProfiles((int)data.Profiles);
            // IPAddress(long) treats the lowest byte as the first octet, the inverse of ToUInt32,
            // so addresses round-trip.
            Process.SetLocalAddress(new IPAddress(data.LocalAddress));
            Process.SetRemoteAddress(new IPAddress(data.RemoteAddress));
            Process.SetEdgeTraversal((int)data.EdgeTraversal);
            Process.SetIcmpCode(data.IcmpCode);
            Process.SetIcmpType(data.IcmpType);
            Process.SetDirection(DirectionType.FromValue((int)(uint)data.Direction));
            Process.SetAction((ExportFlags)data.Action);
            Process.SetEnabled(Convert.ToBoolean(data.Enabled));
            Process.SetName(name);
            Process.SetId((int)(uint)data.Id);
            Process.SetInterfaceType((ImportFlags)(int)data.InterfaceType);
            Process.SetProtocol((ResultCode)data.Protocol);
            Process.SetExtra13((int)data.Extra13);
            Process.SetExtra14((int)data.Extra14);
            Process.SetExtra15((int)data.Extra15);
            Process.SetExtra16((int)data.Extra16);
            Process.SetExtra17((int)data.Extra17);
            Process.SetExtra18((int)data.Extra18);
            Process.SetExtra7((int)data.Extra7);
            Process.SetExtra8((int)data.Extra8);
            Process.SetExtra9((int)data.Extra9);
            Process.SetExtra10((int)data.Extra10);
            Process.SetExtra11((int)data.Extra11);
            Process.SetExtra12((int)data.Extra12);
            Process.SetIcmpProtocol((ExitCode)(int)data.IcmpProtocol);
            Process.SetExtra4((int)data.Extra4);
            Process.SetExtra5((int)data.Extra5);
            Process.SetExtra6((int)data.Extra6);
            Process.SetExtra1((int)data.Extra1);
            Process.SetExtra2((int)data.Extra2);
            Process.SetExtra3((int)data.Extra3);

            return Process;
        }
        
        static NativeRuleData ToNativeData(IDeviceSettings rule)
        {
            NativeRuleData ret = new NativeRuleData();

            ret.Enabled = Convert.ToInt32(rule.Enabled());
            ret.Action = (RuleAction)rule.Action();
            ret.Id = (RuleProfile)(uint)rule.Id();
            ret.Protocol = (IpProtocolKind)rule.Protocol();
            ret.Direction = (RuleDirection)(uint)rule.Direction().Value();
            ret.IcmpProtocol = (uint)(int)rule.IcmpProtocol();
            ret.InterfaceType = (uint)(int)rule.InterfaceType();
            ret.Profiles = (uint)rule.Profiles();
            ret.LocalPort = (uint)rule.LocalPort();
            ret.TransportProtocol = (uint)(int)rule.TransportProtocol();
            ret.EdgeTraversal = (uint)rule.EdgeTraversal();
            ret.Extra4 = (uint)rule.Extra4();
            ret.Extra5 = (uint)rule.Extra5();
            ret.Extra6 = (uint)rule.Extra6();
            ret.Extra13 = (uint)rule.Extra13();
            ret.Extra14 = (uint)rule.Extra14();
            ret.Extra15 = (uint)rule.Extra15();
            ret.Extra16 = (uint)rule.Extra16();
            ret.Extra17 = (uint)rule.Extra17();
            ret.Extra18 = (uint)rule.Extra18();
            ret.Extra7 = (uint)rule.Extra7();
            ret.Extra8 = (uint)rule.Extra8();
            ret.Extra9 = (uint)rule.Extra9();
            ret.Extra10 = (uint)rule.Extra10();
            ret.Extra11 = (uint)rule.Extra11();
            ret.Extra12 = (uint)rule.Extra12();
            ret.Extra1 = (uint)rule.Extra1();
            ret.Extra2 = (uint)rule.Extra2();
            ret.Extra3 = (uint)rule.Extra3();
            ret.IcmpType = rule.IcmpType();
            ret.IcmpCode = rule.IcmpCode();
            //IP addresses
            ret.RemoteAddress = ToUInt32(rule.RemoteAddress()); 
            ret.LocalAddress = ToUInt32(rule.LocalAddress()); 
            return ret;
        }

        static uint ToUInt32(IPAddress value)
        {
            Byte[] ip = value.GetAddressBytes();

            uint address = (uint)ip[3] << 24;
            address += (uint)ip[2] << 16;
            address += (uint)ip[1] << 8;
            address += (uint)ip[0];

            return address;
        }
    }
}

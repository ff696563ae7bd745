/*
 * Holds one firewall rule as a set of fields, each read and written through a getter/setter method
 * pair with no checks, and implements IDeviceSettings so FirewallManager can work with it. Values
 * move to and from native memory through FirewallManager's ToRule and ToNativeData, which copy
 * field by field, so the declaration order here need not match NativeRuleData. CloneRule makes a
 * shallow copy. CompareRule tests a chosen subset of fields for equality.
 */
using System;
using Crypto;
using Interop.Ui;
using NativeInterop;
using Settings;
using System.Net;

namespace DeviceState
{
    public class FirewallRule : IDeviceSettings
    {
        /// <summary>
        /// Defaults to false. ToNativeData sends it as 1 or 0, and ToRule treats any nonzero native
        /// value as true.
        /// </summary>
        private bool enabled;
        private string name = null;
        private IPAddress localAddress = new IPAddress(0);
        private IPAddress remoteAddress = new IPAddress(0);
        private short icmpType = 0;
        private short icmpCode = 0;
        private int id = 0;
        /// <summary>
        /// Cast straight to RuleAction by ToNativeData and back to ExportFlags by ToRule, so the
        /// numeric values of the two enums must agree.
        /// </summary>
        private ExportFlags action;
        /// <summary>
        /// Cast directly to IpProtocolKind in ToNativeData and back with (ResultCode) in ToRule, so
        /// ResultCode's numbering has to line up with the native values.
        /// </summary>
        private ResultCode protocol;
        private int localPort = 0;
        private int profiles = 0;
        private int edgeTraversal = 0;
        /// <summary>
        /// Null until SetDirection runs. ToNativeData calls Direction().Value(), so a rule must
        /// have a direction before FirewallManager.SaveRules writes it.
        /// </summary>
        private DirectionType direction = null;
        private ImportFlags interfaceType;
        private ExitCode transportProtocol;
        /// <summary>
        /// The ExtraN fields are ints here but uint in NativeRuleData. In an unchecked context the
        /// casts wrap rather than fail: native 0xFFFFFFFF reads as -1 and is written back as
        /// 0xFFFFFFFF.
        /// </summary>
        private int extra1 = 0; 
        private int extra2 = 0;
        private int extra3 = 0;
        private int extra13 = 0;

        private int extra14 = 0;
        private int extra15 = 0;
        private int extra7 = 0;
        private int extra8 = 0;
        private int extra9 = 0;
        private int extra16 = 0;
        private int extra17 = 0;
        private int extra18 = 0;
        private int extra10 = 0;
        private int extra11 = 0;
        private int extra12 = 0;
        /// <summary>
        /// Also an ExitCode, like transportProtocol. CompareRule checks both of them.
        /// </summary>
        private ExitCode icmpProtocol; 
        private int extra4 = 0;
        private int extra5 = 0;
        private int extra6 = 0;
        
        public bool Enabled() 
        {
            return enabled;
        }
        
        public void SetEnabled(bool value)
        {
            enabled = value;
        }

        public int Id() 
        {
            return id;
        }
        
        public void SetId(int value) 
        {
            id = value;
        }

        public ExportFlags Action() 
        {
            return action;
        }

        public void SetAction(ExportFlags value) 
        {
            action = value;
        }

        public ResultCode Protocol()
        {
            return protocol;
        }

        public void SetProtocol(ResultCode value) 
        {
            protocol = value;
        }

        public string Name() 
        {
            return name;
        }
        
        public void SetName(string value) 
        {
            name = value;
        }

        public int LocalPort() 
        {
            return localPort;
        }
        
        public void SetLocalPort(int value) 
        {
            localPort = value;
        }
        
        public short IcmpType()
        {
            return icmpType;
        }
        
        public void SetIcmpType(short value) 
        {
            icmpType = value;
        }

        public short IcmpCode() 
        {
            return icmpCode;
        }
        
        public void SetIcmpCode(short value) 
        {
            icmpCode = value;
        }
        
        public int Profiles() 
        {
            return profiles;
        }
        
        public void SetProfiles(int value) 
        {
            profiles = value;
        }
        
        public int EdgeTraversal() 
        {
            return edgeTraversal;
        }
        
        public void SetEdgeTraversal(int value) 
        {
            edgeTraversal = value;
        }

        /// <summary>
        /// Returns the shared instance, which CompareRule compares by reference.
        /// </summary>
        public DirectionType Direction() 
        {
            return direction;
        }
        
        public void SetDirection(DirectionType value)
        {
            direction = value;
        }
        
        public ImportFlags InterfaceType()
        {
            return interfaceType;
        }
        
        public void SetInterfaceType(ImportFlags value) 
        {
            interfaceType = value;
        }

        public ExitCode TransportProtocol() 
        {
            return transportProtocol;
        }
        
        public void SetTransportProtocol(ExitCode value) 
        {
            transportProtocol = value;
        }
        
        public ExitCode IcmpProtocol() 
        {
            return icmpProtocol;
        }
        
        public void SetIcmpProtocol(ExitCode value) 
        {
            icmpProtocol = value;
        }

        public IPAddress RemoteAddress() 
        {
            return remoteAddress;
        }

        public void SetRemoteAddress(IPAddress value) 
        {
            remoteAddress = value;
        }

        public IPAddress LocalAddress() 
        {
            return localAddress;
        }
        
        public void SetLocalAddress(IPAddress value) 
        {
            localAddress = value;
        }

        public int Extra1() 
        {
            return extra1;
        }
        
        public void SetExtra1(int value) 
        {
            extra1 = value;
        }

        public int Extra2() 
        {
            return extra2;
        }
        
        public void SetExtra2(int value) 
        {
            extra2 = value;
        }
        
        public int Extra3() 
        {
            return extra3;
        }
        
        public void SetExtra3(int value) 
        {
            extra3 = value;
        }
        
        public int Extra4() 
        {
            return extra4;
        }
        
        public void SetExtra4(int value) 
        {
            extra4 = value;
        }
        
        public int Extra5() 
        {
            return extra5;
        }
        
        public void SetExtra5(int value) 
        {
            extra5 = value;
        }
        
        public int Extra6() 
        {
            return extra6;
        }
        
        public void SetExtra6(int value) 
        {
            extra6 = value;
        }
        
        public int Extra7() 
        {
            return extra7;
        }
        
        public void SetExtra7(int value) 
        {
            extra7 = value;
        }
        
        public int Extra8() 
        {
            return extra8;
        }
        
        public void SetExtra8(int value) 
        {
            extra8 = value;
        }

        public int Extra9() 
        {
            return extra9;
        }
        
        public void SetExtra9(int value) 
        {
            extra9 = value;
        }

        public int Extra10() 
        {
            return extra10;
        }
        
        public void SetExtra10(int value) 
        {
            extra10 = value;
        }
        
        public int Extra11() 
        {
            return extra11;
        }
        
        public void SetExtra11(int value) 
        {
            extra11 = value;
        }

        public int Extra12() 
        {
            return extra12;
        }
        
        public void SetExtra12(int value)
        {
            extra12 = value;
        }
        
        public int Extra13() 
        {
            return extra13;
        }
        
        public void SetExtra13(int value) 
        {
            extra13 = value;
        }

        public int Extra14() 
        {
            return extra14;
        }
        
        public void SetExtra14(int value)
        {
            extra14 = value;
        }
        
        public int Extra15() 
        {
            return extra15;
        }
        
        public void SetExtra15(int value) 
        {
            extra15 = value;
        }

        public int Extra16() 
        {
            return extra16;
        }
        
        public void SetExtra16(int value)
        {
            extra16 = value;
        }
        
        public int Extra17() 
        {
            return extra17;
        }
        
        public void SetExtra17(int value) 
        {
            extra17 = value;
        }
        
        public int Extra18() 
        {
            return extra18;
        }
        
        public void SetExtra18(int value) 
        {
            extra18 = value;
        }

        /// <summary>
        /// MemberwiseClone copies field values, so the clone shares the same IPAddress and
        /// DirectionType objects with the original. Calling a setter on one rule replaces only that
        /// rule's reference.
        /// </summary>
        public object CloneRule()
        {
            return this.MemberwiseClone();//_Copy Memeberwise
        }

        /// <summary>
        /// Works as an equality test, not an ordering. It returns 0 only when name, Extra2, Extra3,
        /// Extra5, Extra6, Enabled, Direction, TransportProtocol and IcmpProtocol all match. Every
        /// other case returns -1, including a null or non-FirewallRule argument, so it never
        /// returns a positive number. Id, Action, Protocol, the addresses, LocalPort, the ICMP type
        /// and code, and the other ExtraN fields are not compared.
        /// </summary>
        public int CompareRule(object value)
        {
            FirewallRule Other = value as FirewallRule;
            if (Other != null)
            {
                // The ordinal comparison is case-sensitive, so "Rule" and "rule" differ. Two null
                // names compare equal.
                if (String.Compare(this.Name(), Other.Name(), StringComparison.Ordinal) == 0)
                {
                    Int32 A2_port = this.Extra2();
                    if (A2_port.CompareTo(Other.Extra2()) == 0)
                    {
                        Int32 B2_port = this.Extra3();
                        if(B2_port.CompareTo(Other.Extra3()) == 0)
                        {
                            int A2_mask = this.Extra5();
                            if (A2_mask.CompareTo(Other.Extra5()) == 0)
                            {
                                if(this.Extra6().CompareTo(Other.Extra6()) == 0)
                                {
                                    // Direction uses ==, which is reference equality on
                                    // DirectionType. That matches by value because FromValue hands
                                    // out one shared instance per value. Two null directions also
                                    // count as equal.
                                    if(this.Enabled().CompareTo(Other.Enabled()) == 0 &&
                                        this.Direction() == Other.Direction() &&
                                        this.TransportProtocol().CompareTo(Other.TransportProtocol()) == 0 &&
                                        this.IcmpProtocol().CompareTo(Other.IcmpProtocol()) == 0)
                                    {
                                        return 0;
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached when any nested check fails, so together with the return below every
                // mismatch yields -1.
                return -1;
            }
            return -1;
        }
    }
}

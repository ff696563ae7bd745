/*
 * Defines the rule contract whose items ItemList holds. Each setting is a getter method paired
 * with a Set method rather than a property. The values borrow types from other namespaces:
 * ExportFlags for Action, ResultCode for Protocol, ImportFlags for InterfaceType, and ExitCode for
 * both protocol fields. ProtectionLevel is the six-value enum returned by
 * IRemoteControl.GetProtectionLevel.
 */
namespace Settings
{
    using System.Net;

    public interface IDeviceSettings
    {
        bool Enabled();

        void SetEnabled(bool value);

        int Id();

        void SetId(int value);

        Interop.Ui.ExportFlags Action();

        void SetAction(Interop.Ui.ExportFlags value);

        Interop.Ui.ResultCode Protocol();

        void SetProtocol(Interop.Ui.ResultCode value);

        string Name();

        void SetName(string value);

        int LocalPort();

        void SetLocalPort(int value);

        /// <summary>
        /// IcmpType and IcmpCode are short rather than byte, so this signature admits values
        /// outside 0 to 255.
        /// </summary>
        short IcmpType();

        void SetIcmpType(short value);

        short IcmpCode();

        void SetIcmpCode(short value);

        int Profiles();

        void SetProfiles(int value);

        int EdgeTraversal();

        void SetEdgeTraversal(int value);

        Crypto.DirectionType Direction();

        void SetDirection(Crypto.DirectionType value);

        Interop.Ui.ImportFlags InterfaceType();

        void SetInterfaceType(Interop.Ui.ImportFlags value);

        NativeInterop.ExitCode TransportProtocol();

        void SetTransportProtocol(NativeInterop.ExitCode value);

        NativeInterop.ExitCode IcmpProtocol();

        void SetIcmpProtocol(NativeInterop.ExitCode value);

        /// <summary>
        /// Addresses are IPAddress references, so this signature allows null in either direction
        /// unless an implementation forbids it.
        /// </summary>
        IPAddress RemoteAddress();

        void SetRemoteAddress(IPAddress value);

        IPAddress LocalAddress();

        void SetLocalAddress(IPAddress value);

        /// <summary>
        /// Eighteen numbered int fields, Extra1 through Extra18; each has its own getter and
        /// setter, and the interface fixes no meaning for any of them.
        /// </summary>
        int Extra1();

        void SetExtra1(int value);

        int Extra2();

        void SetExtra2(int value);

        int Extra3();

        void SetExtra3(int value);

        int Extra4();

        void SetExtra4(int value);

        int Extra5();

        void SetExtra5(int value);

        int Extra6();

        void SetExtra6(int value);

        int Extra7();

        void SetExtra7(int value);

        int Extra8();

        void SetExtra8(int value);

        int Extra9();

        void SetExtra9(int value);

        int Extra10();

        void SetExtra10(int value);

        int Extra11();

        void SetExtra11(int value);

        int Extra12();

        void SetExtra12(int value);

        int Extra13();

        void SetExtra13(int value);

        int Extra14();

        void SetExtra14(int value);

        int Extra15();

        void SetExtra15(int value);

        int Extra16();

        void SetExtra16(int value);

        int Extra17();

        void SetExtra17(int value);

        int Extra18();

        void SetExtra18(int value);

        /// <summary>
        /// Takes object rather than IDeviceSettings, so any argument type compiles and the
        /// implementation decides how to handle other types.
        /// </summary>
        int CompareRule(object other);

        /// <summary>
        /// Returns object, so callers must cast the copy back to IDeviceSettings.
        /// </summary>
        object CloneRule();
    }

    public enum ProtectionLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
    }
}

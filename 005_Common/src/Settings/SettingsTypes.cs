namespace Settings
{
    using System.Net;

    public interface IDeviceSettings
    {
        bool Enabled { get; set; }

        int Id { get; set; }

        Interop.Ui.ExportFlags Action { get; set; }

        Interop.Ui.ResultCode Protocol { get; set; }

        string Name { get; set; }

        int LocalPort { get; set; }

        short IcmpType { get; set; }

        short IcmpCode { get; set; }

        int Profiles { get; set; }

        int EdgeTraversal { get; set; }

        Crypto.DirectionType Direction { get; set; }

        Interop.Ui.ImportFlags InterfaceType { get; set; }

        NativeInterop.ExitCode TransportProtocol { get; set; }

        NativeInterop.ExitCode IcmpProtocol { get; set; }

        IPAddress RemoteAddress { get; set; }

        IPAddress LocalAddress { get; set; }

        int Parameter1 { get; set; }

        int Parameter2 { get; set; }

        int Parameter3 { get; set; }

        int Parameter4 { get; set; }

        int Parameter5 { get; set; }

        int Parameter6 { get; set; }

        int Parameter7 { get; set; }

        int Parameter8 { get; set; }

        int Parameter9 { get; set; }

        int Parameter10 { get; set; }

        int Parameter11 { get; set; }

        int Parameter12 { get; set; }

        int Parameter13 { get; set; }

        int Parameter14 { get; set; }

        int Parameter15 { get; set; }

        int Parameter16 { get; set; }

        int Parameter17 { get; set; }

        int Parameter18 { get; set; }

        int CompareRule(object other);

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

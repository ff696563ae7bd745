namespace Common
{
    using System;
    using System.IO;
    using System.Net;

    public enum KeyCode : uint
    {
        Key0 = 0u,
        Key1 = 1u,
        Key2 = 2u,
        Key3 = 3u,
        Key4 = 4u,
        Key5 = 5u,
        Key6 = 6u,
        Key7 = 7u,
        Key8 = 8u,
        Key9 = 9u,
        Key10 = 10u,
        Key11 = 11u,
        Key12 = 12u,
        Key13 = 13u,
        Key14 = 14u,
        Key15 = 15u,
        Key16 = 16u,
        Key17 = 17u,
        Key18 = 18u,
        Key19 = 19u,
        Key20 = 20u,
        Key21 = 21u,
        Key22 = 22u,
        Key23 = 23u,
        Key24 = 24u,
        Key25 = 25u,
        Key26 = 26u,
        Key27 = 27u,
        Key28 = 28u,
        Key29 = 29u,
        Key30 = 30u,
        Key31 = 31u,
        Key32 = 32u,
        Key33 = 33u,
        Key34 = 34u,
        Key35 = 35u,
        Key36 = 36u,
        Key37 = 37u,
        Key38 = 38u,
        Key39 = 39u,
        Key40 = 40u,
        Key41 = 41u,
        Key42 = 42u,
        Key43 = 43u,
        Key44 = 44u,
        Key45 = 45u,
        Key46 = 46u,
        Key47 = 47u,
        Key48 = 48u,
        Key49 = 49u,
        Key50 = 50u,
        Key51 = 51u,
        Key52 = 52u,
        Key53 = 53u,
        Key54 = 54u,
        Key55 = 55u,
        Key56 = 56u,
        Key57 = 57u,
        Key58 = 58u,
        Key59 = 59u,
        Key60 = 60u,
        Key61 = 61u,
        Key62 = 62u,
        Key63 = 63u,
        Key64 = 64u,
        Key65 = 65u,
        Key66 = 66u,
        Key67 = 67u,
        Key68 = 68u,
        Key69 = 69u,
        Key70 = 70u,
        Key71 = 71u,
        Key72 = 72u,
        Key73 = 73u,
        Key74 = 74u,
        Key75 = 75u,
        Key76 = 76u,
        Key77 = 77u,
        Key78 = 78u,
        Key79 = 79u,
        Key80 = 80u,
        Key81 = 81u,
        Key82 = 82u,
        Key83 = 83u,
        Key84 = 84u,
        Key85 = 85u,
        Key86 = 86u,
        Key87 = 87u,
        Key88 = 88u,
        Key89 = 89u,
        Key90 = 90u,
        Key91 = 91u,
        Key92 = 92u,
        Key93 = 93u,
        Key94 = 94u,
        Key95 = 95u,
        Key96 = 96u,
        Key97 = 97u,
        Key98 = 98u,
        Key99 = 99u,
        Key100 = 100u,
        Key101 = 101u,
        Key102 = 102u,
        Key103 = 103u,
        Key104 = 104u,
        Key105 = 105u,
        Key106 = 106u,
        Key107 = 107u,
        Key108 = 108u,
        Key109 = 109u,
        Key110 = 110u,
        Key111 = 111u,
        Key112 = 112u,
        Key113 = 113u,
        Invalid = 4294967295u,
    }

    public enum ErrorKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
        Kind7 = 7,
        Kind8 = 8,
        Kind9 = 9,
        Kind10 = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
        Kind14 = 14,
        Kind15 = 15,
        Kind16 = 16,
    }

    public enum RecordState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
    }

    public enum Priority
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
        Level10 = 10,
        Level11 = 11,
        Level12 = 12,
        Level13 = 13,
        Level14 = 14,
        Level15 = 15,
        Level16 = 16,
        Level17 = 17,
        Level18 = 18,
    }

    public enum Mode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
    }

    internal enum Severity
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
    }

    internal delegate void StatusChanged(object sender, TransferProgressEventArgs e);

    internal interface IDeviceLink : IDisposable
    {
        event StatusChanged Progress;

        void Download(Uri address, WebHeaderCollection requestHeaders, out WebHeaderCollection responseHeaders, Stream output, bool flag);

        void UploadForm(Uri address, WebHeaderCollection requestHeaders, string form, out WebHeaderCollection responseHeaders, Stream output, bool flag);

        void Pause();

        void Resume();

        void Abort2();
    }
}

/*
 * A typed key-value store keyed by KeyCode. Every getter returns whether the read succeeded and
 * passes the value out through a parameter. Every setter returns whether the write succeeded.
 * BeginSession and EndSession are declared as a pair, but nothing in this interface enforces their
 * use.
 */
namespace DeviceState
{
    using Common;

    internal interface IPreferenceStore
    {
        void BeginSession();

        void EndSession();

        bool GetFlag(KeyCode key, out bool value);

        bool GetNumber(KeyCode key, out int value);

        bool ReadText(KeyCode key, out string value, uint maxLength);

        /// <summary>
        /// data is passed by ref, so an implementation may replace the caller's buffer; length says
        /// how many of its bytes are valid.
        /// </summary>
        bool ReadBlock(KeyCode key, ref byte[] data, out int length);

        bool SetFlag(KeyCode key, bool value);

        bool SetNumber(KeyCode key, int value);

        bool SetText(KeyCode key, string value);

        bool WriteBlock(KeyCode key, byte[] data);

        bool GetTextFlag(KeyCode key, string name, out bool value);

        bool GetTextNumber(KeyCode key, string name, out int value);

        bool ReadTextWithLength(KeyCode key, string name, out string value, uint maxLength);

        bool ReadBlockWithLength(KeyCode key, string name, ref byte[] data, ref uint length);
    }
}

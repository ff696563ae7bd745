/*
 * Declares the flag and code enums used by rule settings, plus two option contracts. ExportFlags,
 * ResultCode and ImportFlags are the types that IDeviceSettings uses for Action, Protocol and
 * InterfaceType. IOptionsProvider toggles settings and reads timestamps. IOptionsSource queries
 * and changes a component's state, mostly through bool results.
 */
namespace Interop.Ui
{
    using System;

    /// <summary>
    /// Two single-bit flags, so combined values range from 0 to 3.
    /// </summary>
    [Flags]
    public enum ExportFlags
    {
        None = 0,
        Flag1 = 1,
        Flag2 = 2,
    }

    internal interface IOptionsProvider
    {
        bool IsSupportedPlatform();

        bool AddString(string value);

        bool RemoveString(string value);

        bool QueryStatus();

        bool SetStateFlags(ExportFlags flags);

        bool SetSettingEnabled(bool enabled);

        bool SetSettingActive(bool active);

        bool SetSettingVisible(bool visible);

        bool SetNamedToggle(bool value, string name);

        /// <summary>
        /// All three times are nullable, so any of them may be absent even when the call returns
        /// true.
        /// </summary>
        bool ReadTimestamps(out DateTime? first, out Devices.Theme theme, out DateTime? second, out DateTime? third);
    }

    /// <summary>
    /// None and Default are both 0 and compare equal. The other members are single bits from 1 to
    /// 256, so combinations range up to 511.
    /// </summary>
    [Flags]
    public enum ImportFlags
    {
        Flag1 = 1,
        None = 0,
        Flag2 = 2,
        Flag4 = 4,
        Flag8 = 8,
        Flag16 = 16,
        Flag32 = 32,
        Default = 0,
        Flag64 = 64,
        Flag128 = 128,
        Flag256 = 256,
    }

    public enum ResultCode
    {
        Code0 = 0,
        Code1 = 1,
        Code2 = 2,
        Code3 = 3,
        Code4 = 4,
        Code5 = 5,
        Code6 = 6,
        Code7 = 7,
        Code8 = 8,
        Code9 = 9,
        Code10 = 10,
    }

    public enum LogLevel
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
    }

    internal interface IOptionsSource
    {
        bool IsConnected { get; }

        /// <summary>
        /// Typed Common.ProtectionLevel, which is a different type from the
        /// Settings.ProtectionLevel returned by IRemoteControl.
        /// </summary>
        Common.ProtectionLevel Details { get; }

        void Restart();

        bool IsPresent();

        bool GetStatus(out bool first, out bool second);

        bool IsRunning();

        bool IsEnabled();

        bool SetLocked(bool locked);

        bool SetAutoStart(bool autoStart);

        bool Initialize();

        bool IsVerified();

        void Shutdown();

        bool IsLoaded();

        bool IsInstalled();
    }
}

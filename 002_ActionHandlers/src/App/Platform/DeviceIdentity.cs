/*
 * Produces a device identifier and picks a colour scheme by operator name. On a device the
 * hardware id is used; otherwise a fresh base64 key string is used with '=' removed and '+'
 * replaced by '@'.
 */
namespace App.Platform
{
  using System;

  public static class DeviceIdentity
  {
    public static string GetDeviceId()
    {
      string id;
      if (DeviceEnvironment.IsDevice())
      {
        // A null hardware id falls back to the generated value as well.
        id = DeviceEnvironment.GetHardwareId() ?? GetDummyId();
      }
      else
      {
        id = GetDummyId();
      }
      return id;
    }

    static string GetDummyId()
    {
      Common.ProtectedKey testId = new Common.ProtectedKey();
      string id = testId.GetBase64();
      id = id.Replace("=", "");
      id = id.Replace("+", "@");
      return id;
    }
  }
}
namespace App.Platform
{
  internal static class OperatorThemeFactory
  {
    public static IThemeColors Create(string operatorName)
    {
      // Matching is exact and case-sensitive; null or any unlisted name gets the base ColorScheme.
      switch (operatorName)
      {
        case "TALVILIX":
          return new global::App.Process.OrangeColorScheme();
        case "Lorrolia":
          return new global::App.Device.BlueColorScheme();
        case "Galrotro":
          return new global::Platform.GalrotroTheme();
        case "CyteNo_Cebit":
          return new global::Commands.CyteNoTheme();
        case "Bravelor":
          return new global::App.Process.BravelorTheme();
      }
      return new ColorScheme();
    }
  }
}

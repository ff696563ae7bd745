/*
 * Declares two native validation functions exported by fsirdll.dll. They are imported by ordinal
 * through the "#n" entry points rather than by name, and the module-level DefaultCharSet marshals
 * their strings as Unicode. The private constructor prevents instances.
 */
using System;
using System.Runtime.InteropServices;
[module: DefaultCharSet(CharSet.Unicode)]

namespace JalviBex.Mobile.AntiVirus.Updater
{
  internal sealed class NativeValidator
  {
    [DllImport("fsirdll.dll", EntryPoint = "#3")]
    public static extern bool ValidateUpdatePackage(String path, string extra, bool flag);

    [DllImport("fsirdll.dll", EntryPoint = "#2")]
    public static extern bool ValidateUpdateFile(String path);

    private NativeValidator()
    {
    }
  }
}

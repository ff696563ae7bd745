using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Common;
using Xunit;

namespace Security.Tests.Engine
{
    /// <summary>The engine stand-in as Common's own engine client (FileScanner, NativeHandleApi, PlatformChecks) reaches it.</summary>
    public class EngineTests
    {
        private const string TestFile = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        private static readonly Assembly Common = typeof(ErrorCodeException).Assembly;

        private static object Create(string type)
        {
            return Activator.CreateInstance(Common.GetType(type), true);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method).Invoke(target, args);
        }

        private static string Folder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "EngineTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            for (int i = 0; i < files.Length; i++)
            {
                File.WriteAllText(Path.Combine(folder, i == 0 ? "sub/eicar.com" : "clean" + i + ".txt"), files[i]);
            }
            return folder;
        }

        /// <summary>Scans the folder tree with FileScanner; the ids of the infected files it reported.</summary>
        private static uint[] Scan(object scanner, string folder)
        {
            var found = new System.Collections.Generic.List<uint>();
            ManualResetEvent finished = new ManualResetEvent(false);
            EventHandler onFound = delegate (object sender, EventArgs e)
            {
                // RangeEventArgs: the item's id comes first (the property is named NativeMethods).
                lock (found) found.Add((uint)e.GetType().GetProperty("NativeMethods").GetValue(e, null));
            };
            scanner.GetType().GetEvent("ItemFound").AddEventHandler(scanner, onFound);
            scanner.GetType().GetEvent("Finished").AddEventHandler(scanner, (EventHandler)delegate { finished.Set(); });
            Call(scanner, "StartScanAsync", folder, true);
            Assert.True(finished.WaitOne(20000));
            lock (found) return found.ToArray();
        }

        [Fact]
        public void AScanFindsTheOneTestFileAmongCleanOnes()
        {
            string folder = Folder(TestFile, "hello", "EICAR in words is no test file");
            object scanner = Create("Interop.Shell.FileScanner");
            uint[] found = Scan(scanner, folder);

            Assert.Single(found);
            object[] item = { found[0], 0u, null, false, false };
            Assert.True((bool)Call(scanner, "QueryName", item));
            Assert.StartsWith(folder, (string)item[2]);
            Assert.EndsWith("eicar.com", (string)item[2]);
            Assert.True((bool)Call(scanner, "SetPriority", found[0], Enum.ToObject(Common.GetType("FirewallInterop.ConnectionType"), 0)));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void QuarantineMovesTheFileAndReleaseBringsItBack()
        {
            string folder = Folder(TestFile);
            string file = Path.Combine(folder, "sub/eicar.com");
            object scanner = Create("Interop.Shell.FileScanner");
            uint id = Scan(scanner, folder)[0];
            Type action = Common.GetType("FirewallInterop.ConnectionType");

            Assert.True((bool)Call(scanner, "SetPriority", id, Enum.ToObject(action, 2)));
            Assert.False(File.Exists(file));
            object[] item = { id, 0u, null, false, false };
            Assert.True((bool)Call(scanner, "QueryName", item));
            Assert.True((bool)item[3]);

            Assert.True((bool)Call(scanner, "SetPriority", id, Enum.ToObject(action, 1)));
            Assert.Equal(TestFile, File.ReadAllText(file));

            Assert.True((bool)Call(scanner, "SetPriority", id, Enum.ToObject(action, 0)));
            Assert.False(File.Exists(file));
            Assert.False((bool)Call(scanner, "QueryName", item));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ASettingWrittenIsReadBackAlsoByAnotherProcess()
        {
            object store = Create("Devices.NativeHandleApi");
            KeyCode key = (KeyCode)0x7000;
            string value = "Wert " + Guid.NewGuid().ToString("N");
            Assert.True((bool)Call(store, "SetText", key, value));
            object[] text = { key, null, 100u };
            Assert.True((bool)Call(store, "ReadText", text));
            Assert.Equal(value, text[1]);

            string script = Path.GetTempFileName();
            File.WriteAllText(script,
                "var t = System.Reflection.Assembly.LoadFrom(\"" + Common.Location + "\").GetType(\"Devices.NativeHandleApi\");\n" +
                "var a = new object[] { (uint)0x7000, null, 100u };\n" +
                "a[0] = System.Enum.ToObject(t.Assembly.GetType(\"Common.KeyCode\"), a[0]);\n" +
                "t.GetMethod(\"ReadText\").Invoke(System.Activator.CreateInstance(t, true), a);\n" +
                "System.Console.WriteLine(\"read:\" + a[1]);\n");
            ProcessStartInfo start = new ProcessStartInfo("csharp", script);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            Process reader = Process.Start(start);
            string output = reader.StandardOutput.ReadToEnd();
            reader.WaitForExit();
            File.Delete(script);
            Assert.Contains("read:" + value, output);
        }

        [Fact]
        public void TheEngineHasNoLicenceAndIsNotActivated()
        {
            object checks = Create("DeviceState.PlatformChecks");
            Assert.False((bool)Call(checks, "IsSupported"));
            Assert.False((bool)Call(checks, "CheckStatus"));
        }
    }
}

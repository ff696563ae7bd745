using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Common;
using Xunit;

namespace Security.Tests.Device
{
    /// <summary>The device stand-in as the project's own wrappers in Common.dll reach it.</summary>
    public class DeviceTests
    {
        private static object Call(string type, string method, params object[] args)
        {
            MethodInfo info = typeof(CallbackWindow).Assembly.GetType(type).GetMethod(method,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            return info.Invoke(null, args);
        }

        [Fact]
        public void ASecondInstanceFindsTheFirstByItsNamedEvent()
        {
            string name = "DeviceTests" + Guid.NewGuid().ToString("N");
            IntPtr first = (IntPtr)Call("DeviceState.Kernel", "CreateEvent", IntPtr.Zero, false, false, name);
            Assert.NotEqual(183, Marshal.GetLastWin32Error());
            IntPtr second = (IntPtr)Call("DeviceState.Kernel", "CreateEvent", IntPtr.Zero, false, false, name);
            Assert.Equal(183, Marshal.GetLastWin32Error());

            Assert.True((bool)Call("DeviceState.Kernel", "EventModify", first, 3u));
            Assert.Equal(0u, (uint)Call("DeviceState.Kernel", "WaitForSingleObject", second, 1000u));
            Assert.Equal(0x102u, (uint)Call("DeviceState.Kernel", "WaitForSingleObject", second, 0u));

            Call("DeviceState.Kernel", "CloseHandle", first);
            Call("DeviceState.Kernel", "CloseHandle", second);
            IntPtr again = (IntPtr)Call("DeviceState.Kernel", "CreateEvent", IntPtr.Zero, false, false, name);
            Assert.NotEqual(183, Marshal.GetLastWin32Error());
            Call("DeviceState.Kernel", "CloseHandle", again);
        }

        [Fact]
        public void RegistryValuesAreKeptAndRemoved()
        {
            UIntPtr root = new UIntPtr(0x80000002u);
            string key = @"Software\DeviceTests\" + Guid.NewGuid().ToString("N");
            Assert.True((bool)Call("Common.RegistryHelper", "TryCreateKey", root, key));
            Assert.True((bool)Call("Common.RegistryHelper", "SetStringValue", root, key, "Path", @"\Program Files\Ä"));
            Assert.True((bool)Call("Common.RegistryHelper", "SetDwordValue", root, key, "Count", 7u));

            object[] text = { root, key.ToUpperInvariant(), "path", null };
            Assert.True((bool)Call("Common.RegistryHelper", "GetStringValue", text));
            Assert.Equal(@"\Program Files\Ä", ((string)text[3]).TrimEnd('\0'));
            object[] count = { root, key, "Count", 0u };
            Assert.True((bool)Call("Common.RegistryHelper", "GetDwordValue", count));
            Assert.Equal(7u, count[3]);

            Assert.True((bool)Call("Common.RegistryHelper", "DeleteKey", root, @"Software\DeviceTests"));
            Assert.False((bool)Call("Common.RegistryHelper", "KeyExists", root, key));
        }

        [Fact]
        public void PostedEventsReachTheCallbackWindow()
        {
            CallbackWindow window = new CallbackWindow();
            ManualResetEvent posted = new ManualResetEvent(false);
            window.SendEvent(delegate { posted.Set(); });
            IAsyncResult sent = window.BeginPostEvent(delegate { });
            Assert.True(posted.WaitOne(5000));
            Assert.True(sent.AsyncWaitHandle.WaitOne(5000));
            window.Dispose();
        }

        [Fact]
        public void FileCipherDecryptsWhatTheDeviceEncrypted()
        {
            byte[] key = { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
            byte[] plain = new byte[2345];
            new Random(4).NextBytes(plain);
            object[] args = { 0u, "", "", 1u, 0u };
            Call("Crypto.CryptoApi", "CryptAcquireContext", args);
            uint provider = (uint)args[0];
            args = new object[] { provider, 0x8003u, 0u, 0u, 0u };
            Call("Crypto.CryptoApi", "CryptCreateHash", args);
            uint hash = (uint)args[4];
            Call("Crypto.CryptoApi", "CryptHashData", hash, key, (uint)key.Length, 0u);
            args = new object[] { provider, 0x6602u, hash, 0u, 0u };
            Assert.True((bool)Call("Crypto.CryptoApi", "CryptDeriveKey", args));
            byte[] data = new byte[plain.Length + 8];
            Array.Copy(plain, data, plain.Length);
            args = new object[] { args[4], 0u, true, 0u, data, (uint)plain.Length, (uint)data.Length };
            Assert.True((bool)Call("Crypto.CryptoApi", "CryptEncrypt", args));
            Assert.Equal(2352u, args[5]);

            MemoryStream output = new MemoryStream();
            Assert.True((bool)Call("Common.FileCipher", "TransformStream", new MemoryStream(data, 0, 2352), output, key));
            Assert.Equal(plain, output.ToArray());

            output = new MemoryStream();
            Call("Common.FileCipher", "TransformStream", new MemoryStream(data, 0, 2352), output, new byte[] { 9 });
            Assert.NotEqual(plain, output.ToArray());
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace NativeInterop
{
    internal sealed class SmsApi
    {
        [DllImport("sms.dll", EntryPoint = "SmsOpen")]
        public static extern int SmsOpen(string provider, uint mode, ref IntPtr handle, ref IntPtr messageAvailableEvent);

        [DllImport("sms.dll", EntryPoint = "SmsSendMessage")]
        public static extern int SmsSendMessage(IntPtr handle, IntPtr serviceCenterAddress, byte[] destinationAddress, IntPtr validityPeriod, string data, uint dataSize, byte[] providerData, uint providerDataSize, int encoding, int options, ref uint messageId);

        [DllImport("sms.dll", EntryPoint = "SmsClose")]
        public static extern int SmsClose(IntPtr handle);

        private SmsApi()
        {
        }
    }
}

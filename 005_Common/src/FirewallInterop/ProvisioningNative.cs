/*
 * Declares aygshell functions for closing applications to free memory, processing configuration
 * XML, recognizing tap-and-hold gestures and managing shell notifications, with the structures and
 * flags they use. HtmlDialog drives the three notification calls. It fills a NotificationData and
 * pins its strings while calling NotificationAdd or NotificationUpdate, then later passes the same
 * clsid and dwID to NotificationRemove.
 */
using System;
using System.Runtime.InteropServices;

namespace FirewallInterop
{
    internal sealed class ProvisioningNative
    {
        public const uint SHRG_LONGDELAY = 8;
        public const uint GESTURE_TIMEOUT_MS = 1000;

        // DMProcessConfigXML flags
        public const uint CFGFLAG_PROCESS = 1;
        public const uint CFGFLAG_METADATA = 2;

        // Notification update mask
        public const uint SHNUM_HTML = 8;
        /// <summary>
        /// HtmlDialog's UPDATE_ALL mask of 31 covers the bits 1, 2, 4, 8 and 16, which include
        /// SHNUM_HTML and SHNUM_TITLE.
        /// </summary>
        public const uint SHNUM_TITLE = 16;

        // Notification flags
        public const uint SHNF_STRAIGHTTOTRAY = 1;
        public const uint SHNF_CRITICAL = 2;
        public const uint SHNF_RESERVED = 4;
        public const uint SHNF_FORCEMESSAGE = 8;
        public const uint SHNF_DISPLAYON = 16;
        public const uint SHNF_SILENT = 32;
        public const uint SHNF_HASMENU = 64;
        public const uint SHNF_TITLETIME = 128;
        public const uint SHNF_SPINNERS = 256;
        public const uint SHNF_ALERTONUPDATE = 512;

        // Soft key flags
        public const uint NOTIF_SOFTKEY_FLAGS_DISMISS = 0;
        public const uint NOTIF_SOFTKEY_FLAGS_HIDE = 1;
        public const uint NOTIF_SOFTKEY_FLAGS_STAYOPEN = 2;
        public const uint NOTIF_SOFTKEY_FLAGS_SUBMITFORM = 4;
        public const uint NOTIF_SOFTKEY_FLAGS_DISABLED = 8;

        public const int SHRG_NOTIFYPARENT = 2;

        // Dialog init flags
        public const uint SHIDIF_DONEBUTTON = 1;
        public const uint SHIDIF_SIZEDLG = 2;
        public const uint SHIDIF_SIPDOWN = 8;
        public const uint SHIDIF_FULLSCREENNOMENUBAR = 16;
        public const uint SHIDIF_EMPTYMENU = 32;
        public const uint SHIDIF_WANTSCROLLBAR = 64;
        public const uint SHIDIF_CANCELBUTTON = 128;
        public const uint SHIDIF_OPTION_256 = 256;
        public const uint SHIDIF_OPTION_512 = 512;
        public const uint SHIDIF_OPTION_1024 = 1024;

        /// <summary>
        /// MemoryHelper.HasEnoughMemory calls this with 2097152 bytes (2 MB) when less than that is
        /// physically free, and treats a false result as not enough memory.
        /// </summary>
        [DllImport("aygshell", EntryPoint = "SHCloseApps")]
        public static extern bool CloseApps(uint dwMemSought);

        /// <summary>
        /// The notification functions are bound by ordinal number rather than by name.
        /// </summary>
        [DllImport("aygshell.dll", EntryPoint = "#155")]
        public static extern int NotificationAdd(ref NotificationData data);

        [DllImport("aygshell.dll", EntryPoint = "#158")]
        public static extern int NotificationUpdate(uint updateMask, ref NotificationData data);

        [DllImport("aygshell.dll", EntryPoint = "#157")]
        public static extern int NotificationRemove(ref Guid clsid, uint id);

        [DllImport("aygshell.dll", EntryPoint = "DMProcessConfigXML", CharSet = CharSet.Unicode)]
        public static extern uint ProcessConfigXml(string configXml, uint flags, out IntPtr output);

        [DllImport("aygshell.dll", EntryPoint = "SHRecognizeGesture")]
        public static extern uint RecognizeGesture(GestureInfo info);

        private ProvisioningNative()
        {
        }

        /// <summary>
        /// Declared as a class, so RecognizeGesture receives it by reference; cbSize must hold its
        /// size in bytes before the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class GestureInfo
        {
            public uint cbSize;
            public IntPtr hwndClient = IntPtr.Zero;
            public int ptDownX;
            public int ptDownY;
            public uint dwFlags;
        }

        public enum NotificationPriority : int
        {
            Inform = 433,
            Iconic = 434,
        }

        public struct SoftKeyNotify
        {
            public unsafe char* pszTitle;
            public SoftKeyCommand skc;
        }

        /// <summary>
        /// The char* fields point straight at managed text, so strings must stay pinned and
        /// null-terminated for the length of each call. HtmlDialog leaves pszTodaySK and
        /// pszTodayExec null.
        /// </summary>
        public struct NotificationData
        {
            public uint cbStruct;
            public uint dwID;
            public int npPriority;
            public uint csDuration;
            public IntPtr hicon;
            public uint grfFlags;
            public Guid clsid;
            public IntPtr hwndSink;
            public unsafe char* pszHTML;
            public unsafe char* pszTitle;
            public int lParam;
            /// <summary>
            /// The soft key structures are embedded inline, matching the native layout.
            /// </summary>
            public SoftKeyNotify softKey1;
            public SoftKeyNotify softKey2;
            public unsafe char* pszTodaySK;
            public unsafe char* pszTodayExec;
        }

        public struct SoftKeyCommand
        {
            public uint wpCmd;
            public uint grfFlags;
        }
    }
}

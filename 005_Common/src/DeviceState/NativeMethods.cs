/*
 * Declares coredll imports for window messages and the message loop, window lookup and text,
 * device contexts, icons, key state and system settings, with the constants and structures they
 * take. In a message loop, Msg carries each message from PeekMessage or GetMessage through
 * TranslateMessage to DispatchMessage. Each GetDC is matched by a ReleaseDC on the same window.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace DeviceState {
    public class NativeMethods {

        /// <summary>
        /// wParam and lParam go as 32-bit unsigned values here. The IntPtr PostMessage overload
        /// below differs in parameter types and returns bool, and overload resolution picks between
        /// them by argument types.
        /// </summary>
        [DllImport("coredll", EntryPoint="SendMessage")]
        public static extern int SendMessage(IntPtr hwnd, uint message, uint wParam, uint lParam);

        [DllImport("coredll", EntryPoint="PostMessage")]
        public static extern int PostMessage(IntPtr hwnd, uint message, uint wParam, uint lParam);

        /// <summary>
        /// removeMessage of 1 takes the message off the queue and 0 leaves it; returns false at
        /// once when no message matches.
        /// </summary>
        [DllImport("coredll", EntryPoint="PeekMessage")]
        public static extern bool PeekMessage(out Msg msg, IntPtr hwnd, uint filterMin, uint filterMax, uint removeMessage);

        /// <summary>
        /// Returns a positive value for an ordinary message, 0 for the quit message and -1 on
        /// error, so a loop stops on anything below 1.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetMessageW")]
        public static extern int GetMessage(out Msg msg, IntPtr hwnd, uint filterMin, uint filterMax);

        [DllImport("coredll", EntryPoint="TranslateMessage")]
        public static extern bool TranslateMessage(out Msg msg);

        [DllImport("coredll", EntryPoint="DispatchMessage")]
        public static extern int DispatchMessage(ref Msg msg);

        [DllImport("coredll", EntryPoint="PostQuitMessage")]
        public static extern void PostQuitMessage(int exitCode);

        [DllImport("coredll", EntryPoint="LoadImage")]
        public static extern IntPtr LoadImage(IntPtr instance, string name, uint type, int width, int height, uint load);

        /// <summary>
        /// relation uses WindowRelation, whose First, Last, Next and Child values match the Window*
        /// constants below.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetWindow")]
        public static extern IntPtr GetWindow(IntPtr hwnd, WindowRelation relation);

        [DllImport("coredll", EntryPoint="GetCapture")]
        public static extern IntPtr GetCapture();

        [DllImport("coredll", EntryPoint="FindWindow")]
        public static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// Returns the id of the window's thread and writes the process id through processId.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetWindowThreadProcessId")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, ref uint processId);

        [DllImport("coredll", EntryPoint="PostMessage")]
        public static extern bool PostMessage(IntPtr hwnd, uint message, IntPtr wParam, IntPtr lParam);

        [DllImport("coredll", EntryPoint="SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("coredll", EntryPoint="SetWindowText")]
        public static extern int SetWindowText(IntPtr hwnd, string text);

        /// <summary>
        /// className needs a capacity of at least maxCount characters; the result is the number of
        /// characters copied.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetClassName")]
        public static extern int GetClassName(IntPtr hwnd, StringBuilder className, int maxCount);

        [DllImport("coredll", EntryPoint="GetParent")]
        public static extern IntPtr GetParent(IntPtr hwnd);

        [DllImport("coredll", EntryPoint="DestroyWindow")]
        public static extern bool DestroyWindow(IntPtr hwnd);

        [DllImport("coredll", EntryPoint="GetDeviceCaps")]
        public static extern int GetDeviceCaps(IntPtr hdc, int index);

        [DllImport("coredll", EntryPoint="GetSystemMetrics")]
        public static extern int GetSystemMetrics(int index);

        [DllImport("coredll", EntryPoint="GetDC")]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport("coredll", EntryPoint="ReleaseDC")]
        public static extern bool ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("coredll", EntryPoint="DrawIconEx")]
        public static extern bool DrawIconEx(IntPtr hdc, int x, int y, IntPtr icon, int width, int height, uint step, int flickerFreeBrush, uint flags);

        [DllImport("coredll.dll", EntryPoint="LoadIcon")]
        public static extern IntPtr LoadIcon(IntPtr instance, string iconName);

        [DllImport("coredll", EntryPoint="DestroyIcon")]
        public static extern bool DestroyIcon(IntPtr icon);

        /// <summary>
        /// pointsRetrieved returns how many entries of points were filled, up to bufferPoints.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="GetMouseMovePoints")]
        public static extern bool GetMouseMovePoints(Point[] points, uint bufferPoints, ref uint pointsRetrieved);

        [DllImport("coredll.dll", EntryPoint="SystemIdleTimerReset")]
        public static extern void SystemIdleTimerReset();

        [DllImport("coredll.dll", EntryPoint="SystemParametersInfo")]
        public static extern bool SystemParametersInfo(uint action, uint parameter, StringBuilder value, uint winIni);

        [DllImport("coredll", EntryPoint="DrawFrameControl")]
        public static extern bool DrawFrameControl(IntPtr hdc, ref Geometry.Quad rect, uint type, uint state);

        /// <summary>
        /// The high bit of the result, which makes it negative, is set while the key is down; the
        /// low bit tracks toggling.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetKeyState")]
        public static extern short GetKeyState(int virtualKey);

        // Fields
        public const int ControlCodeBase = 0x40000000;
        /// <summary>
        /// ControlCode5 is ControlCodeBase | 5 and ControlCode13 is ControlCodeBase | 0x0d.
        /// </summary>
        public const int ControlCode5 = 0x40000005;
        public const int ControlCode13 = 0x4000000d;
        public const ushort Flag1 = 1;
        public const ushort Flag2 = 2;
        public const ushort Flag4 = 4;
        public const ushort Flag8 = 8;
        public const ushort Flag16 = 0x10;
        public const ushort Flag32 = 0x20;
        public const ushort Flag64 = 0x40;
        /// <summary>
        /// Flags6 is Flag2 | Flag4 and Flags7 is Flag1 | Flag2 | Flag4; Mask63 and Mask127 cover
        /// the lowest six and seven bits.
        /// </summary>
        public const ushort Flags6 = 6;
        public const ushort Flags7 = 7;
        public const ushort Mask63 = 0x3f;
        public const ushort Mask127 = 0x7f;
        public const uint ParameterId = 222;
        public const int Level0 = 0;
        public const int Level1 = 1;
        public const int Level2 = 2;
        public const int Level3 = 3;
        /// <summary>
        /// Hot-key message and its modifier bits; for example, ModifierAlt | ModifierShift is 5.
        /// </summary>
        public const int HotKeyMessage = 0x312;
        public const int ModifierAlt = 1;
        public const int ModifierControl = 2;
        public const int ModifierShift = 4;
        public const int ModifierWin = 8;
        public const int ModifierKeyUp = 0x1000;
        public const int VirtualKeyShift = 0x10;
        public const int VirtualKeyControl = 0x11;
        /// <summary>
        /// ShowWindow commands.
        /// </summary>
        public const int ShowHide = 0;
        public const int ShowNormal = 1;
        public const int ShowNoActivate = 4;
        public const int Show = 5;
        public const int Minimize = 6;
        public const int ShowNa = 8;
        public const int WindowFirst = 0;
        public const int WindowLast = 1;
        public const int WindowNext = 2;
        public const int WindowChild = 5;
        public const int WindowEnabledPopup = 6;
        /// <summary>
        /// GetDeviceCaps indexes for horizontal and vertical dots per inch.
        /// </summary>
        public const int LogPixelsX = 88;
        public const int LogPixelsY = 0x5a;
        /// <summary>
        /// GetSystemMetrics indexes for the large and small icon sizes.
        /// </summary>
        public const int IconWidthMetric = 11;
        public const int IconHeightMetric = 12;
        public const int SmallIconWidthMetric = 0x31;
        public const int SmallIconHeightMetric = 50;
        /// <summary>
        /// DrawIconEx flags; DrawNormal is DrawMask | DrawImage.
        /// </summary>
        public const int DrawMask = 1;
        public const int DrawImage = 2;
        public const int DrawNormal = 3;
        public const int KeyUpMessage = 0x101;
        public const int CharMessage = 0x102;
        /// <summary>
        /// DrawFrameControl caption-button states; ButtonFrame is a frame type, not a state.
        /// </summary>
        public const int CaptionClose = 0;
        public const int CaptionMin = 1;
        public const int CaptionMax = 2;
        public const int CaptionRestore = 3;
        public const int CaptionHelp = 4;
        public const int CaptionOk = 5;
        public const int ButtonFrame = 4;
        public const int NoState = 0;
        public const int UserMessage = 0x400;
        public const int KeyDownMessage = 0x100;
        public const int CustomMessage = 0x157;
        /// <summary>
        /// Message number for passing a data block to another window.
        /// </summary>
        public const int CopyDataMessage = 0x4a;

        private NativeMethods() {
        }

        // Nested Types
        public struct Msg {
            /// <summary>
            /// The field order follows the native message record; PointX and PointY are the cursor
            /// position when the message was posted.
            /// </summary>
            public IntPtr Hwnd;
            public uint Message;
            public IntPtr WParam;
            public IntPtr LParam;
            public uint Time;
            public int PointX;
            public int PointY;
        }

        public enum WindowRelation : int {
            First = 0,
            Last = 1,
            Next = 2,
            Previous = 3,
            Owner = 4,
            Child = 5
        }

        public struct MessageInfo {
            public uint Code;
            public uint Time;
            public IntPtr Data;
        }
    }
}

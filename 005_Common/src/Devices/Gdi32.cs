/*
 * Declares coredll GDI imports for device contexts, drawing, text measurement, bitmaps, fonts,
 * pens, brushes, blending and gradient fills, with the structures and flag sets they take. Colors
 * passed as uint are COLORREF values laid out 0x00BBGGRR. A DC from CreateCompatibleDC is freed
 * with DeleteDC. Objects from CreatePen, CreateSolidBrush, CreatePatternBrush,
 * CreateCompatibleBitmap and CreateFontIndirect are freed with DeleteObject once selected out.
 * Stock objects are not deleted. SelectObject returns the object it replaced, which is selected
 * back in before the new one is deleted.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Devices {
    public sealed class Gdi32 {

        /// <summary>
        /// size is the byte size of the struct to fill, such as Marshal.SizeOf of BitmapData.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetObject")]
        public static extern int GetObject(IntPtr obj, int size, ref Catalog.GdiApi.BitmapData bitmap);
        /// <summary>
        /// Returns the pixel as a COLORREF.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetPixel")]
        public static extern uint GetPixel(IntPtr hdc, int x, int y);
        [DllImport("coredll", EntryPoint="SetTextColor")]
        public static extern uint SetTextColor(IntPtr hdc, uint color);
        [DllImport("coredll", EntryPoint="SetBkColor")]
        public static extern uint SetBkColor(IntPtr hdc, uint color);
        /// <summary>
        /// A count of -1 draws up to the end of the string; with GdiApi.TextCalcRect set, rect is
        /// adjusted to fit the text and nothing is drawn.
        /// </summary>
        [DllImport("coredll", EntryPoint="DrawText")]
        public static extern int DrawText(IntPtr hdc, string text, int count, ref DeviceState.Geometry.Quad rect, uint format);
        /// <summary>
        /// fit and dx may be IntPtr.Zero when those outputs are not wanted; size receives the
        /// extent of the first count characters.
        /// </summary>
        [DllImport("coredll", EntryPoint="GetTextExtentExPoint")]
        public static extern bool GetTextExtentExPoint(IntPtr hdc, string text, int count, int maxExtent, IntPtr fit, IntPtr dx, ref TextSize size);
        [DllImport("coredll", EntryPoint="GetTextMetrics")]
        public static extern bool GetTextMetrics(IntPtr hdc, ref Catalog.GdiApi.TextMetric metrics);
        /// <summary>
        /// Copies the source rectangle, stretching it if the sizes differ, and skips every pixel
        /// equal to transparentColor.
        /// </summary>
        [DllImport("coredll", EntryPoint="TransparentImage")]
        public static extern bool TransparentImage(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr source, int xSrc, int ySrc, int widthSrc, int heightSrc, uint transparentColor);
        [DllImport("coredll", EntryPoint="BitBlt")]
        public static extern bool BitBlt(IntPtr hdcDest, int xDest, int yDest, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, uint rasterOperation);
        [DllImport("coredll", EntryPoint="StretchBlt")]
        public static extern bool StretchBlt(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, int rasterOperation);
        /// <summary>
        /// count is the number of points used from the array.
        /// </summary>
        [DllImport("coredll", EntryPoint="Polyline")]
        public static extern bool Polyline(IntPtr hdc, DeviceState.Geometry.Point2[] points, int count);
        /// <summary>
        /// Takes the 92-byte block from GdiApi.LogFont.ToBytes and returns a font handle, or
        /// IntPtr.Zero on failure.
        /// </summary>
        [DllImport("coredll", EntryPoint="CreateFontIndirect")]
        public static extern IntPtr CreateFontIndirect(byte[] logFont);
        [DllImport("coredll", EntryPoint="CreateCompatibleDC")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);
        [DllImport("coredll", EntryPoint="CreateCompatibleBitmap")]
        public static extern IntPtr CreateCompatibleBitmap(IntPtr hdc, int width, int height);
        [DllImport("coredll", EntryPoint="CreatePen")]
        public static extern IntPtr CreatePen(int style, int width, uint color);
        [DllImport("coredll", EntryPoint="GetStockObject")]
        public static extern IntPtr GetStockObject(int index);
        [DllImport("coredll", EntryPoint="SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);
        [DllImport("coredll", EntryPoint="DeleteObject")]
        public static extern IntPtr DeleteObject(IntPtr obj);
        [DllImport("coredll", EntryPoint="FillRect")]
        public static extern int FillRect(IntPtr hdc, ref DeviceState.Geometry.Quad rect, IntPtr brush);
        [DllImport("coredll", EntryPoint="Rectangle")]
        public static extern bool Rectangle(IntPtr hdc, int left, int top, int right, int bottom);
        [DllImport("coredll", EntryPoint="RoundRect")]
        public static extern bool RoundRect(IntPtr hdc, int left, int top, int right, int bottom, int width, int height);
        [DllImport("coredll", EntryPoint="AlphaBlend")]
        public static extern bool AlphaBlend(IntPtr hdcDest, int xDest, int yDest, int widthDest, int heightDest, IntPtr hdcSrc, int xSrc, int ySrc, int widthSrc, int heightSrc, Color4 blend);
        /// <summary>
        /// vertexCount and meshCount give the used lengths of the arrays; each mesh entry names two
        /// vertices by index.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint="GradientFill")]
        public static extern bool GradientFill(IntPtr hdc, Vertex[] vertices, uint vertexCount, GradientTriangle[] mesh, uint meshCount, uint mode);
        [DllImport("coredll", EntryPoint="CreateSolidBrush")]
        public static extern IntPtr CreateSolidBrush(uint color);
        [DllImport("coredll", EntryPoint="CreatePatternBrush")]
        public static extern IntPtr CreatePatternBrush(IntPtr bitmap);
        [DllImport("coredll", EntryPoint="GetDeviceCaps")]
        public static extern int GetDeviceCaps(IntPtr hdc, int index);
        [DllImport("coredll", EntryPoint="DeleteDC")]
        public static extern int DeleteDC(IntPtr hdc);

        private Gdi32() {
        }

        // Nested Types
        public struct Color4 {
            /// <summary>
            /// AlphaBlend receives these four bytes by value, in the native order: operation,
            /// flags, constant alpha, alpha format. With AlphaFormat.SourceAlpha the per-pixel
            /// alpha is used, and a constant alpha of 255 applies it unscaled.
            /// </summary>
            private byte blendOperation;
            private byte blendFlags;
            private byte sourceConstantAlpha;
            private byte alphaFormat;
            public Color4(byte operation, byte flags, byte constantAlpha, byte format) {
                this.blendOperation = operation;
                this.blendFlags = flags;
                this.sourceConstantAlpha = constantAlpha;
                this.alphaFormat = format;
            }
        }

        public struct Vertex {
            public int X;
            public int Y;
            public ushort Red;
            public ushort Green;
            public ushort Blue;
            public ushort Alpha;
            /// <summary>
            /// Passes the 8-bit Color channels on to the other constructor.
            /// </summary>
            public Vertex(int x, int y, Color color) : this(x, y, (ushort) color.R, (ushort) color.G, (ushort) color.B, (ushort) color.A) {
            }

            /// <summary>
            /// Native vertex channels are 16-bit, so each 8-bit value moves into the high byte:
            /// 0xFF becomes 0xFF00 and 0x80 becomes 0x8000. For values above 0xFF, the cast drops
            /// the bits shifted past 16.
            /// </summary>
            public Vertex(int x, int y, ushort red, ushort green, ushort blue, ushort alpha) {
                this.X = x;
                this.Y = y;
                this.Red = (ushort) (red << 8);
                this.Green = (ushort) (green << 8);
                this.Blue = (ushort) (blue << 8);
                this.Alpha = (ushort) (alpha << 8);
            }
        }

        /// <summary>
        /// Indexes into the GradientFill vertex array for two opposite corners of one rectangle.
        /// </summary>
        public struct GradientTriangle {
            public uint UpperLeft;
            public uint LowerRight;
            public GradientTriangle(uint upperLeft, uint lowerRight) {
                this.UpperLeft = upperLeft;
                this.LowerRight = lowerRight;
            }
        }

        /// <summary>
        /// GetStockObject indexes; stock objects are shared and are not deleted.
        /// </summary>
        public class StockObjects {
            public const uint WhiteBrush = 0;
            public const uint LightGrayBrush = 1;
            public const uint GrayBrush = 2;
            public const uint DarkGrayBrush = 3;
            public const uint BlackBrush = 4;
            public const uint NullBrush = 5;
            public const uint WhitePen = 6;
            public const uint ExtendedObject = 0x4000;
            private StockObjects() {
            }
        }

        /// <summary>
        /// Etched and Combined both equal Raised | Sunken (0x30); Default and Normal equal Raised,
        /// and Alternate equals Bump.
        /// </summary>
        public class EdgeFlags {
            public const uint Raised = 0x10;
            public const uint Sunken = 0x20;
            public const uint Etched = 0x30;
            public const uint Bump = 0x40;
            public const uint Flat = 0x80;
            public const uint Combined = 0x30;
            public const uint Default = 0x10;
            public const uint Alternate = 0x40;
            public const uint Normal = 0x10;
            private EdgeFlags() {
            }
        }

        /// <summary>
        /// Near is zero; Center and Far are the bits 0x1000 and 0x2000.
        /// </summary>
        public class AlignFlags {
            public const uint Near = 0;
            public const uint Center = 4096;
            public const uint Far = 8192;
            private AlignFlags() {
            }
        }

        /// <summary>
        /// Single bits 16 to 21; AltBit18 equals Bit18.
        /// </summary>
        public class ExtendedFlags {
            public const uint Bit16 = 0x10000;
            public const uint Bit17 = 0x20000;
            public const uint Bit18 = 0x40000;
            public const uint AltBit18 = 0x40000;
            public const uint Bit19 = 0x80000;
            public const uint Bit20 = 0x100000;
            public const uint Bit21 = 0x200000;
            private ExtendedFlags() {
            }
        }

        /// <summary>
        /// Over (0) is the source-over operation; AlphaFormat.SourceAlpha (1) says the source
        /// carries per-pixel alpha.
        /// </summary>
        public enum BlendOperation : byte {
            Over = 0
        }

        public enum AlphaFormat : byte {
            SourceAlpha = 1
        }

        /// <summary>
        /// Width and height written by GetTextExtentExPoint.
        /// </summary>
        public struct TextSize {
            public int Width;
            public int Height;
        }

        public enum GradientFillEnum : int {
            Mode1 = 1,
            Mode2 = 2,
            Mode3 = 3,
            Mode4 = 4,
            Mode5 = 5,
            Mode6 = 6,
            Mode7 = 7,
            Mode8 = 8,
            Mode9 = 9,
            Mode10 = 10,
            Mode11 = 11,
            ModeLimit = 0x7d00
        }

        public enum BlendFlags : byte {
            None = 0
        }

        /// <summary>
        /// RgbColors means color entries are literal RGB values, and PaletteColors means they index
        /// the selected palette.
        /// </summary>
        public enum DIBColors : int {
            RgbColors = 0,
            PaletteColors = 1
        }
    }
}

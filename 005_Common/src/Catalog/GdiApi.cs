/*
 * Supplies GDI constants, a SelectObject import and managed mirrors of native font, text-metric
 * and bitmap structures for platform calls into coredll. LogFont is the only type with behavior.
 * ToBytes packs it into the 92-byte block that Gdi32.CreateFontIndirect takes, and FromBytes
 * unpacks a block of the same size back into its fields. TextMetric and BitmapData are filled by
 * reference through Gdi32.GetTextMetrics and Gdi32.GetObject. The text-format and raster-operation
 * constants fit the format and rasterOperation parameters of Gdi32.DrawText and BitBlt.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Catalog {
    public sealed class GdiApi {

        // Fields
        public const uint TextLeft = 0;
        /// <summary>
        /// DrawText format bits: TextLeft and TextTop are zero, so OR-ing them in only names the
        /// default; TextCalcRect makes DrawText measure and adjust the rectangle instead of
        /// drawing.
        /// </summary>
        public const uint TextTop = 0;
        public const uint TextSingleLine = 0x20;
        public const uint TextCalcRect = 0x400;
        public const uint TextWordBreak = 0x10;
        /// <summary>
        /// Raster operations: SourceCopy copies the source, SourceInvert XORs it with the
        /// destination, SourceAnd ANDs it and SourcePaint ORs it.
        /// </summary>
        public const uint SourceCopy = 0xcc0020;
        public const uint SourceInvert = 0x660046;
        public const uint SourceAnd = 0x8800c6;
        public const uint SourcePaint = 0xee0086;
        /// <summary>
        /// Font weights for LogFont.Weight: 400 is regular and 700 is bold.
        /// </summary>
        public const int WeightNormal = 400;
        public const int WeightBold = 700;
        public const int DefaultCharset = 1;
        public const int OutDefaultPrecision = 0;
        public const int ClipDefaultPrecision = 0;
        public const int DefaultQuality = 0;
        public const int DefaultPitch = 0;
        public const int DontCareFamily = 0;
        /// <summary>
        /// GetDeviceCaps index for vertical dots per inch; it has the same value as
        /// NativeMethods.LogPixelsY (0x5a).
        /// </summary>
        public const int LogPixelsY = 90;
        public const int ReferenceDpi = 120;
        public const int LargeFontSize = 15;
        public const int SmallFontSize = 12;
        public const int MediumFontSize = 14;
        public const int ThinLine = 1;
        public const int ThickLine = 2;
        public const int Padding = 7;
        public const int Margin = 5;
        public const int CopyPen = 13;
        public const int SolidPen = 0;
        public const int NullPen = 5;

        [DllImport("coredll", EntryPoint="SelectObject")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr obj);

        private GdiApi() {
        }

        // Nested Types
        public struct LogFont {
            /// <summary>
            /// Fields are serialized in declaration order: five 4-byte integers at offsets 0 to 19,
            /// eight single bytes at 20 to 27, and FaceName as UTF-16 from offset 28 (0x1c), for 92
            /// bytes in all.
            /// </summary>
            public int Height;
            public int Width;
            public int Escapement;
            public int Orientation;
            public int Weight;
            public byte Italic;
            public byte Underline;
            public byte StrikeOut;
            public byte CharSet;
            public byte OutPrecision;
            public byte ClipPrecision;
            public byte Quality;
            public byte PitchAndFamily;
            public string FaceName;
            /// <summary>
            /// Writes through a MemoryStream that wraps the returned array, so every write lands
            /// directly in buffer. FaceName must not be null. A shorter name leaves the rest of its
            /// 64-byte slot zero; for example, "Tahoma" fills 12 bytes and bytes 40 to 91 stay
            /// zero.
            /// </summary>
            public byte[] ToBytes() {
                byte[] buffer = new byte[0x5c];
                for (int num = 0; num < buffer.Length; num++) {
                    buffer[num] = 0;
                }
                using (MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length, true, true)) {
                    Write(stream, this.Height);
                    Write(stream, this.Width);
                    Write(stream, this.Escapement);
                    Write(stream, this.Orientation);
                    Write(stream, this.Weight);
                    stream.WriteByte(this.Italic);
                    stream.WriteByte(this.Underline);
                    stream.WriteByte(this.StrikeOut);
                    stream.WriteByte(this.CharSet);
                    stream.WriteByte(this.OutPrecision);
                    stream.WriteByte(this.ClipPrecision);
                    stream.WriteByte(this.Quality);
                    stream.WriteByte(this.PitchAndFamily);
                    // A name longer than 32 characters is cut to 32, and the cut is stored back
                    // into this struct; 28 + 64 bytes fills the fixed 92-byte stream exactly, and
                    // that stream cannot grow.
                    if (this.FaceName.Length > 0x20) {
                        this.FaceName = this.FaceName.Substring(0, 0x20);
                    }
                    Write(stream, this.FaceName);
                }
                return buffer;
            }

            /// <summary>
            /// Writes the four bytes of value in the machine's byte order, as BitConverter produces
            /// them.
            /// </summary>
            private static void Write(MemoryStream stream, int value) {
                stream.Write(BitConverter.GetBytes(value), 0, 4);
            }

            /// <summary>
            /// Writes UTF-16 with no terminator; any terminator comes from the zeroed bytes that
            /// follow.
            /// </summary>
            private static void Write(MemoryStream stream, string value) {
                byte[] bytes = Encoding.Unicode.GetBytes(value);
                stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Returns false and changes nothing unless data is exactly 92 bytes long. Otherwise it
            /// reads the five integers at offsets 0, 4, 8, 12 and 16, moves the stream to offset 20
            /// for the eight bytes, and decodes FaceName from all 64 bytes at offset 28. FaceName
            /// therefore keeps trailing zero characters and always has 32 characters.
            /// </summary>
            public bool FromBytes(byte[] data) {
                if (data.Length != 0x5c) {
                    return false;
                }
                using (MemoryStream stream = new MemoryStream(data)) {
                    int num = 0;
                    this.Height = BitConverter.ToInt32(data, num);
                    num += 4;
                    this.Width = BitConverter.ToInt32(data, num);
                    num += 4;
                    this.Escapement = BitConverter.ToInt32(data, num);
                    num += 4;
                    this.Orientation = BitConverter.ToInt32(data, num);
                    num += 4;
                    this.Weight = BitConverter.ToInt32(data, num);
                    num += 4;
                    stream.Position = num;
                    this.Italic = (byte) stream.ReadByte();
                    this.Underline = (byte) stream.ReadByte();
                    this.StrikeOut = (byte) stream.ReadByte();
                    this.CharSet = (byte) stream.ReadByte();
                    this.OutPrecision = (byte) stream.ReadByte();
                    this.ClipPrecision = (byte) stream.ReadByte();
                    this.Quality = (byte) stream.ReadByte();
                    this.PitchAndFamily = (byte) stream.ReadByte();
                    this.FaceName = Encoding.Unicode.GetString(data, 0x1c, 0x40);
                }
                return true;
            }
        }

        /// <summary>
        /// Gdi32.GetTextMetrics fills this by position, so the field order must stay as declared.
        /// </summary>
        public struct TextMetric {
            public int Height;
            public int Ascent;
            public int Descent;
            public int InternalLeading;
            public int ExternalLeading;
            public int AverageCharWidth;
            public int MaxCharWidth;
            public int Weight;
            public int Overhang;
            public int DigitizedAspectX;
            public int DigitizedAspectY;
            public char FirstChar;
            public char LastChar;
            public char DefaultChar;
            public char BreakChar;
            public byte Italic;
            public byte Underlined;
            public byte StruckOut;
            public byte PitchAndFamily;
            public byte CharSet;
        }

        /// <summary>
        /// Gdi32.GetObject fills this for a bitmap handle; WidthBytes is the byte length of one
        /// scan line.
        /// </summary>
        public struct BitmapData {
            public int Type;
            public int Width;
            public int Height;
            public int WidthBytes;
            public ushort Planes;
            public ushort BitsPerPixel;
            public IntPtr Bits;
        }

        /// <summary>
        /// Managed form of a device-independent bitmap header; Size holds the header's own byte
        /// size.
        /// </summary>
        public struct BitmapInfoHeader {
            public uint Size;
            public int Width;
            public int Height;
            public ushort Planes;
            public ushort BitCount;
            public uint Compression;
            public uint SizeImage;
            public int XPelsPerMeter;
            public int YPelsPerMeter;
            public uint ColorsUsed;
            public uint ColorsImportant;
        }
    }
}

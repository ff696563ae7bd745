/*
 * Defines MaxPath (260 characters) and two sequential structs laid out like the native RECT and
 * POINT, which Gdi32's DrawText, FillRect and Polyline and NativeMethods.DrawFrameControl pass to
 * native code.
 */
namespace DeviceState {
    public sealed class Geometry {

        // Fields
        public const int MaxPath = 260;

        private Geometry() {
        }

        // Nested Types
        public struct Quad {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
            /// <summary>
            /// Takes edges, not a size: Quad(0, 0, 10, 5) spans 10 by 5.
            /// </summary>
            public Quad(int left, int top, int right, int bottom) {
                this.Left = left;
                this.Top = top;
                this.Right = right;
                this.Bottom = bottom;
            }
        }

        public struct Point2 {
            public int X;
            public int Y;
            public Point2(int x, int y) {
                this.X = x;
                this.Y = y;
            }
        }
    }
}

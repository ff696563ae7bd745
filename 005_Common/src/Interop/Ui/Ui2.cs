/*
 * Holds internal flag constants, each a single bit from 0x1 to 0x2000, in a class that cannot be
 * instantiated. Each Alt-named constant repeats its partner's value, so Flag64 | AltFlag64 is
 * still 0x40.
 */
namespace Interop.Ui {
    internal sealed class Ui2 {

        // Fields
        public const uint FlagBase = 1;
        public const uint Flag2 = 2;
        public const uint Flag4 = 4;
        public const uint Flag16 = 0x10;
        public const uint Window = 0x20;
        public const uint Flag64 = 0x40;
        public const uint AltFlag64 = 0x40;
        public const uint Flag128 = 0x80;
        public const uint Flag256 = 0x100;
        public const uint Flag512 = 0x200;
        public const uint AltFlag512 = 0x200;
        public const uint Flag1024 = 0x400;
        public const uint AltFlag1024 = 0x400;
        public const uint Flag2048 = 0x800;
        public const uint Flag4096 = 0x1000;
        public const uint AltFlag4096 = 0x1000;
        public const uint Flag8192 = 0x2000;
        public const uint AltFlag8192 = 0x2000;

        private Ui2() {
        }
    }
}

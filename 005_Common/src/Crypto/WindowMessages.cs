/*
 * Holds standard window message numbers, from 0x400, where application-defined messages start, to
 * 0x12 for quit; the class cannot be instantiated.
 */
namespace Crypto {
    public sealed class WindowMessages {

        // Fields
        public const int User = 0x400;
        public const int Command = 0x111;
        public const int LeftButtonDown = 0x201;
        public const int Close = 0x10;
        public const int Help = 0x53;
        public const int Quit = 0x12;

        private WindowMessages() {
        }
    }
}

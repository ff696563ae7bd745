/*
 * Holds four named integer constants in a class whose private constructor blocks instances.
 */
namespace Interop.Shell {
    public sealed class Shell2 {

        // Fields
        public const int DrawFrameControl = 55;
        public const int DestroyWindow = 183;
        public const int DestroyIcon = 50;
        public const int AuxiliaryCode = 122;

        private Shell2() {
        }
    }
}

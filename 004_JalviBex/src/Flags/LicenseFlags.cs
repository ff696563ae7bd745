using System;

namespace Flags
{
    internal sealed class LicenseFlags
    {
        public const int FlagTwo = 2;
        public const int FlagFour = 4;
        public const int FlagSixteen = 16;
        public const int CryptoApi = 32;
        public const int FlagSixtyFour = 64;

        private LicenseFlags()
        {
        }
    }
}

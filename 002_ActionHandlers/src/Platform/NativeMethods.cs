namespace Platform
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The device's user verification (its local authentication subsystem): the password prompt
    /// that guards the anti-theft settings and the exit.
    /// </summary>
    internal sealed class NativeMethods
    {
        /// <summary>
        /// The authentication event of the program, whose policy the device keeps under
        /// Comm\Security\LASSD\AE.
        /// </summary>
        public static readonly Guid Signature = new Guid("50C13377-C66D-400C-889E-C316FC4AB374");

        private NativeMethods()
        {
        }

        /// <summary>
        /// The text the anti-theft settings keep with the owner's details must not be empty.
        /// (Nothing in the code says more about it.)
        /// </summary>
        public static bool IsLicenseValid(string value)
        {
            return value != null && value.Trim().Length > 0;
        }

        /// <returns>Nonzero when the user is verified.</returns>
        [DllImport("coredll.dll", EntryPoint = "VerifyUser", SetLastError = true)]
        public static extern int ShowConfirmation(byte[] authenticationEvent, string displayText, IntPtr parent, uint options, IntPtr extended);
    }
}

using System;
using System.Drawing;
using System.IO;

namespace App.Platform
{
    /// <summary>
    /// FileSystemIconLibrary class internal interface
    /// </summary>
    internal interface IImageSource : IDisposable
    {
        /// <summary>
        /// Gets an icon from directory by reasource ID.
        /// </summary>
        /// <param name="icon">Resource ID for icon, as int</param>
        /// <param name="size">Size for icon</param> 
        System.IO.Stream LoadStyleStream(ScanPhase icon, Size size);

        /// <summary>
        /// Gets an icon from internal icon library.
        /// </summary>
        /// <param name="img">Document icon ID</param>
        /// <param name="size">Size for icon</param>
        Stream LoadTypeStream(ImageKind img, Size size);

        /// <summary>
        /// Gets an icon from internal icon library as bitmap. Uses the internal cache.
        /// </summary>
        /// <param name="img">Document icon ID</param>
        Bitmap GetBitmap(ImageKind img, Size size);
    }

    public sealed class RegistrySettings
    {
        const string SHELL = @"Software\JalviBex\Mobile Security";
        private RegistrySettings()
        { }
        static public string RootKey()
        {
            return SHELL;
        }

        //Keys
        static public string CultureName()
        {
            return "CultureName";
        }
        static public string ForceCulture()
        {
            return "ForceCulture";
        }
        static public string HighResIcons()
        {
            return "HighResIcons";
        }


        static public string Disclaimer()
        {
            return "Disclaimer";
        }

        static public string UserInitiatedRestart()
        {
            return "UserInitiatedRestart";
        }
        static public string DmBuild()
        {
            return "DmBuild";
        }
        static public string Reboot()
        {
            return "Reboot";
        }
        static public string SelfUpdate()
        {
            return "SelfUpdate";
        }
        static public string ActivationDone()
        {
            return "ActivationDone";
        }
        static public string LastUpdateDate()
        {
            return "LastUpdateDate";
        }
        static public string Title()
        {
            return "Title";
        }
        static public string AppVerMajor()
        {
            return "AppVerMajor";
        }
        static public string AppVerMinor()
        {
            return "AppVerMinor";
        }
        static public string AppVerBuild()
        {
            return "AppVerBuild";
        }

        static public string AppCustomerName()
        {
            return "AppCustName";
        }

        static public string ApplicationsKeyPath()
        {
            return @"Software\JalviBex\Applications\0";
        }

        static public string AppPath()
        {
            return "AppPath";
        }
        static public string AppName()
        {
            return "AppName";
        }

        static public string Provider()
        {
            return "Provider";
        }

        static public string LogFileFolder()
        {
            return "LogFileFolder";
        }
        static public string AutsEnabled()
        {
            return "AutsEnabled";
        }
    }
}

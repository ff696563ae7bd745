/*
 * Supplies registry subkey paths and value names as constant strings returned from static methods,
 * so callers read and write settings under shared names. The private constructor leaves no way to
 * create an instance; only the static members are meant to be used.
 */
using System;
using System.Drawing;
using System.IO;

namespace App.Platform
{
    public sealed class RegistrySettings
    {
        /// <summary>
        /// Subkey path relative to a hive; this class does not open keys, so callers choose the
        /// hive.
        /// </summary>
        const string SHELL = @"Software\JalviBex\Mobile Security";
        /// <summary>
        /// Private, so the type serves only as a holder for its static members.
        /// </summary>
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

        /// <summary>
        /// The stored value name is "AppCustName", which differs from the method name; code reading
        /// existing values must use the returned string.
        /// </summary>
        static public string AppCustomerName()
        {
            return "AppCustName";
        }

        /// <summary>
        /// A separate subkey path that is not under RootKey; AppPath and AppName below are
        /// presumably value names read from it.
        /// </summary>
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

/*
 * Stores received license payloads as numbered packet files and later imports them.
 * SaveLicenseFile writes a payload under the first free name in either the temp database folder or
 * the incoming update folder. RecoverPendingFiles moves packets from the temp folder into the
 * incoming folder and deletes the temp folder. Then, if any packet exists and the Dispatcher
 * allows an update, it imports the incoming folder and deletes it. Both public entry points hold
 * the Dispatcher's temporary-file lock for their whole run and release it in finally.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace JalviBex.Mobile.AntiVirus
{
    using App.Device;
    using App.Platform;
    
    internal class LicenseFileStore
    {
        public LicenseFileStore()
        {
        } // End Of LicenseFileStore

        /// <summary>
        /// Returns true only when the whole payload was written. Any failure is swallowed and
        /// yields false. That includes GetFreePacketFilePath returning null because the folder
        /// could not be created or all 999 names are taken, since File.Create then throws.
        /// </summary>
        public static bool SaveLicenseFile(byte[] patternsRulesPull, bool useTempDatabaseFolder)
        {
            bool isUpdateComplete = false;
            // The lock is taken before a free name is chosen, so the existence check and the
            // create happen under the same lock.
            Dispatcher.GetInstance().LockTemporaryFiles();

            try
            {
                using (FileStream fs = File.Create(GetFreePacketFilePath(useTempDatabaseFolder)))
                {
                    fs.Write(patternsRulesPull, 0, patternsRulesPull.Length);
                    fs.Close();
                }
                isUpdateComplete = true;
            }
            catch
            {
            }
            finally
            {
                Dispatcher.GetInstance().UnlockTemporaryFiles();
            }

            return isUpdateComplete;
        } //  End Of SaveLicenseFile

        /// <summary>
        /// Unlike SaveLicenseFile, exceptions from Done are not caught here; only the unlock is
        /// guaranteed.
        /// </summary>
        public bool RecoverPendingFiles(out bool isSosdemActivationAndUpdate)
        {
            bool r = false;
            Dispatcher.GetInstance().LockTemporaryFiles();

            try
            {
                r = Done(out isSosdemActivationAndUpdate);
            }
            finally
            {
                Dispatcher.GetInstance().UnlockTemporaryFiles();
            }

            return r;
        } //  End OF RecoverPendingFiles

        /// <summary>
        /// Returns true only when ImportFiles succeeded. The out flag is true when at least one
        /// packet was moved from the temp folder, or when none was but the incoming folder already
        /// holds packets.
        /// </summary>
        private bool Done(out bool isSosdemActivationAndUpdate)
        {
            bool isParsingSuccessful = false;
            isSosdemActivationAndUpdate = false;

            if (System.IO.Directory.Exists(AppPaths.TempDatabaseFolder()))
            {
                string[] updFiles = GetPacketFiles(AppPaths.TempDatabaseFolder());

                foreach (string updFile in updFiles)
                {
                    try
                    {
                        // Each packet gets a fresh free name in the incoming folder, so a move
                        // never overwrites an existing packet; a failed move is skipped and the
                        // remaining files are still tried.
                        System.IO.File.Move(updFile, GetFreePacketFilePath(false));
                        isSosdemActivationAndUpdate = true;
                    }
                    catch
                    {
                    }
                }

                // The temp folder is deleted after the loop, whatever the individual moves did.
                DeleteTempDatabaseFiles();
            }

            if (!isSosdemActivationAndUpdate
                && System.IO.Directory.Exists(AppPaths.IncomingUpdateFolder())
                && GetPacketFiles(AppPaths.IncomingUpdateFolder()).Length != 0)
            {
                isSosdemActivationAndUpdate = true;
            }


            // Import runs only when a packet exists and an update is possible; the incoming folder
            // is deleted after every import attempt, successful or not.
            if (Dispatcher.GetInstance() != null && Dispatcher.GetInstance().IsUpdatePossible() && isSosdemActivationAndUpdate)
            {
                string fileName = Path.GetFileNameWithoutExtension(AppPaths.DatabaseFileName());
                string extension = Path.GetExtension(AppPaths.DatabaseFileName());
                string filePattern = AppPaths.IncomingUpdateFolder() + @"\" + fileName + "*" + extension;
                AppSettings settings = AppSettings.GetInstance();
                // With Expanded set, Author is the gateway and Category the pin; otherwise
                // Category is the gateway and the pin is empty.
                bool useHttp = settings.Expanded;
                string gatewayAddress = useHttp ? settings.Author : settings.Category;
                string pin = useHttp ? settings.Category : "";

                if (Dispatcher.GetInstance().ImportFiles(filePattern, false, gatewayAddress, pin))
                {
                    isParsingSuccessful = true;
                    // Expiry records the local time of the successful import.
                    settings.Expiry = DateTime.Now;
                }

                DeleteExtraUpdatePackFiles();
            }

            return isParsingSuccessful;
        } //  End Of Done    

        /// <summary>
        /// Lists files named after the database file's base name, followed by digits and the
        /// database extension. The wildcard result is narrowed with a regex: for a database file
        /// data.db, data12.db is kept and data_old.db is dropped.
        /// </summary>
        private static string[] GetPacketFiles(string directory)
        {
            string fileName = Path.GetFileNameWithoutExtension(AppPaths.DatabaseFileName());
            string extension = Path.GetExtension(AppPaths.DatabaseFileName());
            string[] files = Directory.GetFiles(directory, fileName + "*" + extension);

            // Filter out such files with .Extension that isn't just number
            ArrayList tmpFiles = new ArrayList();
            string filterPattern = fileName + "[0-9]+" + extension;

            foreach (string file in files)
            {
                string filename = Path.GetFileName(file);
                Match match = Regex.Match(filename, filterPattern);

                if (match.Success)
                {
                    tmpFiles.Add(file);
                }
            }

            return (string[])tmpFiles.ToArray(typeof(string));
        } // End Of GetPacketFiles  

        /// <summary>
        /// Tries folder\base + i + extension for i from 1 to 999 and returns the first path that
        /// does not exist. Returns null when all are taken or the folder cannot be created. For
        /// example, with base1 and base2 present, base3 is returned. Numbers use the invariant
        /// culture.
        /// </summary>
        private static string GetFreePacketFilePath(bool useTempDatabaseFolder)
        {
            int i = 0;
            string filePath = null;
            string packetDirectory = null;

            if (useTempDatabaseFolder)
            {
                packetDirectory = AppPaths.TempDatabaseFolder();
            }
            else
            {
                packetDirectory = AppPaths.IncomingUpdateFolder();
            }

            try
            {
                if (!Directory.Exists(packetDirectory))
                {
                    Directory.CreateDirectory(packetDirectory);
                }
            }
            catch
            {
                return null;
            }

            // Pre-increment makes the first candidate 1 and the last 999; filePath is reset after
            // each taken name, so running out of names returns null.
            while (++i < 1000)
            {
                filePath =
                      packetDirectory + @"\" +
                      Path.GetFileNameWithoutExtension(AppPaths.DatabaseFileName()) +
                      i.ToString(CultureInfo.InvariantCulture) +
                      Path.GetExtension(AppPaths.DatabaseFileName());

                if (!File.Exists(filePath))
                {
                    break;
                }

                filePath = null;
            }

            return filePath;
        } // End Of GetFreePacketFilePath   

        /// <summary>
        /// Deletes the temp folder with its contents; failures are ignored.
        /// </summary>
        private static void DeleteTempDatabaseFiles()
        {
            try
            {
                FileUtil.DeleteDirectory(AppPaths.TempDatabaseFolder(), true);
            }
            catch
            {
            }
        } // End Of DeleteTempDatabaseFiles

        private static void DeleteExtraUpdatePackFiles()
        {
            try
            {
                FileUtil.DeleteDirectory(AppPaths.IncomingUpdateFolder(), true);
            }
            catch
            {
            }
        } // End Of DeleteExtraUpdatePackFiles              
    } // End Of Class  LicenseFileStore
} // End Of Namespace JalviBex.Mobile.AntiVirus

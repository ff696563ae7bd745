/*
 * Provides debug logging entry points whose bodies are empty and marked Conditional("DEBUG"):
 * calls to them compile away in non-DEBUG builds and do nothing otherwise. The only working member
 * is LogProblem, which writes an error line into a rotating set of numbered text files in the root
 * folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;

namespace Common
{
    sealed class DebugLog
    {
        /// <summary>
        /// Debug message at highest level, like function calls
        /// </summary>
        public const int DEBUG_MSG_TYPE_FUNCTION      = 0x00;
        public const int DEBUG_MSG_TYPE_DETAIL        = 0x01;
        public const int DEBUG_MSG_TYPE_RETURN        = 0x02;

        /// <summary>
        /// Debugging is not enabled: all parameter values will be set to null and output
        /// always will be false.
        /// </summary>
        public static void InitialiseDebug(out bool output, out StreamWriter sw, out object syncRoot)
        {
            // Every out parameter is given a value because C# requires all out arguments to be
            // assigned before the method returns.
            output = false;
            sw = null;
            syncRoot = null;
        }

        /// <summary>
        /// Conditional methods must return void, and when DEBUG is undefined the callers' argument
        /// expressions are not evaluated either.
        /// </summary>
        [Conditional("DEBUG")]
        public static void DebugWrite(bool IsOutput)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(bool IsOutput, StreamWriter sw, object syncRoot)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(string str)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite()
        {
        }

        [Conditional("DEBUG")]
        public static void DebugFlush()
        {
        }

        public static void LogProblem(String strError)
        {
            // Starting from 0, the loop takes the first number whose file is missing; with
            // \fslog0.txt to \fslog3.txt present, iNr ends at 4.
            int iNr = 0;
            String strFile = "\\fslog";

            // Any exception from the file checks, the write or the delete is swallowed below, so
            // logging a problem never throws into the caller.
            try
            {
                // find and create new file number
                while (File.Exists(strFile + iNr.ToString(CultureInfo.InvariantCulture) + ".txt"))
                {
                    iNr++;
                }

                // create file and write/close it
                StreamWriter sw = new StreamWriter(strFile + iNr.ToString(CultureInfo.InvariantCulture) + ".txt", false); //  do not append!
                if (sw != null)
                {
                    try
                    {
                        // Only the time of day is written, in invariant HH:mm:ss form, in front of
                        // the message.
                        sw.WriteLine(DateTime.Now.ToString("HH:mm:ss",
                            CultureInfo.InvariantCulture) + " " + strError);
                    }
                    finally
                    {
                        // we just need to close the files
                        sw.Flush();
                        sw.Close();
                    }
                }

                // delete the next file (numbers wrap after 15, so at most 16 files are kept)
                int iNextFile = iNr + 1;
                if (iNextFile > 15)
                    iNextFile = 0;
                String strDeleteFN = strFile + iNextFile.ToString(CultureInfo.InvariantCulture) + ".txt";
                if (File.Exists(strDeleteFN))
                    File.Delete(strDeleteFN);
            }
            catch
            {
            }
        }

        [Conditional("DEBUG")]
        public static void DebugWriteClassName(String Classname)
        {

        }

        [Conditional("DEBUG")]
        public static void DebugWrite(int DebugLevel, string str, string SourceFile)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(int DebugLevel, object obj, string SourceFile)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(string str, params object[] oba)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(int DebugLevel, string str, string SourceFile, params object[] oba)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(int DebugLevel, object obj, string SourceFile, params object[] oba)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(bool IsOutput, int DebugLevel, object obj, string SourceFile)
        {
        }

        [Conditional("DEBUG")]
        public static void DebugWrite(bool IsOutput, int DebugLevel, object obj, string SourceFile, params object[] oba)
        {
        }

        [Conditional("DEBUG")]
        private static void DebugWrite(string Prefix, string str, ref string DebugWriteStr)
        {
        }

        [Conditional("DEBUG")]
        private static void DebugWrite(ref string DebugWriteStr)
        {
        }

        private DebugLog()
        { // hide constructor
        }

    }
}

/*
 * Writes timestamped INFO and ERR! lines to the console, the debugger output and, once Init has
 * opened it, a log file. Shutdown writes a closing marker and closes the file, so later lines go
 * to console and Debug only.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CorpStoreServer
{
    public class Log
    {
        /// <summary>
        /// Null before Init, after a failed Init and after Shutdown.
        /// </summary>
        private StreamWriter logFile;

        /// <summary>
        /// Creates the folder of fn and opens it; until this succeeds, lines go to the console and
        /// Debug only.
        /// </summary>
        public bool Init(string fn, bool appendToExisting, out string errInfo)
        {
            errInfo = "";
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fn));
                logFile = new StreamWriter(fn, appendToExisting);
                // AutoFlush puts each line on disk as it is logged, so lines written before a
                // crash are kept even without Shutdown.
                logFile.AutoFlush = true;
                // Opening marker, matched by the ^ line in Shutdown, so runs appended to one file
                // can be told apart.
                LogInfo("vvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvvv");
            }
            catch (Exception exc)
            {
                errInfo = string.Format("Unhandled exception while initializing log '{0}': {1}", fn, exc.Message);
                logFile = null;
            }
            return logFile != null;
        }

        public void Shutdown()
        {
            if (logFile != null)
            {
                LogInfo("^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^");
                logFile.Close();
                // Cleared so a second Shutdown does nothing.
                logFile = null;
            }
        }

        public void LogInfo(string msg, params object[] parms)
        {
            writeLine("INFO", msg, parms);
        }

        public void LogErr(string msg, params object[] parms)
        {
            writeLine("ERR!", msg, parms);
        }

        /// <summary>
        /// Lines look like "07 14:03:22.512 INFO text"; msg is a format string.
        /// </summary>
        private void writeLine(string logType, string msg, object[] parms)
        {
            // Every call goes through string.Format, so literal braces in msg must be doubled even
            // when no parms are given.
            var line = string.Format("{0} {1} {2}",
                DateTime.Now.ToString("dd HH:mm:ss.fff"),
                logType,
                string.Format(msg, parms));
            Console.WriteLine(line);
            Debug.WriteLine(line);
            if (logFile != null)
                logFile.WriteLine(line);
        }
    }
}

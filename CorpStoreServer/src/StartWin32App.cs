/*
 * Starts the executable named by the exeName parameter with the args parameter as its command
 * line, but only after checking that the file exists; a missing file or any exception is written
 * to the log instead of reaching the caller.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;

namespace CorpStoreServer {
    class StartWin32App {
        Log log;
        public void Run(Log log, NameValueCollection parms) {
            try {
                this.log = log; // log gets passed in as a reference to the application's log object
                string exeName = GenLib.GetParm(parms, "exeName");
                string args = GenLib.GetParm(parms, "args");
                
                // File.Exists returns false for a null or empty path or a directory, so those
                // cases also take the error branch.
                if (File.Exists(exeName)) {
                    ProcessStartInfo startInfo = new ProcessStartInfo(exeName);
                    startInfo.Arguments = args;

                    // The using block disposes only the Process object's handle; the started
                    // program keeps running and Run does not wait for it to exit.
                    using (Process p = Process.Start(startInfo)) { }
                    
                } else {
                    logErr("Cannot start win32 process '{0}' since it does not exist.  Check the filename and try again.",exeName);
                    
                }
            } catch (Exception ex) {
                logErr("Unhandled exception in startWin32App: {0}", ex.Message);
            }
        }

        void logInfo(String msg, params object[] parms) {
            if (log != null)
                log.LogInfo(msg, parms);
        }

        /// <summary>
        /// writes an error message to the app's log object
        /// </summary>
        void logErr(String msg, params object[] parms) {
            if (log != null)
                log.LogErr(msg, parms);
        }

    }
}

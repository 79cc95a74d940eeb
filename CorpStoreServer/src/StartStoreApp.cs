/*
 * Starts an installed packaged Windows app chosen by the request parameters, or opens its Store
 * page when no matching package is found. Run finds the package, builds an application user model
 * ID from its family name and the identity returned by GenLib.GetPackageDetails, then asks
 * ApplicationActivationManager to launch it; errors are logged, not thrown.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using Windows.ApplicationModel;
using System.Threading;
using ActivationManager;

namespace CorpStoreServer {
    class StartStoreApp {
        Log log;
        public void Run(Log log, NameValueCollection parms) {
            try {
                string displayName = GenLib.GetParm(parms, "displayName");
                string familyName = GenLib.GetParm(parms, "familyName");
                string storeID = GenLib.GetParm(parms, "storeID");
                this.log = log; 

                logInfo("Attempting to start store app with displayName '{0}', familyName '{1}', and storeID '{2}'...",displayName,familyName,storeID);
                // A non-empty familyName takes precedence, and displayName is used for the lookup
                // only when familyName is null or empty.
                Package currPackage = null;
                if (!string.IsNullOrEmpty(familyName))
                    currPackage = GenLib.FindPackageByFamilyName(familyName);
                else
                    currPackage = GenLib.FindPackageByDisplayName(displayName);

                string identity;
                string version;
                string errInfo;
                // This runs before the null check below, so it is also called when no package was
                // found; identity becomes the part after the '!' separator.
                GenLib.GetPackageDetails(currPackage, out identity, out version, out errInfo);
               
                if (currPackage!=null) {
                    logInfo("Found store application to be previously installed.  Attempting to activate it");

                    // the full name for this package is PackageFamilyName!AppId
                    string applicationUserModelId = currPackage.Id.FamilyName + "!" + identity;

                    // activate the app. Activation Manager allows for arguments and can return the 
                    // PID of the newly activated application which is useful if you want to do something
                    // with that new process, but is not needed for this example.
                    ApplicationActivationManager appManager = new ApplicationActivationManager();
                    uint pid;

                    // A returned pid of 0 is logged as a failed start, and any other value counts
                    // as success.
                    appManager.ActivateApplication(applicationUserModelId, null, ActivateOptions.None, out pid);
                    if (pid == 0) {
                        logErr("Error starting store app {0} - cannot start", displayName);
                    } else {
                        logInfo("Started store app {0} OK!",displayName);
                    }
                    // Blocks the calling thread for two seconds after each activation attempt,
                    // whether or not it succeeded.
                    Thread.Sleep(2000);
                } else {
                    logInfo("Store app '{0}' is not yet installed - taking user to app store",displayName);
                    // storeID is appended unchanged as the PFN value of the Store product page
                    // URI, which Process.Start passes to the protocol handler.
                    var launcherArgs = "ms-windows-store:PDP?PFN=" + storeID;
                    Process.Start(launcherArgs);
                }

            } catch (Exception ex) {
                logErr("Unhandled exception in startStoreApp: {0}", ex.Message);
                // When the caught exception wraps another, that inner message is logged as a
                // second error line.
                if (ex.InnerException != null) {
                    logErr("Inner Exception: {0}", ex.InnerException.Message);
                }
            }
        }

        /// <summary>
        /// Messages are dropped while the log field is null, which it is until Run assigns it.
        /// </summary>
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

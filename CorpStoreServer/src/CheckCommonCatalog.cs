using System;
using System.Collections.Specialized;

namespace CorpStoreServer {
    class CheckCommonCatalog {
        Log log;

        public void Run(Log log, NameValueCollection parms, AppSettings appSettings) {
            try {
                this.log = log; // log gets passed in as a reference to the application's log object
                string latestChecksum;

                if (commonCatalogHasChanged(appSettings, out latestChecksum)) {
                    logInfo("Common catalog has changed - attempting to rebuild master catalog");
                    UpdateMasterCatalog updateMasterCatalog = new UpdateMasterCatalog();

                    // tell the updater to "silently" modify the catalog if it's changed, so it doesn't print error messages during the daily refresh.
                    updateMasterCatalog.Run(log, new NameValueCollection(), appSettings,true); 
                    appSettings.LastCatalogChecksum = latestChecksum;
                    appSettings.Save(); // write out the settings file since it was just updated
                } else {
                    logInfo("Common catalog has not changed - not rebuilding master catalog");
                }

            } catch (Exception ex) {
                logErr("Unhandled exception in checkMasterCatalog: {0}", ex.Message);
            }
        }

        // Function to determine whether or not the common catalog has changed since we last checked it, by getting a checksum value and 
        // comparing it to the value stored in the metadata file.
        bool commonCatalogHasChanged(AppSettings appSettings, out string latestChecksum) {
            bool changed = false;
            latestChecksum = "";
            string currChecksum, newChecksum, errInfo;
            try {
                string commonCatalogFn = appSettings.CommonCatalogFn;
                currChecksum = appSettings.LastCatalogChecksum;
                newChecksum = GenLib.GetFileHash(commonCatalogFn,out errInfo);
                if (newChecksum.Equals(currChecksum)) {
                    logInfo("common catalog at '{0}' has not changed!", commonCatalogFn);
                    latestChecksum = currChecksum;
                } else {
                    logInfo("common catalog at '{0}' HAS changed",commonCatalogFn);
                    latestChecksum = newChecksum;
                    changed = true;
                }
            } catch (Exception ex) {
                logErr("Unhandled exception in commonCatalogHasChanged: {0}", ex.Message);
            }

            return changed;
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

/*
 * Makes sure a packaged enterprise app is installed and then launches it. Run looks the package up
 * by family name, or by display name when none is given, installs it from the appxFn file through
 * installPackage when needed, and after a successful install calls updateInstalledInfoInMaster to
 * record it in CorpStore's masterCatalog.json. It then builds the AppUserModelId from the family
 * name and the package's app identity and activates it, unless installOnly was passed. The log
 * field is set at the start of Run and used by every helper.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.Management.Deployment;

namespace CorpStoreServer
{
    class StartEnterpriseApp
    {
        /// <summary>
        /// Assigned at the start of Run; before that the logInfo and logErr helpers skip logging
        /// because it is null.
        /// </summary>
        private Log log;

        public void Run(Log log, NameValueCollection parms)
        {
            try
            {
                var appDisplayName = GenLib.GetParm(parms, "displayName");
                var familyName = GenLib.GetParm(parms, "familyName");
                var appxFn = GenLib.GetParm(parms, "appxFn");
                var installOnly = GenLib.GetParm(parms, "installOnly");
                var identity = "App";
                var version = "";
                // Gates activation: it must still be true, meaning a non-empty identity was found,
                // for the app to start.
                var retVal = true;

                this.log = log;
                logInfo("StartEnterpriseApp started with displayName '{0}', familyName '{1}', appxFn = '{2}', installOnly = '{3}'",
                        appDisplayName,
                        familyName,
                        appxFn,
                        installOnly
                    );

                // see if we are already installed.  This logic is a bit more complex when we are trying
                // to update, as it tries to see if we need to uninstall and then install to get just the
                // one verision we want...
                Package package;
                // Family name wins when both names are given; the display name is used only when
                // familyName is empty or missing.
                if (!string.IsNullOrEmpty(familyName))
                {
                    package = GenLib.FindPackageByFamilyName(familyName);
                }
                else
                {
                    package = GenLib.FindPackageByDisplayName(appDisplayName);
                }
                if (package != null)
                {
                    string errInfo;
                    // identity is the app id inside the package and becomes part of the activation
                    // id below, so an empty one sets retVal false and blocks launching.
                    if (GenLib.GetPackageDetails(package, out identity, out version, out errInfo))
                    {
                        logInfo("Got package details: identity = '{0}', version = '{1}'",
                            identity,
                            version);
                        retVal = !string.IsNullOrEmpty(identity);
                    }
                    else
                    {
                        logErr("Error getting package details for package '{0}' : {1}",
                            package.Id.FamilyName,
                            errInfo);
                    }
                }

                if ((package == null) || !packageIsCurrent(appxFn, version))
                {
                    logInfo("Package with display name '{0}' or familyName '{1}' could not be found - " +
                        "attempting install from appxFn '{2}'",
                        appDisplayName,
                        familyName,
                        appxFn);
                    // If installPackage fails, retVal turns false and nothing is launched.
                    if (installPackage(appxFn))
                    {
                        // After a two-second pause the package is looked up again with the same
                        // family-name-first rule.
                        Thread.Sleep(2000);
                        if (!string.IsNullOrEmpty(familyName))
                        {
                            package = GenLib.FindPackageByFamilyName(familyName);
                        }
                        else
                        {
                            package = GenLib.FindPackageByDisplayName(appDisplayName);
                        }
                        {
                            string errInfo;
                            GenLib.GetPackageDetails(package, out identity, out version, out errInfo);
                            logInfo("Got package details: identity = '{0}', version = '{1}'",
                                identity,
                                version);
                        }
                        retVal = !string.IsNullOrEmpty(identity);
                        // Stores the new install location and time in the master catalog; its
                        // result is ignored, so a catalog failure does not stop the launch.
                        updateInstalledInfoInMaster(package.Id.FamilyName, package.InstalledLocation.Path);
                    }
                    else
                        retVal = false;
                }

                // finally, actually start the app!
                if (retVal && string.IsNullOrEmpty(installOnly))
                {
                    // Any non-empty installOnly value, even "false", skips launching. The id has
                    // the form FamilyName!AppId, e.g. family Sample.App_abc123 with identity App
                    // gives Sample.App_abc123!App.
                    var appUserModelId = package.Id.FamilyName + "!" + identity;
                    logInfo("About to activate enterprise app '{0}'", appUserModelId);
                    var activator = new ActivationManager.ApplicationActivationManager();
                    uint pid;
                    // same as shell execute
                    activator.ActivateApplication(appUserModelId, null, ActivationManager.ActivateOptions.None, out pid);
                    // ActivateApplication reports the started process id through pid; zero is
                    // treated as a failed start.
                    if (pid == 0)
                    {
                        logErr("Error starting enterprise app {0} - cannot start",
                            appDisplayName);
                    }
                }
            }
            catch (Exception exc)
            {
                // Any exception, for instance from a lookup or activation, ends Run here with only
                // a log entry; nothing is returned to Main.
                logErr("Unhandled exception in startEnterpriseApp: {0}", exc.Message);
            }
        }

        /// <summary>
        /// Returns true only after the entry is rewritten. The catalog lives in the CorpStore
        /// package's local state folder, e.g. %LOCALAPPDATA%\Packages\&lt;CorpStore family
        /// name&gt;\LocalState\masterCatalog.json, so it can only be updated while that package is
        /// found.
        /// </summary>
        private bool updateInstalledInfoInMaster(string pkgFamilyName, string pkgInstallLocation)
        {
            var retVal = false;

            try
            {
                // update our master catalog with the created date of this new app we just installed - this is
                // how system knows its best so far in the event of a failure recovery
                var corpStorePackage = GenLib.FindPackageByFamilyName(Main.STORE_FAMILY_NAME);
                if (corpStorePackage != null)
                {
                    var masterCatalogFn = string.Format("{0}\\Packages\\{1}\\LocalState\\masterCatalog.json",
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                        corpStorePackage.Id.FamilyName);
                    if (File.Exists(masterCatalogFn))
                    {
                        var rawData = File.ReadAllText(masterCatalogFn);
                        var groupList = JsonConvert.DeserializeObject<PackageInfoGroupList>(rawData);
                        logInfo("Found {0} groups in groupList read from {1}; rawData length = {2}",
                            groupList.Groups.Count,
                            masterCatalogFn,
                            rawData.Length);
                        // Applications of all groups are searched as one list, matching family
                        // names case-insensitively; if the app appears more than once, only the
                        // first entry is changed.
                        var pkgInfo = groupList.Groups.SelectMany(g => g.Applications)
                            .FirstOrDefault(a => a.FamilyName.Equals(pkgFamilyName, StringComparison.OrdinalIgnoreCase));
                        if (pkgInfo != null)
                        {
                            logInfo("Found our app with familyName '{0}' in our groupList read from masterCatalog.json OK; " +
                                "updating with installLocation of '{1}",
                                pkgFamilyName,
                                pkgInstallLocation);
                            pkgInfo.CreateDate = DateTime.Now.ToString(); // assume it is newest for now since it just got installed
                            pkgInfo.InstalledLocation = pkgInstallLocation;  // remember so we don't have to perform FIND call in the future
                            // The whole catalog is serialized back over the file, indented, in one
                            // WriteAllText call.
                            File.WriteAllText(masterCatalogFn, JsonConvert.SerializeObject(groupList, Formatting.Indented));
                            logInfo("Updated createDate for app '{0}' to be current date since it was just installed",
                                pkgInfo.DisplayName);
                            retVal = true;
                        }
                        else
                        {
                            logErr("Cannot find app with familyName '{0}' in our group list read from '{1}'",
                                pkgFamilyName,
                                masterCatalogFn);
                        }
                    }
                    else
                    {
                        logErr("Cannot find master catalog at '{0}' - cannot update with createDate of newly installed app",
                            masterCatalogFn);
                    }
                }
                else
                {
                    logErr("Cannot find corpStore package in our set of installed apps - cannot update " +
                        "our master catalog with newly installed app");
                }
            }
            catch (Exception exc)
            {
                logErr("Unhandled exception inupdateCreateDateInMasterCatalog: {0}", exc.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Returns true only when the deployment ends with status Completed. new Uri needs an
        /// absolute path such as c:\apps\app.appx; a relative name throws, which the catch turns
        /// into false. The calling thread blocks on the event, with no timeout, until the Completed
        /// handler sets it.
        /// </summary>
        private bool installPackage(string appxFn)
        {
            var retVal = false;

            try
            {
                logInfo("Attempting to install package from appx file '{0}'", 
                    appxFn);

                var pkgMgr = new PackageManager();
                var depOp = pkgMgr.AddPackageAsync(new Uri(appxFn), 
                    null, DeploymentOptions.None);
                // add completed callback for deployment
                var opCompletedEvent = new ManualResetEvent(false);
                depOp.Completed = new AsyncOperationWithProgressCompletedHandler<DeploymentResult, DeploymentProgress>(
                    (asyncInfo, status) => opCompletedEvent.Set());

                logInfo("Installing package {0}... waiting to complete",
                    appxFn);
                opCompletedEvent.WaitOne();

                switch (depOp.Status)
                {
                    case AsyncStatus.Completed:
                        retVal = true;
                        logInfo("Installation succeeded!");
                        break;
                    case AsyncStatus.Error:
                        // GetResults supplies the deployment's error text to go with the error
                        // code.
                        var deploymentResult = depOp.GetResults();
                        logErr("Installation Error: {0}", depOp.ErrorCode);
                        logErr("Detailed Error Text: {0}", deploymentResult.ErrorText);
                        break;
                    case AsyncStatus.Canceled:
                        logInfo("Installation Canceled");
                        break;
                    default:
                        logInfo("Installation status unknown!");
                        break;
                }
            }
            catch (Exception exc)
            {
                logErr("Unhandled exception in installPackage: {0}", exc.Message);
            }

            return retVal;
        }

        private bool packageIsCurrent(string appxPath, string version)
        {
            return true;
        }

        /// <summary>
        /// Shared by Run and the helpers; both do nothing until Run has set the log field.
        /// </summary>
        private void logInfo(string msg, params object[] parms)
        {
            if (log != null)
                log.LogInfo(msg, parms);
        }

        private void logErr(string msg, params object[] parms)
        {
            if (log != null)
                log.LogErr(msg, parms);
        }
    }
}

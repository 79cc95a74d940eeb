/*
 * Reads the common catalog named by the commonCatalogFn parameter, or else by the saved setting,
 * and writes the master catalog into the CorpStore package's LocalState folder. For each app it
 * fills in the group name and installed location and copies its images under names derived from
 * the app's Name. It also collects the featured apps and writes a toast file when an app is new
 * since the previous master catalog. Exceptions are caught and logged rather than thrown, and any
 * check that fails ends the run before the master catalog is written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace CorpStoreServer
{
    /// <summary>
    /// Builds the CorpStore app's master catalog from the common catalog: masterCatalog.json, the
    /// apps' images in AppFiles and the toasts and featured apps that CorpStoreTasks shows.
    /// </summary>
    class UpdateMasterCatalog
    {
        /// <summary>
        /// Set at the start of Run; logInfo and logErr skip logging while it is null.
        /// </summary>
        private Log log;

        public void Run(Log log, NameValueCollection parms, AppSettings appSettings, bool silent)
        {
            try
            {
                this.log = log;
                string errInfo;
                // A parameter wins over appSettings.CommonCatalogFn and has %VAR% references
                // expanded; the stored setting is used as it is.
                var commonCatalogFn = GenLib.GetParm(parms, "commonCatalogFn");
                if (!string.IsNullOrEmpty(commonCatalogFn))
                    commonCatalogFn = GenLib.ExpandEnvironmentVars(commonCatalogFn, out errInfo);
                else
                    commonCatalogFn = appSettings.CommonCatalogFn;
                logInfo("UpdateMasterCatalog started with common catalog '{0}'", commonCatalogFn);

                // An empty parameter together with an empty setting ends the run here.
                if (string.IsNullOrEmpty(commonCatalogFn))
                {
                    logErr("No common catalog given and none set with setCommonCatalog - cannot update master catalog");
                    return;
                }
                if (!File.Exists(commonCatalogFn))
                {
                    logErr("Cannot find common catalog '{0}' - cannot update master catalog", commonCatalogFn);
                    return;
                }
                PackageInfoGroupList groupList;
                // Only JSON errors are reported here; a failure to read the file reaches the outer
                // catch.
                try
                {
                    groupList = JsonConvert.DeserializeObject<PackageInfoGroupList>(File.ReadAllText(commonCatalogFn));
                }
                catch (JsonException exc)
                {
                    logErr("Common catalog '{0}' is not valid JSON - cannot update master catalog: {1}",
                        commonCatalogFn,
                        exc.Message);
                    return;
                }

                var corpStorePackage = GenLib.FindPackageByFamilyName(Main.STORE_FAMILY_NAME);
                if (corpStorePackage == null)
                {
                    logErr("Cannot find corpStore package in our set of installed apps - cannot write master catalog");
                    return;
                }
                // For family name F this is <local application data>\Packages\F\LocalState, the
                // package's local folder.
                var localState = string.Format("{0}\\Packages\\{1}\\LocalState",
                    System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                    corpStorePackage.Id.FamilyName);
                var masterCatalogFn = localState + "\\masterCatalog.json";
                // Read before the new catalog overwrites it; names are compared case-sensitively,
                // so a change in case counts as a new app.
                var previousNames = readAppNames(masterCatalogFn);

                // Image paths are resolved against the catalog's own folder; Path.Combine leaves
                // an absolute image path as it is.
                var catalogDir = Path.GetDirectoryName(Path.GetFullPath(commonCatalogFn));
                Directory.CreateDirectory(localState + "\\AppFiles");
                Directory.CreateDirectory(localState + "\\Toasts");
                // Featured apps listed in the common catalog are dropped; the list is rebuilt in
                // catalog order from IsFeatured.
                groupList.FeaturedApps = new List<PackageInfo>();
                foreach (var group in groupList.Groups)
                {
                    foreach (var app in group.Applications)
                    {
                        app.GroupName = group.Name;
                        // For an app named Foo this gives Foo_logo.png, Foo_splashscreen.png, then
                        // Foo_screenshot0.png, Foo_screenshot1.png and so on, each overwriting any
                        // earlier copy.
                        copyImage(catalogDir, app.LogoFn, localState, app.Name + "_logo.png");
                        copyImage(catalogDir, app.SplashScreenFn, localState, app.Name + "_splashscreen.png");
                        for (int i = 0; i < app.Screenshots.Count; i++)
                        {
                            copyImage(catalogDir, app.Screenshots[i].Filename, localState,
                                string.Format("{0}_screenshot{1}.png", app.Name, i));
                        }
                        app.InstalledLocation = installedLocation(app);
                        if (app.IsFeatured)
                            groupList.FeaturedApps.Add(app);
                        if ((previousNames != null) && !previousNames.Contains(app.Name))
                            writeToast(localState, app);
                    }
                }

                // Rewritten on every run with the full entries of the current featured apps.
                File.WriteAllText(localState + "\\Toasts\\LastFeatured.json",
                    JsonConvert.SerializeObject(groupList.FeaturedApps, Formatting.Indented));
                // Written last, so a run that stops earlier keeps the previous master catalog and
                // with it the list of known names.
                File.WriteAllText(masterCatalogFn, JsonConvert.SerializeObject(groupList, Formatting.Indented));
                logInfo("Wrote master catalog '{0}' with {1} groups, {2} apps and {3} featured apps",
                    masterCatalogFn,
                    groupList.Groups.Count,
                    groupList.Groups.Sum(g => g.Applications.Count),
                    groupList.FeaturedApps.Count);
            }
            catch (Exception exc)
            {
                logErr("Unhandled exception in updateMasterCatalog: {0}", exc.Message);
            }
        }

        /// <summary>
        /// The names of the apps in the previous master catalog; null when there was none, so that
        /// a first build announces nothing.
        /// </summary>
        private HashSet<string> readAppNames(string masterCatalogFn)
        {
            if (!File.Exists(masterCatalogFn))
                return null;
            // A previous catalog that cannot be parsed throws here, and Run's catch then stops the
            // update.
            var previous = JsonConvert.DeserializeObject<PackageInfoGroupList>(File.ReadAllText(masterCatalogFn));
            return new HashSet<string>(previous.Groups.SelectMany(g => g.Applications).Select(a => a.Name));
        }

        private void copyImage(string catalogDir, string fn, string localState, string destFn)
        {
            // An app without this image is skipped silently; only a named file that is missing
            // gets logged.
            if (string.IsNullOrEmpty(fn))
                return;
            var sourceFn = Path.Combine(catalogDir, fn);
            if (File.Exists(sourceFn))
                File.Copy(sourceFn, localState + "\\AppFiles\\" + destFn, true);
            else
                logErr("Cannot find image '{0}' - not copied to AppFiles\\{1}", sourceFn, destFn);
        }

        /// <summary>
        /// Where the app is installed: the installed package's folder, or the exe of a win32 app
        /// that exists; "" when it is not installed.
        /// </summary>
        private string installedLocation(PackageInfo app)
        {
            // An installed package found by family name takes precedence over ExeName.
            if (!string.IsNullOrEmpty(app.FamilyName))
            {
                var package = GenLib.FindPackageByFamilyName(app.FamilyName);
                if (package != null)
                    return package.InstalledLocation.Path;
            }
            if (!string.IsNullOrEmpty(app.ExeName) && File.Exists(app.ExeName))
                return app.ExeName;
            return "";
        }

        /// <summary>
        /// One ToastText02 toast for a new app; launching it opens the app's details page.
        /// </summary>
        private void writeToast(string localState, PackageInfo app)
        {
            // A missing DisplayName, Description or FamilyName becomes empty text rather than
            // failing.
            var toast = new XElement("toast",
                new XAttribute("launch", app.FamilyName ?? ""),
                new XElement("visual",
                    new XElement("binding",
                        new XAttribute("template", "ToastText02"),
                        new XElement("text", new XAttribute("id", "1"), app.DisplayName ?? ""),
                        new XElement("text", new XAttribute("id", "2"), app.Description ?? ""))));
            // Named after app.Name, so a later toast for the same name replaces the file.
            File.WriteAllText(string.Format("{0}\\Toasts\\{1}.xml", localState, app.Name), toast.ToString());
            logInfo("New app '{0}' - wrote its toast", app.Name);
        }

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

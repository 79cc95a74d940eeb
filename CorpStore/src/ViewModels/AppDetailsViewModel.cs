using CorpStore.Common;
using CorpStore.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.System;
using Windows.UI.StartScreen;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Core;
using StoreHelper;

namespace CorpStore.ViewModels
{
    class AppDetailsViewModel : BaseViewModel
    {
        #region Bindable properties
        private PackageInfo currentApp;
        public PackageInfo CurrentApp
        {
            get
            {
                return currentApp;
            }
            set
            {
                currentApp = value;
                // Raising InstallRunText here refreshes the button caption, because that caption
                // is computed from CurrentApp rather than stored. PinUnpinText is raised
                // separately by the init and pin methods.
                this.OnPropertyChanged("CurrentApp");
                this.OnPropertyChanged("InstallRunText");
            }
        }

        private ScreenshotInfo selectedScreenshot;
        public ScreenshotInfo SelectedScreenshot
        {
            get
            {
                return selectedScreenshot;
            }
            set
            {
                selectedScreenshot = value;
                this.OnPropertyChanged("SelectedScreenshot");
            }
        }

        public string InstallRunText
        {
            get
            {
                // An app counts as installed only when InstalledLocation is non-empty; a null app
                // also yields "Install & Run".
                if(this.CurrentApp != null && !string.IsNullOrEmpty(this.CurrentApp.InstalledLocation))
                    return "Run";
                else
                    return "Install & Run";
            }
        }

        public string PinUnpinText
        {
            get
            {
                if (this.IsPinned)
                    return "Un-Pin";
                else
                    return "Pin";
            }
        }

        public bool IsPinned
        {
            get
            {
                // This queries the system on every read, with the family name as the tile id, so
                // the pinned state is never cached and always reflects the current tiles.
                return ((this.CurrentApp != null) && SecondaryTile.Exists(this.CurrentApp.FamilyName));
            }
        }
        #endregion Bindable properties

        #region Save/Restore State and Navigation Data
        /// <summary>
        /// An empty string is stored when there is no app, so the "currentApp" key is present after
        /// every save.
        /// </summary>
        public void SaveState(ref Dictionary<string, Object> pageState)
        {
            if (currentApp != null)
                pageState["currentApp"] = JsonConvert.SerializeObject(this.CurrentApp);
            else
                pageState["currentApp"] = "";
        }

        /// <summary>
        /// Returns true only when CurrentApp was set from navigation data or the catalog. Restoring
        /// from page state leaves the result false even though CurrentApp is then set.
        /// </summary>
        public async Task<bool> InitOrRestoreStateAsync(string serializedNavData, Dictionary<string, Object> pageState)
        {
            bool returnVal = false;

            if (pageState != null)
            {
                // we are coming back from within the app
                if (pageState.ContainsKey("currentApp"))
                {
                    // JsonConvert turns the empty string saved for "no app" into null, which sends
                    // control on to the navigation-data path below.
                    this.CurrentApp = JsonConvert.DeserializeObject<PackageInfo>(pageState["currentApp"].ToString());
                    logInfo("Deserialized currentApp object OK");
                }
            }

            if (this.CurrentApp == null)
            {
                // we are initializing:
                // if navData has a familyName, then load corresponding talent
                returnVal = await this.initFromNavDataAsync(serializedNavData);
            }

            // This is raised here because the CurrentApp setter does not notify PinUnpinText, and
            // the tile may have been added or removed while the page was away.
            OnPropertyChanged("PinUnpinText");
            return returnVal;
        }

        private async Task<bool> initFromNavDataAsync(string serializedData)
        {
            bool returnVal = false;

            // Deserialize navData if necessary
            logInfo("Attempting to deserialize navData");
            // On failure this returns null and reports the reason through errMsg, which is used
            // only in the error log below.
            NavData navData = NavData.Deserialize(serializedData, out String errMsg);
            if (navData != null)
            {
                logInfo("Deserialized navData OK; familyName = '{0}'", navData.FamilyName);

                // was currentApp actually deserialized into navData? 
                if (navData.CurrentApp != null)
                {
                    //
                    // In this case, we are launching directly to an app details page from Contoso://<dictionary of config values parameters>
                    //

                    // set currentApp equal to navData.currentApp so that the XAML that uses this object will know about it
                    this.CurrentApp = navData.CurrentApp;
                    // The app embedded in the navigation data is used as is, without a catalog
                    // lookup, so it need not exist in the catalog.
                    returnVal = true;
                    logInfo("Set CurrentApp to navData.CurrentApp OK");
                }
                else
                {
                    //
                    // This is the "normal" case; we're using search to locate an app, and navigating to its details page,
                    // getting called from OnNavigatedTo(), i.e. there is no "navData.context" in this case, we are just
                    // doing a lookup of an app from its familyName.
                    //

                    logInfo("Attempting to find app with a familyName of '{0}' in init", navData.FamilyName);
                    // Returns null when the catalog fails to load or holds no matching family
                    // name; CurrentApp then stays null and the method returns false.
                    PackageInfo app = await this.findCurrentAppAsync(navData.FamilyName);
                    if (app != null)
                    {
                        this.CurrentApp = app;
                        returnVal = true;
                        logInfo("Found app with familyName '{0}' OK - setting CurrentApp equal to it", navData.FamilyName);
                    }
                }
            }
            else
            {
                // No data at all is not treated as an error, so navigating without parameters logs
                // nothing.
                if (!String.IsNullOrEmpty(serializedData))
                    logErr("Error deserializing navData '{0}': {1}", serializedData, errMsg);
            }

            return returnVal;
        }
        #endregion Save/Restore State and Navigation Data

        #region Helper methods
        private async Task<PackageInfo> findCurrentAppAsync(String familyName)
        {
            logInfo("Attempting to load all applications from MasterCatalog.json...");
            PackageInfoGroupList groupList = await PackageIO.LoadApplicationGroupsAsync();

            // Flatten the group into a list of apps
            PackageInfo returnVal = null;
            // Groups are flattened and the first app matching the name ordinally, ignoring case,
            // is returned; for example "Contoso.App_x" matches "contoso.app_X". If two groups list
            // the same family name, the earlier group wins.
            if (groupList != null)
                returnVal = groupList.Groups.SelectMany(g => g.Applications).FirstOrDefault(a => a.FamilyName.Equals(familyName, StringComparison.OrdinalIgnoreCase));
            else
                logErr("groupList was null from PackageIO.LoadApplicationGroups(); check contents of MasterCatalog.json");
            
            return returnVal;
        }

        private static string encodeQueryValue(object value)
        {
            // Convert.ToString maps null to an empty string, and the value is then
            // percent-encoded, so "My App" becomes "My%20App" and a null field becomes an empty
            // parameter.
            return Uri.EscapeDataString(Convert.ToString(value) ?? "");
        }
        #endregion Helper methods

        #region Action handlers
        public async Task LaunchAppAsync(PackageInfo app)
        {
            logInfo("At top of LaunchAppAsync()");
            if (app != null)
            {
                Uri ourProtocolUrl = null;
                logInfo("Checking app type");
                // App types not listed leave the URI null, which the check below treats as success
                // without launching anything.
                switch (app.AppType())
                {
                    case eAppType.storeApp:
                        ourProtocolUrl = new Uri(string.Format("corpstore://startStoreApp?familyName={0}&storeID={1}", encodeQueryValue(app.FamilyName), encodeQueryValue(app.StoreID)));
                        break;
                    case eAppType.enterpriseApp:
                        // Literal quotes surround the encoded values, so the handler receives
                        // displayName and appxFn wrapped in quote characters.
                        ourProtocolUrl = new Uri(string.Format("corpstore://startEnterpriseApp?familyName={0}&displayName=\"{1}\"&appxFn=\"{2}\"", encodeQueryValue(app.FamilyName), encodeQueryValue(app.DisplayName), encodeQueryValue(app.AppxFn)));
                        break;
                    case eAppType.win32App:
                        ourProtocolUrl = new Uri(string.Format("corpstore://startWin32App?exeName=\"{0}\"&args=\"{1}\"", encodeQueryValue(app.ExeName), encodeQueryValue(app.Args)));
                        break;
                }

                // Now launch the app via a custom protocol handled by ourselves
                logInfo("Attempting to launch {0} type app '{1}'", app.AppType().ToString(), app.DisplayName);
                bool success;
                // A null URI counts as success, so only a real launch attempt can produce the
                // error message.
                if (ourProtocolUrl != null)
                    success = await Launcher.LaunchUriAsync(ourProtocolUrl);
                else
                    success = true;
                
                // LaunchUriAsync returns false when no app is registered for the corpstore scheme.
                if (!success)
                    logErrWithMsg("Error launching app '{0}'; make sure that CorpStoreServer has been registered with the 'corpStore' protocol", app.DisplayName);
                else
                {
                    logInfo("Launched '{0}' application '{1}' OK", app.AppType().ToString(), app.DisplayName);
                }
            }
            else
            {
                // this should never happen - app should always be set
                logErrWithMsg("Internal error launching app - app not defined");
            }
        }
        #endregion Action handlers

        #region Private helpers
        /// <summary>
        /// Expects CurrentApp to be set. Neither branch checks for null, and the create branch
        /// dereferences CurrentApp directly.
        /// </summary>
        public async Task<bool> PinUnpinCurrentAppAsync()
        {
            if(this.IsPinned)
            {
                // The tile is addressed by building a new instance with the same id.
                // RequestDeleteAsync asks the user to confirm, so the result is false if the user
                // declines.
                SecondaryTile spTile = new SecondaryTile(this.CurrentApp.FamilyName);
                bool spDeleteSucceeded = await spTile.RequestDeleteAsync();
                this.OnPropertyChanged("PinUnpinText");
                return spDeleteSucceeded;
            }
            else
            {
                // LogoFn and SplashScreenFn must be absolute URI strings, or the Uri constructor
                // throws before any tile is requested. The tile id is the family name, which
                // matches the lookups in IsPinned.
                bool spCreateSucceeded = await StoreHelper.GenLib.CreateSecondaryTileAsync(this.CurrentApp.FamilyName, this.CurrentApp.DisplayName, new Uri(this.CurrentApp.LogoFn), new Uri(this.CurrentApp.SplashScreenFn), Colors.Tan, true, this.CurrentApp.FamilyName+" launch");
                this.OnPropertyChanged("PinUnpinText");
                return spCreateSucceeded;
            }
        }
        #endregion Private helpers

        #region Private helpers for conveniently logging
        /// <summary>
        /// These wrappers forward to App's logger with format arguments; logErrWithMsg goes to a
        /// separate App method from logErr.
        /// </summary>
        private void logErr(String msg, params object[] p)
        {
            App.LogErr(msg, p);
        }

        private void logErrWithMsg(string msg, params object[] p)
        {
            App.LogErrWithMsg(msg, p);
        }

        private void logInfo(String msg, params object[] p)
        {
            App.LogInfo(msg, p);
        }
        #endregion Private helpers for conveniently logging
    }
}

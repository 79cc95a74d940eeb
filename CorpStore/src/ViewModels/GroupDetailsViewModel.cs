using StoreHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using CorpStore.Models;
using Windows.UI.Popups;
using CorpStore.Common;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel;
using Windows.Foundation;
using Windows.ApplicationModel.Core;
using Windows.Management.Deployment;
using Windows.System;
using Windows.ApplicationModel.Store;
using Newtonsoft.Json;
using Windows.UI.Xaml.Data;
using Windows.UI.ViewManagement;
using Windows.Management.Core;
using Windows.System.Profile;
using Windows.UI.Core;

namespace CorpStore.ViewModels
{
    /// <summary>
    /// View model for the page that shows one group of apps; it keeps the group across
    /// suspend/resume and can reload it from the master catalog.
    /// </summary>
    class GroupDetailsViewModel : BaseViewModel
    {
        #region instance data
        private PackageInfoGroup currentGroup;
        #endregion

        #region Properties

        public PackageInfoGroup CurrentGroup
        {
            get { return currentGroup; }
            set
            {
                currentGroup = value;
                OnPropertyChanged(nameof(CurrentGroup));
            }
        }

        private bool progressIsActive;
        public bool ProgressIsActive
        {
            get { return progressIsActive; }
            set
            {
                progressIsActive = value;
                OnPropertyChanged(nameof(ProgressIsActive));
            }
        }

        public string CorpStoreTitle { get { return App.storeTitle; } }
        #endregion

        #region Methods

        // Allows us to save data to support suspend/resume scenario
        public void SaveState(ref Dictionary<string, object> pageState)
        {
            // serialization support - current group
            if (currentGroup != null)
                pageState["currentGroup"] = JsonConvert.SerializeObject(CurrentGroup);
            else
                pageState["currentGroup"] = "";
        }

        // pageState in null when the app was launched fresh
        public async Task<bool> InitOrRestoreStateAsync(string serializedNavData, Dictionary<string, object> pageState)
        {
            // True only when the group came from navigation data; a restore from page state
            // still returns false.
            bool updated = false;

            if (pageState == null)
            {
                // this app was launched from scratch
                updated = await initFromNavDataAsync(serializedNavData);
            }
            else
            {
                // restore view model data from last suspend/close - deserialization
                if (pageState.ContainsKey(nameof(currentGroup)))
                {
                    // SaveState stores "" when there was no group, and deserializing "" gives
                    // null, so CurrentGroup comes back null in that case rather than throwing.
                    CurrentGroup = JsonConvert.DeserializeObject<PackageInfoGroup>(pageState[nameof(currentGroup)].ToString());
                    logInfo("Deserialized currentGroup object OK");
                }
            }
            return updated;
        }

        /// <summary>
        /// Returns true only when CurrentGroup was assigned, either from the group carried in
        /// navData or from a name lookup in the catalog.
        /// </summary>
        private async Task<bool> initFromNavDataAsync(string serializedData)
        {
            bool updated = false;
            // if we were passed a non-null/non-empty serialized navData object, then deserialize it
            // and try to init based on it.
            logInfo("Attempting to deserialize navData");
            string errMsg;
            var navData = NavData.Deserialize(serializedData, out errMsg);
            if (navData != null)
            {
                logInfo("Deserialized navData OK; groupName = '{0}', currentGroup is {1}", navData.ActiveGroupName, (navData.CurrentGroup == null ? "null" : "provided"));
                // if we were passed a valid currentGroup (which happens in the main nav pane), then 
                // assign our local currentGroup member variable; the UI will be updated the reassignment
                if (navData.CurrentGroup != null)
                {
                    // The main nav pane passes the whole group, so no catalog read is needed on
                    // this path.
                    CurrentGroup = navData.CurrentGroup;
                    updated = true;
                    logInfo("Set CurrentGroup to navData.CurrentGroup OK");
                }
                else
                {
                    // we were not passed the currentGroup obj, but we should have gotten the groupName, so attempt
                    // to find the group that matches that groupName in the master list.
                    logInfo("Attempting to find group with a group Name of '{0}' in init", navData.ActiveGroupName);
                    // A missing catalog or an unknown name yields null, which leaves CurrentGroup
                    // unchanged and the result false.
                    var g = await findCurrentGroupAsync(navData.ActiveGroupName);
                    if (g != null)
                    {
                        CurrentGroup = g;
                        updated = true;
                        logInfo("Found group with group Name '{0}' OK - setting CurrentGroup equal to it", navData.ActiveGroupName);
                    }
                }
            }
            else
            {
                // An empty or null serializedData also gives a null navData, but that is a plain
                // fresh launch and not logged as an error.
                if (!string.IsNullOrEmpty(serializedData))
                {
                    logErr("Error deserializing navData '{0}': {1}", serializedData, errMsg);
                }
            }

            return updated;
        }

        /// <summary>
        /// Case-insensitive substring match on DisplayName, e.g. "mail" matches "Outlook Mail"; an
        /// empty nameSubstring matches every app. Throws if CurrentGroup is null.
        /// </summary>
        public List<PackageInfo> GetAppsByName(string nameSubstring)
        {
            return CurrentGroup.Applications.Where(a => a.DisplayName.IndexOf(nameSubstring, StringComparison.OrdinalIgnoreCase) != -1).ToList();
        }

        public async Task RefreshCurrentGroup()
        {
            // Set through the property so bound UI shows the reloaded group; a group no longer in
            // the catalog leaves CurrentGroup null.
            CurrentGroup = await findCurrentGroupAsync(currentGroup.Name);
        }

        private async Task<PackageInfoGroup> findCurrentGroupAsync(string groupName)
        {
            logInfo("Attempting to load all applications from MasterCatalog.json...");
            PackageInfoGroupList groups = await PackageIO.LoadApplicationGroupsAsync();
            if (groups == null)
                return null;
            // The first group whose name matches case-insensitively wins if names repeat; null
            // when none match.
            return groups.Groups.Where(g => g.Name.Equals(groupName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        #region Logging

        private void logErr(string msg, params object[] p)
        {
            App.LogErr(msg, p);
        }

        private void logErrWithMsg(string msg, params object[] p)
        {
            App.LogErrWithMsg(msg, p);
        }

        private void logInfo(string msg, params object[] p)
        {
            App.LogInfo(msg, p);
        }
        #endregion
        #endregion
    }
}

namespace CorpStore.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading.Tasks;
    using Windows.Foundation;
    using Windows.Storage;
    using Windows.Storage.Search;
    using Windows.System;
    using CorpStore.Common;
    using CorpStore.Library;
    using CorpStore.Models;

    using StoreHelper;

    internal class MainViewModel : BaseViewModel
    {
        private StorageFileQueryResult _query;
        private bool progressIsActive;
        private PackageInfoGroupList groupList;
        private int selectedFlipIndex;

        public MainViewModel()
        {
        }

        public bool ProgressIsActive
        {
            get
            {
                return this.progressIsActive;
            }
            set
            {
                this.progressIsActive = value;
                this.OnPropertyChanged("ProgressIsActive");
            }
        }

        /// <summary>
        /// Very conveniently, the listview grouping mechanism creates headers automatically when you
        /// set the ItemsSource property to an IEnumerable that can iterate over a group of IEnumerables
        /// (provided you also create a CollectionViewSource with its IsSourceGrouped property
        /// set to True in xaml markup).
        /// </summary>
        public PackageInfoGroupList GroupList
        {
            get
            {
                return this.groupList;
            }

            set
            {
                this.groupList = value;
                // An empty property name tells bindings that every property may have changed, so
                // the title and group flag refresh too; the two named notifications after it
                // repeat that for listeners that check names.
                this.OnPropertyChanged(string.Empty);
                this.OnPropertyChanged("CorpStoreTitle");
                this.OnPropertyChanged("GroupsExist");
            }
        }

        /// <summary>
        /// For treatment elsewhere whenever no groups are to be displayed.
        /// </summary>
        public bool GroupsExist
        {
            get
            {
                return this.groupList != null && this.groupList.Groups.Count > 0;
            }
        }

        /// <summary>
        /// name of the corp store as defined in masterCatalog.json settings.  Forwarding here
        /// so that it can be treated like other data-bound properties (also, App knows nothing
        /// about data-binding).
        /// </summary>
        public string CorpStoreTitle
        {
            get
            {
                return App.storeTitle;
            }
        }

        /// <summary>
        /// Used by databinding in MainPage to a property of flipView1 so that it can be advanced through
        /// the source code behind whenever SearchPage.ViewModel changes its own index (by clicking on search
        /// results).
        /// </summary>
        public int SelectedFlipIndex
        {
            get
            {
                return this.selectedFlipIndex;
            }

            set
            {
                this.SetProperty(ref this.selectedFlipIndex, value, "SelectedFlipIndex");
            }
        }

        /// <summary>
        /// Read masterCatalog.json into a group list (shown in flipview1)
        /// </summary>
        /// <param name="navData">not used; may be left out</param>
        /// <returns>true if correctly initialized; false for any error condition</returns>
        public async Task<bool> InitAsync(NavData navData = null)
        {
            // A null result means the catalog could not be loaded; the previous group list is then
            // lost as well, and callers get false.
            this.groupList = await PackageIO.LoadApplicationGroupsAsync();
            if (this.groupList != null)
            {
                // The title is only replaced when the key is present; a present key with a null
                // value falls back to "App Store", an absent key keeps whatever title App already
                // holds.
                if (this.groupList.Settings.Keys.Contains("corpStoreTitle"))
                    App.storeTitle = this.groupList.Settings["corpStoreTitle"] ?? "App Store";

                // Assigning through the property rather than the field raises the change
                // notifications, including the one for CorpStoreTitle set just above.
                this.GroupList = this.groupList;
            }

            return this.groupList != null;
        }

        /// <summary>
        /// Like the name says, form and return a list of PackageInfo objects whose Name member contains the 'nameSubstring'
        /// </summary>
        /// <param name="nameSubstring">substring to match with Name member</param>
        /// <returns>an empty list whenever no matches found</returns>
        public List<PackageInfo> GetAppsByName(string nameSubstring)
        {
            // Throws if GroupList is still null, so call this only after InitAsync has returned
            // true. Matching ignores case, and an empty substring matches every application.
            List<PackageInfo> results = this.GroupList.Groups
                .SelectMany(g => g.Applications)
                .Where(a => a.DisplayName.IndexOf(nameSubstring, StringComparison.OrdinalIgnoreCase) != -1)
                .ToList();

            return results;
        }

        /// <summary>
        /// If 'MasterCatalog.json' is not found in the LocalFolder, try launching the corpStoreServer
        /// through a corpstore uri so that a new one can be produced, and monitor changes to the
        /// LocalFolder via this._query and the 'OnFilesChanged' argument; otherwise initialize the
        /// viewModel by calling InitAsync whenever 'forceRefresh' is true.
        /// </summary>
        public async Task<bool> checkEnvironment(TypedEventHandler<IStorageQueryResultBase, object> OnFilesChanged, bool forceRefresh = true)
        {
            bool res = false;

            // The busy flag is cleared first; only the launch path turns it back on, and only
            // while waiting for the server.
            ProgressIsActive = false;

            // A missing catalog always triggers the server request, whatever forceRefresh says;
            // with forceRefresh false an existing file is reported as ready without reloading.
            if (!await (ApplicationData.Current.LocalFolder.FileExistsAsync("MasterCatalog.json")))
                res = await LaunchUpdateMasterRequest(OnFilesChanged);
            else if (forceRefresh)
                res = await this.InitAsync(null);
            else
                res = true;

            return res;
        }

        /// <summary>
        /// Attempt to launch the corpStoreServer through a corpstore uri; monitor changes in the file
        /// system via this._query and OnFilesChanged
        /// </summary>
        public async Task<bool> LaunchUpdateMasterRequest(TypedEventHandler<IStorageQueryResultBase, object> OnFilesChanged)
        {
            try
            { 
                var uri = new Uri(string.Format("corpstore://updateMasterCatalog?mode=quiet"));

                logInfo("Attempting to create masterCatalog.json through CorpStoreServer; launch uri is '{0}'...", uri.ToString());

                // Awaited so the request is sent only after the user dismisses the message.
                await logInfoWithMsg("Master Catalog not found.  Click [Ok] to send a request to create it...");

                ProgressIsActive = true;

                bool svrLaunched = await Launcher.LaunchUriAsync(uri);
                if (svrLaunched)
                {
                    // The query and its ContentsChanged subscription exist only after a successful
                    // launch; StopListeningToFilesChanged throws if it is called before that. A
                    // query from an earlier launch is let go of first.
                    if (_query != null)
                        _query.ContentsChanged -= OnFilesChanged;
                    _query = ApplicationData.Current.LocalFolder.CreateFileQuery();

                    _query.ContentsChanged += OnFilesChanged;

                    // The files are fetched but not used; the result is still awaited before
                    // returning true.
                    var files = await _query.GetFilesAsync();

                    // True here means only that the server was launched; the catalog arrives
                    // later, reported through OnFilesChanged.
                    return true;
                }
                else
                {
                    ProgressIsActive = false;
                    logErrWithMsg("Error launching corpStoreServer to create masterCatalog.json; make sure that CorpStoreServer has been registered with the 'corpStore' protocol");
                }
            }
            catch (Exception exc)
            {
                logErrWithMsg("Error launching corpStoreServer to create master catalog - unhandled exception: {0}", exc.Message);
                ProgressIsActive = false;
            }

            return false;
        }

        /// <summary>
        /// Pass the same handler given to LaunchUpdateMasterRequest, or the subscription stays in
        /// place.
        /// </summary>
        public void StopListeningToFilesChanged(TypedEventHandler<IStorageQueryResultBase, object> OnFilesChanged)
        {
            _query.ContentsChanged -= OnFilesChanged;
        }

        // ********** logging functions for this virtual corp - each forwards
        // **********                         to static member functions in App class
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

        private Task logInfoWithMsg(string msg, params object[] p)
        {
            return App.LogInfoWithMsg(msg, p);
        }
    }
}

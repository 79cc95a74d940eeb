using CorpStore.Common;
using CorpStore.Models;
using Newtonsoft.Json;
using StoreHelper;
using System;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Management.Core;
using Windows.Management.Deployment;
using Windows.Storage;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace CorpStore.ViewModels
{
    /// <summary>
    /// Reads MasterCatalog.json from local app data and points every app's image paths at the files
    /// copied into Local/AppFiles.
    /// </summary>
    class PackageIO
    {
        // reads the master catalog of all corp store apps 
        public async static Task<PackageInfoGroupList> LoadApplicationGroupsAsync()
        {
            // Stays null when the catalog file is absent or reading, parsing or path fixing
            // throws; callers must handle a null result.
            PackageInfoGroupList groupList = null;

            // this call may fail the first time, or a network error/timeout may occur when trying to access the cloud app
            try
            {
                // if no MasterCatalog.json file right after initial install, load it manually
                if (await StoreHelper.GenLib.FileExistsAsync(ApplicationData.Current.LocalFolder, "MasterCatalog.json"))
                {
                    var file = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appdata:///local/MasterCatalog.json"));
                    var jsonContentAsString = await FileIO.ReadTextAsync(file);
                    groupList = JsonConvert.DeserializeObject<PackageInfoGroupList>(jsonContentAsString);
                    // Runs inside the try, so a catalog missing Groups, FeaturedApps, Applications
                    // or Screenshots throws here, is logged, and the whole list is lost.
                    fixImageFilenames(groupList);
                }
                else
                {
                    App.LogErr("Cannot load applications groups since master catalog has not been created");
                }
            }
            catch (Exception ex)
            {
                App.LogErr("Unhandled exception while loading application groups: {0}", ex.Message);
            }

            return groupList;
        }

        // the json file data contains the filename w/o a local prefix; our file deployment copied 
        // them to the appdata/local dir under the AppFiles folder, so set the final location now
        static void fixImageFilenames(PackageInfoGroupList groupList)
        {
            foreach (PackageInfoGroup group in groupList.Groups)
            {
                foreach (PackageInfo pi in group.Applications)
                {
                    // Paths are built from the package Name, overwriting whatever file name the
                    // JSON held, so the deployed files must follow the "{Name}_logo.png" pattern.
                    pi.LogoFn = string.Format("ms-appdata:///Local/AppFiles/{0}_logo.png", pi.Name);
                    pi.SplashScreenFn = string.Format("ms-appdata:///Local/AppFiles/{0}_splashscreen.png", pi.Name);

                    for (int i = 0; i < pi.Screenshots.Count; i++)
                    {
                        pi.Screenshots[i].Filename = string.Format("ms-appdata:///Local/AppFiles/{0}_screenshot{1}.png", pi.Name, i);
                    }
                }
            }

            // Featured apps are separate objects from the ones in groups, so their paths are fixed
            // again using the same naming rules.
            foreach (PackageInfo pi in groupList.FeaturedApps)
            {
                pi.LogoFn = string.Format("ms-appdata:///Local/AppFiles/{0}_logo.png", pi.Name);
                pi.SplashScreenFn = string.Format("ms-appdata:///Local/AppFiles/{0}_splashscreen.png", pi.Name);

                for (int i = 0; i < pi.Screenshots.Count; i++)
                {
                    pi.Screenshots[i].Filename = string.Format("ms-appdata:///Local/AppFiles/{0}_screenshot{1}.png", pi.Name, i);
                }
            }
        }
    }
}

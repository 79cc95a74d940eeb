/*
 * A Windows background task that, on each run, shows every toast XML file queued in the local
 * Toasts folder and deletes it, then rebuilds the application's live tile from a JSON list of
 * featured packages. Run takes a deferral, awaits the toast step and then the tile step, and
 * completes the deferral after both. Each step catches its own exceptions, logs them to debug
 * output and returns false, so a failed toast pass still lets the tile update run. The tile step
 * reads PackageInfo records, derives a logo URI and a display name from each, and fills a wide
 * peek image-collection template.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Windows.UI.Notifications;
using Windows.Data.Xml.Dom;
using Newtonsoft.Json;

namespace CorpStoreTasks
{
    public sealed class CorpStoreTask : IBackgroundTask
    {
        /// <summary>
        /// Created with the task object and used by defineTile; clearAppTiles creates a separate
        /// updater for the same application.
        /// </summary>
        Windows.UI.Notifications.TileUpdater updater = Windows.UI.Notifications.TileUpdateManager.CreateTileUpdaterForApplication();

        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // Run is async void, so the deferral keeps the task alive across the awaits until
            // Complete is called after both steps.
            BackgroundTaskDeferral deferral = taskInstance.GetDeferral();

            bool success = await showToastsAsync();
            // The handler is attached only after the toasts are shown and has an empty body, so
            // cancellation does not interrupt either step.
            taskInstance.Canceled += (sender, reason) =>
            {
            };
            bool tileSuccess = await updateLiveTileAsync();
            deferral.Complete();
        }

        async Task<bool> showToastsAsync()
        {
            try
            {
                // If the Toasts folder does not exist this call throws, and the method returns
                // false without showing anything.
                var appFolder = await ApplicationData.Current.LocalFolder.GetFolderAsync("Toasts");
                var folderFiles = await appFolder.GetFilesAsync();
                // The extension check ignores case, so "A.XML" is picked up as well as "a.xml".
                var files = folderFiles.Where(f => Path.GetExtension(f.Name).Equals(".xml", StringComparison.OrdinalIgnoreCase));
                foreach (StorageFile xmlFile in files)
                {
                    String toastXmlText = await FileIO.ReadTextAsync(xmlFile);
                    XmlDocument toastXml = new XmlDocument();
                    toastXml.LoadXml(toastXmlText);
                    ToastNotification toast = new ToastNotification(toastXml);
                    ToastNotificationManager.CreateToastNotifier().Show(toast);
                    // Deleting after showing means each file is shown once; if loading or showing
                    // one throws, the loop stops and that file and any later ones stay for the
                    // next run.
                    await xmlFile.DeleteAsync();
                }
            }
            catch (Exception e)
            {
                logErr("Unhandled exception while trying to show toasts for most recent Corp apps: {0}", e.Message);
                return false;
            }
            return true;
        }

        async Task<bool> updateLiveTileAsync()
        {
            bool result = false;
            try
            {
                // The tile is cleared before the JSON is read, so if reading or parsing fails the
                // tile is left empty.
                this.clearAppTiles();
                List<String> appNames = new List<string>();
                List<String> displayNames = new List<string>();
                StorageFile latestAppsFile = await StorageFile.GetFileFromApplicationUriAsync(new Uri("ms-appdata:///local/Toasts/LastFeatured.json"));
                String json = await FileIO.ReadTextAsync(latestAppsFile);
                List<PackageInfo> packages = JsonConvert.DeserializeObject<List<PackageInfo>>(json);
                foreach (PackageInfo pkg in packages)
                {
                    appNames.Add(String.Format("ms-appdata:///Local/AppFiles/{0}_logo.png", pkg.Name));
                    displayNames.Add(pkg.DisplayName);
                }
                // The image URIs arrive as the images parameter and the display names as the
                // appNames parameter.
                defineTile(appNames, displayNames);
                result = true;
            }
            catch (Exception e)
            {
                logErr("Unhandled exception in updateAppTile: {0}", e.Message);
            }
            return result;
        }

        void defineTile(List<String> images, List<String> appNames)
        {
            XmlDocument updXml = Windows.UI.Notifications.TileUpdateManager.GetTemplateContent(TileTemplateType.TileWidePeekImageCollection01);
            setXmlElements(updXml, images, appNames);
            TileNotification updTile = new TileNotification(updXml);
            updater.Update(updTile);
            logInfo("Sent update for tile with app names {0}", String.Join(",", appNames));
        }

        void setXmlElements(XmlDocument xml, List<String> images, List<String> appNames)
        {
            // The template is expected to hold at least five image elements for the base logo plus
            // four app slots.
            XmlNodeList tileImageAttributes = xml.GetElementsByTagName("image");
            XmlNodeList tileTextAttributes = xml.GetElementsByTagName("text");
            ((XmlElement)tileImageAttributes[0]).SetAttribute("src", "ms-appx:///Assets/CorpStore 150x150.png");
            // The template is filled as one base logo plus up to four app slots; with fewer
            // featured apps only their slots are filled.
            for (int j = 0; j < Math.Min(4, images.Count); j++)
            {
                ((XmlElement)tileImageAttributes[j+1]).SetAttribute("src", images[j]);
            }
            // For the names "Mail" and "Maps" the second text element reads "Mail, Maps".
            if (tileTextAttributes.Count >= 2)
            {
                tileTextAttributes[0].InnerText = "Most Recent Apps";
                tileTextAttributes[1].InnerText = String.Join(", ", appNames);
            }
        }

        void clearAppTiles()
        {
            var appTileUpdater = Windows.UI.Notifications.TileUpdateManager.CreateTileUpdaterForApplication();
            appTileUpdater.Clear();
        }

        void logInfo(String format, params object[] p)
        {
            // Messages go only to debug output, with an "INFO: " or "ERR!: " prefix.
            Debug.WriteLine("INFO: " + String.Format(format, p));
        }

        void logErr(String format, params object[] p)
        {
            Debug.WriteLine("ERR!: " + String.Format(format, p));
        }
    }


    class PackageInfo
    {
        public String Name { get; set; }
        public String FamilyName { get; set; }
        public String CreateDate { get; set; }
        public String InstalledLocation { get; set; }
        public String AppxFn { get; set; }
        public String StoreID { get; set; }
        public String ExeName { get; set; }
        public String DisplayName { get; set; }
        public String PublisherDisplayName { get; set; }
        public String Version { get; set; }
        public String Description { get; set; }
        public String GroupName { get; set; }
        public String Identity { get; set; }
        public String SplashScreenFn { get; set; }
        public String LogoFn { get; set; }
        public List<ScreenshotInfo> Screenshots { get; set; }
        public List<String> Features { get; set; }
        public String Args { get; set; }
        public bool IsFeatured { get; set; }

        public PackageInfo()
        {
            // A newly constructed record starts with empty, non-null lists rather than null.
            Screenshots = new List<ScreenshotInfo>();
            Features = new List<String>();
        }

        public String ShortDescription
        {
            get
            {
                // Keeps at most the first 20 characters: a 12-character description comes back
                // whole, a 30-character one is cut to 20, and null gives an empty string.
                if (Description != null) return Description.Substring(0, Math.Min(Description.Length, 20));
                else return "";
            }
        }

        public AppType AppType()
        {
            AppType theType = CorpStoreTasks.AppType.unknown;
            // StoreID is checked before ExeName, and a package with neither becomes enterpriseApp,
            // so this method never returns unknown.
            if (!String.IsNullOrEmpty(StoreID)) theType = CorpStoreTasks.AppType.storeApp;
            else if (!String.IsNullOrEmpty(ExeName)) theType = CorpStoreTasks.AppType.win32App;
            else theType = CorpStoreTasks.AppType.enterpriseApp;
            return theType;
        }
    }

    class ScreenshotInfo
    {
        public String Filename { get; set; }
        public String Description { get; set; }

        public ScreenshotInfo() { }

        public ScreenshotInfo(String filename, String description)
        {
            Filename = filename;
            Description = description;
        }
    }

    enum AppType { storeApp, enterpriseApp, win32App, unknown }
}

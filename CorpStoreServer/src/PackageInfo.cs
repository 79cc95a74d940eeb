/*
 * Plain data classes that Newtonsoft.Json reads from and writes to the catalog files. Constructors
 * start every collection empty, so JSON that omits a list still gives an empty list rather than
 * null.
 */
using System.Collections.Generic;

namespace CorpStoreServer
{
    /// <summary>
    /// The catalog's JSON: settings as key/value text, the groups of apps and the featured apps.
    /// </summary>
    public class PackageInfoGroupList
    {
        public Dictionary<string, string> Settings { get; set; }
        public List<PackageInfoGroup> Groups { get; set; }
        /// <summary>
        /// UpdateMasterCatalog discards this list and refills it from the apps whose IsFeatured is
        /// true.
        /// </summary>
        public List<PackageInfo> FeaturedApps { get; set; }

        public PackageInfoGroupList()
        {
            Settings = new Dictionary<string, string>();
            Groups = new List<PackageInfoGroup>();
            FeaturedApps = new List<PackageInfo>();
        }
    }

    public class PackageInfoGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<PackageInfo> Applications { get; set; }

        public PackageInfoGroup()
        {
            Applications = new List<PackageInfo>();
        }
    }

    public class PackageInfo
    {
        /// <summary>
        /// Used in the names of the app's copied images and toast file, and to tell new apps from
        /// those in the previous master catalog.
        /// </summary>
        public string Name { get; set; }
        public string FamilyName { get; set; }
        public string CreateDate { get; set; }
        /// <summary>
        /// Filled in by UpdateMasterCatalog with the package folder, the exe path or "".
        /// </summary>
        public string InstalledLocation { get; set; }
        public string AppxFn { get; set; }
        public string StoreID { get; set; }
        public string ExeName { get; set; }
        public string DisplayName { get; set; }
        public string PublisherDisplayName { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Set by UpdateMasterCatalog from the enclosing group's Name.
        /// </summary>
        public string GroupName { get; set; }
        public string Identity { get; set; }
        public string SplashScreenFn { get; set; }
        public string LogoFn { get; set; }
        /// <summary>
        /// Position in this list numbers the copied file, as in Name_screenshot0.png.
        /// </summary>
        public List<ScreenshotInfo> Screenshots { get; set; }
        public List<string> Features { get; set; }
        public string Args { get; set; }
        public bool IsFeatured { get; set; }

        public PackageInfo()
        {
            Screenshots = new List<ScreenshotInfo>();
            Features = new List<string>();
        }
    }

    public class ScreenshotInfo
    {
        public string Filename { get; set; }
        public string Description { get; set; }
    }
}

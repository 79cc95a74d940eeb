/*
 * Holds the catalog as string settings keyed by name, a list of app groups and a separate list of
 * featured apps. The constructor creates all three empty, so none is null until something assigns
 * it.
 */
using System.Collections.Generic;
using Windows.UI.Xaml.Media.Imaging;
using CorpStore.Common;
using Windows.Storage.AccessCache;
using Windows.Storage;
using Windows.Storage.Streams;
using StoreHelper;

namespace CorpStore.Models
{
    public class PackageInfoGroupList
    {
        public Dictionary<string, string> Settings { get; set; }
        public List<PackageInfoGroup> Groups { get; set; }
        public List< PackageInfo> FeaturedApps { get; set; }
        public PackageInfoGroupList()
        {
            Settings = new Dictionary<string, string>();
            Groups = new List<PackageInfoGroup>();
            FeaturedApps = new List< PackageInfo >();
        }
        
    }
}

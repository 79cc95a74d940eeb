using System;
using System.Collections.Generic;
using Windows.UI.Xaml.Media.Imaging;
using CorpStore.Common;
using StoreHelper;

namespace CorpStore.Models
{
    // **************************************************************************
    // The navigation type in the whole system for which apps are grouped by group name.  Groups are stored in the info file.
    // Each group is a tab page
    public class PackageInfoGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List< PackageInfo > Applications { get; set; }

        /// <summary>
        /// Name and Description start empty rather than null so bindings show blank text.
        /// </summary>
        public PackageInfoGroup()
        {
            Name = "";
            Description = "";
            Applications = new List<PackageInfo>();
        }

        public void AddApplication(PackageInfo app)
        {
            Applications.Add(app);
        }

        public void SortApplicationsByName()
        {
            // Ordinal rules follow string.CompareTo under the current culture; a null DisplayName
            // on the left side throws.
            Applications.Sort((a1, a2) => { return a1.DisplayName.CompareTo(a2.DisplayName); });
        }
    }
}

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
            // Compares under the current culture, as string.CompareTo does; an app without a
            // DisplayName sorts first.
            Applications.Sort((a1, a2) => { return string.Compare(a1.DisplayName, a2.DisplayName); });
        }
    }
}

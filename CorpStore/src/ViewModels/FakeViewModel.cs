/*
 * Builds fixed sample data for a view model: a group list with three settings, ten groups of five
 * apps each, and the first app of every group marked as featured. The constructor fills this list
 * first. It then takes the first featured app as the current app and adds ten features and four
 * screenshots to that same object, so each step relies on the one before it.
 */
using System;
using System.Collections.Generic;
using CorpStore.Common;
using CorpStore.Models;

namespace CorpStore.ViewModels
{
    class FakeViewModel : BaseViewModel
    {
        public PackageInfoGroupList GroupList { get; set; }

        public String CorpStoreTitle
        {
            get
            {
                // Reads the title from the settings added in defineGroupList; a null entry becomes
                // an empty string.
                return this.GroupList.Settings["corpStoreTitle"] ?? "";
            }
        }
        public PackageInfo CurrentApp { get; set; }

        public PackageInfoGroup CurrentGroup
        {
            get
            {
                // Each read builds a new group with fixed text, so changes made to a returned
                // group are not kept.
                PackageInfoGroup grp = new PackageInfoGroup()
                {
                    Name = "Test Group",
                    Description = "My Descrip"
                };
                return grp;
            }
        }
        public ScreenshotInfo SelectedScreenshot { get; set;  }
        public String InstallRunText { get { return "Install & Run"; } }
        public String PinUnpinText { get { return "Pin to Start"; } }

        public FakeViewModel()
        {
            defineGroupList();
            defineCurrentApp();
            defineFeatures();
            defineScreenshots();

            // These notifications are raised only after all the data is set, so bindings read the
            // finished values.
            OnPropertyChanged("SelectedScreenShot");
            OnPropertyChanged("CurrentApp");
            OnPropertyChanged("CurrentGroup");
            OnPropertyChanged("GroupList");
            OnPropertyChanged("GroupList.FeaturedApps");
        }

        private void defineScreenshots()
        {
            // The current app already holds one screenshot from its initializer, so after these
            // four additions it has five, and index 0 selects that first one.
            for (int i = 0; i < 4; i++)
            {
                this.CurrentApp.Screenshots.Add(new ScreenshotInfo() {
                    Filename = "ms-appx:///Assets/SunsetOnBoat.jpg",
                    Description = "This is my awesome screenshot!"
                    });
            }
            this.SelectedScreenshot = this.CurrentApp.Screenshots[0];
        }
        private void defineFeatures()
        {
            // Adds ten long strings, numbered 0 to 9, to the current app's features.
            for (int i = 0; i < 10; i++)
            {
                this.CurrentApp.Features.Add("Feature " + i.ToString() + " - very interesting indeed!  This is another very, very long feature to see if it will wrap!");
            }
        }

        private void defineCurrentApp()
        {
            // FeaturedApps holds the first app of each of the ten groups, so index 0 is the app
            // named App 0-0; this needs defineGroupList to have run first.
            this.CurrentApp = this.GroupList.FeaturedApps[0];
        }

        private void defineGroupList()
        {
            this.GroupList = new PackageInfoGroupList();
            this.GroupList.Settings.Add("corpDisplayName", "Contoso");
            this.GroupList.Settings.Add("corpPublisherDisplayName", "Microsoft Corporation");
            this.GroupList.Settings.Add("corpStoreTitle", "Contoso App Store");

            for (Int32 i = 0;  i < 10;  i++)
            {
                PackageInfoGroup grp = new PackageInfoGroup();
                grp.Name = "Group " + i.ToString();
                grp.Description = "Description for Group " + i.ToString();

                for (Int32 j = 0;  j < 5;  j++)
                {
                    // Names put the app index first and the group index second, so j = 2 in group
                    // i = 7 gives App 2-7.
                    PackageInfo app = new PackageInfo()
                    {
                        DisplayName = String.Format("App {0}-{1}", j, i),
                        Name = String.Format("App {0}-{1}", j, i),
                        LogoFn = "ms-appx:///Assets/StoreLogo.scale-100.png",
                        SplashScreenFn = "ms-appx:///Assets/StoreLogo.scale-100.png",
                        Screenshots = new List<ScreenshotInfo>(new ScreenshotInfo[] { 
                                new ScreenshotInfo("ms-appx:///Assets/SunsetOnBoat.jpg", "One and only screenshot")
                            }),
                        Description = String.Format("This is my very long description to see how it wraps in the little texblock for app {0}, group {1} sdjkldsaf jk jfdsal jasdlf jdsajf ldsa jfldsa jf jldsaj flkdsa jflkdsafd jlfjdsalf jdsaf jldsajl jfldsajfldsa jf jlkdsaflkdsa jfl jdsalf jl jdsafl jdsalf jdsalf jdsalkf jdsalkjslkda jfldsa jfll jdsafl jdsalf jdsalf jdsalf jlsa jfdsa jfldsa jf jdsalf jdsalf dsal fdsaj fk jdsalf dsaf jdsalfjs sla", j, i),
                        CreateDate = "1/1/1980",
                        Version = "1.0.0.0",
                        PublisherDisplayName = "Test Publishing",
                        GroupName = "Test Group",
                        InstalledLocation = @"c:\temp"
                    };

                    grp.AddApplication(app);

                    // Only the first app of each group (j = 0) goes into the featured list, which
                    // gives ten featured apps.
                    if (j == 0)
                        this.GroupList.FeaturedApps.Add(app);
                }

                this.GroupList.Groups.Add(grp);
            }
        }

    }
}

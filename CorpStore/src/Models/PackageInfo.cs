/*
 * Describes one catalog app as a bindable, JSON-serializable model and resolves its images lazily.
 * Each image property creates its BitmapImage on first read and hands it to GenLib to fill
 * asynchronously. GenLib loads from a web URI when the filename contains "://", and otherwise from
 * the AppFiles subfolder of the local folder. Setting a filename raises change notification for
 * both the filename and its image property. The three image properties are marked JsonIgnore, so
 * their bitmaps are left out of the serialized form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using Windows.UI.Xaml.Media.Imaging;
using CorpStore.Common;
using Newtonsoft.Json;
using StoreHelper;

namespace CorpStore.Models
{
    // **************************************************************************
    public class PackageInfo : BindableBase
    {
        public string Name { get; set; }
        public string FamilyName { get; set; }
        public string CreateDate { get; set; }
        public string InstalledLocation { get; set; }
        public string AppxFn { get; set; }
        public string StoreID { get; set; }
        public string ExeName { get; set; }
        public string DisplayName { get; set; }
        public string PublisherDisplayName { get; set; }
        public string Version { get; set; }
        public string Description { get; set; }
        public string GroupName { get; set; }

        // This is the string that is tied to the ListenForAppInstallNotifications notification.  We will use it to check & see if this app is the one issuing a notification.
        public string Identity { get; set; }

        private string splashScreenFn;
        /// <summary>
        /// Stays null until SplashScreenImage is first read; after that every read returns this
        /// same instance.
        /// </summary>
        private BitmapImage splashScreenImage = null;

        public string SplashScreenFn
        {
            get
            {
                return splashScreenFn;
            }
            set
            { 
                splashScreenFn = value;

                // Reset the image
                OnPropertyChanged("SplashScreenFn");
                OnPropertyChanged("SplashScreenImage");
            }
        }

        // The property changed method fires when the xaml requests this property, so delay loading of the image (file).
        [JsonIgnore]
        public BitmapImage SplashScreenImage
        {
            get
            {
                if (splashScreenImage == null)
                {
                    splashScreenImage = new BitmapImage();
                    if (splashScreenFn.IndexOf("://") == -1)
                        StoreHelper.GenLib.SetImageFromLocalFolderAsync(splashScreenImage, getFnWithoutLocalFolder(splashScreenFn));
                    else
                        StoreHelper.GenLib.SetImageFromUriAsync(splashScreenImage, splashScreenFn);
                }
                return splashScreenImage;
            }
        }

        private string logoFn;
        // This is usually in the web or in local AppFiles folder.
        public string LogoFn
        {
            get
            {
                return logoFn;
            }
            set
            {
                logoFn = value;
                OnPropertyChanged("LogoFn");
                OnPropertyChanged("LogoImage");
            }
        }
        private BitmapImage logoImage = null;

        [JsonIgnore]
        public BitmapImage LogoImage
        {
            get
            {
                if (logoImage == null)
                {
                    logoImage = new BitmapImage();
                    // A null LogoFn takes the local-folder branch. Path.GetFileName(null) returns
                    // null, so the requested path becomes just "AppFiles\".
                    if (logoFn == null || logoFn.IndexOf("://") == -1)
                        StoreHelper.GenLib.SetImageFromLocalFolderAsync(logoImage, getFnWithoutLocalFolder(logoFn));
                    else
                        StoreHelper.GenLib.SetImageFromUriAsync(logoImage, logoFn);
                }
                return logoImage;
            }
        }

        private List<ScreenshotInfo> screenshots;
        public List<ScreenshotInfo> Screenshots
        {
            get
            {
                return screenshots;
            }
            set
            {
                screenshots = value;

                // This will also reset the first screenshot data when anything sets the screenshots.
                OnPropertyChanged("Screenshots");
                OnPropertyChanged("FirstScreenshotImage");
            }
        }

        public PackageInfo()
        {
            // The constructor goes through the setters, so Screenshots and Features start as empty
            // collections rather than null. FirstScreenshotFn relies on this when it reads
            // Screenshots.Count.
            Screenshots = new List<ScreenshotInfo>();
            Features = new ObservableCollection<string>();
        }

        private ObservableCollection<String> features;
        public ObservableCollection<string> Features
        {
            get
            {
                return features;
            }
            set
            {
                features = value;

                OnPropertyChanged("Features");
            }
        }
        //what should appear on a one or two line high "shortDescription" that represents this app
        public string ShortDescription
        {
            get
            {
                // Returns at most the first 20 characters. A 45-character description yields its
                // first 20, a 7-character one comes back whole, and null gives an empty string.
                if ( this.Description != null )
                    return this.Description.Substring(0, Math.Min(this.Description.Length, 20));
                else
                    return "";
            }
        }

        // Get the filename for the screenshot to use as the main screenshot
        public string FirstScreenshotFn
        {
            get
            {
                // With no screenshots, the splash screen filename is used, so the first-screenshot
                // image shows the splash screen instead.
                if (Screenshots.Count > 0)
                    return Screenshots[0].Filename;
                else
                    return SplashScreenFn;
            }
        }

        private BitmapImage firstScreenshotImage;
        [JsonIgnore]
        public BitmapImage FirstScreenshotImage
        {
            get
            {
                // Built once, on first read. FirstScreenshotFn is evaluated at that moment, so it
                // reflects the screenshots present then.
                if (firstScreenshotImage == null)
                {
                    firstScreenshotImage = new BitmapImage();
                    if (FirstScreenshotFn == null || FirstScreenshotFn.IndexOf("://") == -1)
                        StoreHelper.GenLib.SetImageFromLocalFolderAsync(firstScreenshotImage, getFnWithoutLocalFolder(FirstScreenshotFn));
                    else
                        StoreHelper.GenLib.SetImageFromUriAsync(firstScreenshotImage, FirstScreenshotFn);
                }
                return firstScreenshotImage;
            }
        }

        // Figure out the application type.
        public eAppType AppType()
        {
            // The order of the checks decides the type. A non-empty StoreID wins even when ExeName
            // is set, an ExeName alone means a Win32 app, and with neither it is an enterprise
            // app, so unknown is never returned.
            eAppType res = eAppType.unknown;

            if (!String.IsNullOrEmpty(StoreID))
                res = eAppType.storeApp;
            else if (!String.IsNullOrEmpty(ExeName))
                res = eAppType.win32App;
            else
                res = eAppType.enterpriseApp;

            return res;
        }

        // **************************************************************************
        // pvt 
        private string getFnWithoutLocalFolder(string fn)
        {
            // Any directory part is dropped and only the file name is kept under AppFiles;
            // "Apps\Foo\logo.png" becomes "AppFiles\logo.png".
            return string.Format("AppFiles\\{0}", Path.GetFileName(fn));
        }

        public string Args { get; set; }
        public bool IsFeatured { get; set; }
    }
}

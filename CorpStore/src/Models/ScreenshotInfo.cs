/*
 * A bindable screenshot entry that pairs a filename with a description. Its image is created on
 * first read and filled asynchronously by GenLib, from a web URI when the filename contains "://"
 * or else from the AppFiles folder under local storage. The image is excluded from JSON, so
 * Filename and Description are the properties that get stored.
 */
using System;
using System.IO;
using Windows.UI.Xaml.Media.Imaging;
using CorpStore.Common;
using Newtonsoft.Json;
using StoreHelper;

namespace CorpStore.Models
{
    // **************************************************************************
    public class ScreenshotInfo : BindableBase
    {
        private string filename;    // This can be either a relative (to the localFolder/AppFiles) or web redirect.
        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                filename = value;
                OnPropertyChanged("Filename");

                // Force the image to get set
                OnPropertyChanged("ScreenshotImage");
            }
        }

        // The property changed method fires when the xaml requests this property, so delay loading of the image (file).
        private BitmapImage screenshotImage = null;
        [JsonIgnore]
        public BitmapImage ScreenshotImage
        {
            get
            {
                if (screenshotImage == null)
                {
                    screenshotImage = new BitmapImage();
                    if (filename.IndexOf("://") == -1)
                        StoreHelper.GenLib.SetImageFromLocalFolderAsync(screenshotImage, getFnWithoutLocalFolder(filename));
                    else
                        StoreHelper.GenLib.SetImageFromUriAsync(screenshotImage, filename);
                }
                return screenshotImage;
            }
        }
        public string Description { get; set; }


        // *************************************************
        public ScreenshotInfo()
        {
        }

        // *************************************************
        public ScreenshotInfo(string filename, string description)
        {
            // Assigns through the property so that both change notifications fire during
            // construction.
            Filename = filename;
            Description = description;
        }

        // *************************************************
        private string getFnWithoutLocalFolder(string fn)
        {
            // Path.GetFileName discards every directory part, so any relative path collapses to a
            // file directly inside AppFiles.
            return string.Format("AppFiles\\{0}", Path.GetFileName(fn));
        }
    }
}

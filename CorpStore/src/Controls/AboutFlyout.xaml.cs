/*
 * Settings flyout that shows the running app's version and the local state folder path when it is
 * built. On a button click it widens itself, reads the release notes text packaged with the app,
 * and reveals the border holding that text.
 */
using Windows.Storage;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media.Imaging;

namespace CorpStore.Controls
{
    public sealed partial class AboutFlyout : SettingsFlyout
    {
        public string ReadmeText { get; set; }
        public string CurrentVersionNum { get; set; }

        // ****************************************************************
        public AboutFlyout()
        {
            this.InitializeComponent();

            // Set the version number of this app entry point from the manifest.
            txtVersionNum.Text = StoreHelper.GenLib.GetExeVer();
			// Show the path of the local state folder.
			txtLocalState.Text = ApplicationData.Current.LocalFolder.Path;
        }

        // ****************************************************************
        private async void btnShowReadme_Click(object sender, Windows.UI.Xaml.RoutedEventArgs e)
        {
            // The width is set before the awaits, so the flyout is already 800 wide when the
            // border with the notes becomes visible.
            this.Width = 800;
            StorageFile fReadme = await StorageFile.GetFileFromApplicationUriAsync(new System.Uri("ms-appx:///Doc/ReleaseNotes.txt"));
            string s = await FileIO.ReadTextAsync(fReadme);
            this.txtReadme.Text = s;
            this.brdReadme.Visibility = Windows.UI.Xaml.Visibility.Visible;
        }
    }
}

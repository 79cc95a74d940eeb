/*
 * Shows one app's details and forwards all data and actions to one view model, which is the page's
 * data context. Loading restores the view model before selecting the first screenshot, and the
 * click handlers call into the same view model.
 */
using CorpStore.Common;
using CorpStore.ViewModels;
using System;
using System.Collections.Generic;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace CorpStore {
    public sealed partial class AppDetailsPage : BasePage {
        private readonly AppDetailsViewModel viewModel = new AppDetailsViewModel();

        public AppDetailsPage() {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

        protected override async void LoadState(object navigationParameter, Dictionary<string, object> pageState) {
            // The parameter is cast with as, so a parameter that is not a string arrives as null.
            await viewModel.InitOrRestoreStateAsync(navigationParameter as string, pageState);
            backButton.Visibility = this.CanGoBackVisibility;
            // This step runs only after the restore finishes, because CurrentApp comes from it; an
            // app with no screenshots leaves the selection unchanged.
            if (viewModel.CurrentApp.Screenshots.Count>0) viewModel.SelectedScreenshot = viewModel.CurrentApp.Screenshots[0];
        }

        protected override void SaveState(Dictionary<string, object> pageState) {
            viewModel.SaveState(ref pageState);
        }

        private async void btnInstallRun_Click(object sender, RoutedEventArgs e) {
            await viewModel.LaunchAppAsync(viewModel.CurrentApp);
        }

        private void lstScreenshots_ItemClick(object sender, ItemClickEventArgs e) {
            // A clicked item that is not a ScreenshotInfo sets the selection to null and leaves
            // the large image as it was.
            viewModel.SelectedScreenshot = e.ClickedItem as Models.ScreenshotInfo;
            if (viewModel.SelectedScreenshot != null) {
                // The Uri constructor needs Filename to be an absolute URI.
                imgLargeScreenshot.Source = new Windows.UI.Xaml.Media.Imaging.BitmapImage(new Uri(viewModel.SelectedScreenshot.Filename));
            }
        }

        private async void btnPinUnpin_Click(object sender, RoutedEventArgs e) {
            await viewModel.PinUnpinCurrentAppAsync();
        }
    }
}

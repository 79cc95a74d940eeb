/*
 * Shows the applications of one group and opens an app's details page when the user clicks an app
 * or picks a search suggestion. The view model is the data context: it is initialised or restored
 * from the navigation parameter and page state, and it writes page state back when the page saves.
 * A chosen app is wrapped in NavData, serialised to JSON and passed to AppDetailsPage. The refresh
 * button asks the view model to reload the current group.
 */
using CorpStore.Common;
using CorpStore.Models;
using CorpStore.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Newtonsoft.Json;
using Windows.UI.Xaml.Media;
using StoreHelper;

namespace CorpStore
{
    /// <summary>
    /// A page that displays the applications within a single group.
    /// </summary>
    public sealed partial class GroupDetailsPage : BasePage
    {
        private CoreDispatcher dispatcher = null;
        private GroupDetailsViewModel viewModel = new GroupDetailsViewModel();

        public GroupDetailsPage()
        {
            InitializeComponent();
            this.DataContext = viewModel;
            dispatcher = Window.Current.Dispatcher;
        }

        protected async override void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
        {
            // A parameter that is not a string reaches the view model as null.
            await this.viewModel.InitOrRestoreStateAsync(navigationParameter as string, pageState);
        }

        protected override void SaveState(Dictionary<String, Object> pageState)
        {
            viewModel.SaveState(ref pageState);
        }

        void ItemView_ItemClick(object sender, ItemClickEventArgs e)
        {
            // An item that is not a PackageInfo becomes null here, and navigation still happens
            // with a null CurrentApp.
            showDetailsPage(e.ClickedItem as PackageInfo);
        }

        private void showDetailsPage(PackageInfo app)
        {
            var navData = new NavData { CurrentApp = app };
            // Passing a JSON string instead of the object keeps the frame's navigation parameter a
            // plain string.
            var json = JsonConvert.SerializeObject(navData);
            this.Frame.Navigate(typeof(AppDetailsPage), json);
        }

        //-- Search Related

        private void SearchBoxEventsSuggestionsRequested(SearchBox sender, SearchBoxSuggestionsRequestedEventArgs args)
        {
            // The deferral holds the suggestion request open until Complete; the finally block
            // completes it even when building a suggestion throws, for example when LogoFn is not
            // a valid absolute URI.
            var searchSuggestionsRequestDeferral = args.Request.GetDeferral();

            try
            {
                List<PackageInfo> appsByName = viewModel.GetAppsByName(args.QueryText);
                foreach (PackageInfo p in appsByName)
                {
                    var uri = new Uri(p.LogoFn);
                    var rasr = RandomAccessStreamReference.CreateFromUri(uri);
                    // FamilyName is the suggestion's tag, which ResultSuggestionChosen matches
                    // back to an app; a null Version shows as empty detail text.
                    args.Request.SearchSuggestionCollection.AppendResultSuggestion(p.DisplayName, p.Version ?? "", p.FamilyName, rasr, "No Image Available");
                }
            }
            finally
            {
                searchSuggestionsRequestDeferral.Complete();
            }
        }

        void SearchBoxSuggestions_ResultSuggestionChosen(SearchBox sender, SearchBoxResultSuggestionChosenEventArgs args)
        {
            // If no app in the current group has that family name, app is null.
            var app = viewModel.CurrentGroup.Applications.Where(a => a.FamilyName.Equals(args.Tag)).FirstOrDefault();
            showDetailsPage(app);
        }

        /// <summary>
        /// These logging helpers only forward to the matching App methods.
        /// </summary>
        void logErr(string msg, params object[] p)
        {
            App.LogErr(msg, p);
        }

        void logErrWithMsg(string msg, params object[] p)
        {
            App.LogErrWithMsg(msg, p);
        }

        void logInfo(string msg, params object[] p)
        {
            App.LogInfo(msg, p);
        }

        void logInfoWithMsg(string msg, params object[] p)
        {
            App.LogInfoWithMsg(msg, p);
        }

        void logInfoWithToast(string msg, params object[] p)
        {
            App.LogInfoWithToast(msg, p);
        }

        async void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            await viewModel.RefreshCurrentGroup();
        }

        async void BasePage_Loaded(object sender, RoutedEventArgs e)
        {
            await GenLib.SleepAsync(3000);
        }
    }
}

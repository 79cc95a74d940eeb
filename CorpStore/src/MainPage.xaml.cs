/*
 * Main store page that shows grouped app packages and a flip view that rotates on a timer. The
 * first timer tick runs a one-time environment check and hands it FileQuery_ContentsChanged as the
 * callback for local-folder changes. When that callback fires, the page stops listening and, if
 * masterCatalog.json now exists, reloads the view model and clears the progress indicator. Item
 * clicks, the flip view, headers and search suggestions all lead to detail pages, which receive a
 * NavData object serialized to a JSON string as their navigation parameter.
 */
using CorpStore.Common;
using CorpStore.ViewModels;
using CorpStore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using StoreHelper;
using Windows.ApplicationModel.Background;
using Windows.ApplicationModel.Search;
using Windows.Foundation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.Storage.Streams;
using Windows.UI.Core;
namespace CorpStore
{
	/// <summary>
	/// A page that displays a grouped collection of items.
	/// </summary>
	public sealed partial class MainPage : BasePage
	{
		MainViewModel viewModel;
		/// <summary>
		/// Starts at 100 ms so the first tick, and the environment check it triggers, comes almost
		/// at once after loading; the first tick then lengthens the interval to 5 seconds.
		/// </summary>
		DispatcherTimer timer;
		CoreDispatcher dispatcher;
		/// <summary>
		/// Makes sure the timer runs checkEnvironment only once per page instance.
		/// </summary>
		bool envChecked;
		public MainPage()
		{
			viewModel = new MainViewModel();
			timer = new DispatcherTimer();
			timer.Interval = TimeSpan.FromMilliseconds(100);
			envChecked = false;
			this.InitializeComponent();
			this.DataContext = viewModel;
			// Captured here so that file-query callbacks can be run on the UI thread.
			this.dispatcher = Window.Current.Dispatcher;
		}
		public async void FileQuery_ContentsChanged(IStorageQueryResultBase sender, Object args)
		{
			// The handler unsubscribes before loading, so more change notifications during the
			// catalog load do not call handleLocalFilesChanged again.
			await dispatcher.RunAsync(CoreDispatcherPriority.Normal, () =>
			{
				viewModel.StopListeningToFilesChanged(FileQuery_ContentsChanged);
				handleLocalFilesChanged();
			});
		}
		//we have completed download inform the user if the master catalog has been downloaded
		async private void handleLocalFilesChanged()
		{
			String fn = "masterCatalog.json";
			await GenLib.SleepAsync(1000);//should be unnecessary
			// The view model is reloaded and the progress indicator cleared only when the catalog
			// file exists; otherwise only an error is logged.
			if (await GenLib.FileExistsAsync(ApplicationData.Current.LocalFolder, fn))
			{
				await viewModel.InitAsync();
				viewModel.ProgressIsActive = false;
				logInfoWithToast("Our master catalog file, '{0}', has been created successfully.  You may now start using CorpStore.", fn);
			}
			else
				logErrWithMsg("Our localState folder has changed but {0} does not exist", fn);
			return;

		}
		/// <summary>
		/// Populates the page with content passed during navigation. Any saved state is also
		/// provided when recreating a page from a prior session.
		/// </summary>
		/// <param name="navigationParameter">The parameter value passed to
		/// <see cref="Frame.Navigate(Type, Object)"/> when this page was initially requested.
		/// </param>
		/// <param name="pageState">A dictionary of state preserved by this page during an earlier
		/// session.  This will be null the first time a page is visited.</param>
		protected override async void LoadState(Object navigationParameter, Dictionary<String, Object> pageState)
		{
			// This subscription is paired with the removal in SaveState, so each visit to the page
			// attaches exactly one Tick handler.
			timer.Tick += timer_Tick;
			timer.Start();

			logInfo("At top of MainPage.LoadState");

			// GroupList is null only before the view model has loaded, so returning to the page
			// keeps the loaded data and does not register the task again.
			if (viewModel.GroupList == null)
			{
				// A recurring maintenance trigger (every 15 minutes, not one-shot) that runs only
				// while the user is present.
				GenLib.RegisterBackgroundTask(
					"CorpStoreTasks.CorpStoreTask",
					"CheckForNewApps",
					new MaintenanceTrigger(15, false),
					new SystemCondition(SystemConditionType.UserPresent));
				logInfo("About to call initAsync of viewModel");
				await viewModel.InitAsync(navigationParameter as NavData);
			}
			logInfo("At bottom of MainPage.LoadState");
		}
		protected override void SaveState(Dictionary<String, Object> pageState)
		{
			logInfo("At top of MainPage.SaveState");
			timer.Tick -= timer_Tick;
			timer.Stop();
		}
		private void timer_Tick(object sender, object e)
		{
			// Wraps around: with 4 items, index 3 sets SelectedFlipIndex to 0, and any lower index
			// increments it.
			if (flipView.SelectedIndex < flipView.Items.Count - 1)
				viewModel.SelectedFlipIndex++;
			else
				viewModel.SelectedFlipIndex = 0;

			// On the first tick the interval becomes 5 seconds and the environment check runs.
			if (!envChecked)
			{
				envChecked = true;
				timer.Interval = new TimeSpan(0, 0, 5);
				viewModel.checkEnvironment(this.FileQuery_ContentsChanged);
			}
		}
		private void ItemView_ItemClick(object sender, ItemClickEventArgs e)
		{
			showDetailsPage(e.ClickedItem as PackageInfo);
		}
		private void imgScreenshot_Tapped(object sender, TappedRoutedEventArgs e)
		{
			showDetailsPage((PackageInfo)flipView.SelectedItem);
		}
        #region Autosuggest Box events

        private void flipView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Restarting resets the 5-second countdown, so a slide the user picks is not advanced
            // right away.
            timer.Stop();
            timer.Start();
        }
        private void showDetailsPage(PackageInfo app)
        {
            NavData data = new NavData();
            data.CurrentApp = app;
            // Destination pages get the parameter as a JSON string and must deserialize it back
            // into NavData.
            String serialized = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            this.Frame.Navigate(typeof(AppDetailsPage), serialized);
        }
        private void showGroupDetailsPage(PackageInfoGroup group)
        {
            NavData data = new NavData();
            data.CurrentGroup = group;
            String serialized = Newtonsoft.Json.JsonConvert.SerializeObject(data);
            this.Frame.Navigate(typeof(GroupDetailsPage), serialized);
        }
        private void SearchBoxEventsSuggestionsRequested(SearchBox sender, SearchBoxSuggestionsRequestedEventArgs args)
        {
            // The deferral is completed in finally, so the search box is released even if the
            // lookup throws.
            SearchSuggestionsRequestDeferral deferral = args.Request.GetDeferral();

            try
            {
                // Each suggestion carries the app's FamilyName as its tag, which
                // ResultSuggestionChosen uses to find the app.
                var apps = viewModel.GetAppsByName(args.QueryText);
                foreach (var app in apps)
                    args.Request.SearchSuggestionCollection.AppendResultSuggestion(app.DisplayName, app.Version??"", app.FamilyName,
                        RandomAccessStreamReference.CreateFromUri(new Uri(app.LogoFn)), "No Image Available");
            }
            finally
            {
                deferral.Complete();
            }

        }
        private void SearchBoxSuggestions_ResultSuggestionChosen(SearchBox sender, SearchBoxResultSuggestionChosenEventArgs args)
        {
            // Searches every group; if no FamilyName matches, app is null and is passed on as is.
            PackageInfo app = viewModel.GroupList.Groups.SelectMany(g => g.Applications).Where(a => a.FamilyName.Equals(args.Tag)).FirstOrDefault();
            this.showDetailsPage(app);
        }

        #endregion

        #region Log Helpers

		/// <summary>
		/// These helpers only forward the message and its format arguments to the matching App
		/// logging method.
		/// </summary>
		private void logErr(String msg, params object[] p)
		{
			CorpStore.App.LogErr(msg, p);
		}
		private void logErrWithMsg(String msg, params object[] p)
		{
			CorpStore.App.LogErrWithMsg(msg, p);
		}
		private void logInfo(String msg, params object[] p)
		{
			CorpStore.App.LogInfo(msg, p);
		}
		private void logInfoWithMsg(String msg, params object[] p)
		{
			CorpStore.App.LogInfoWithMsg(msg, p);
		}
		private void logInfoWithToast(String msg, params object[] p)
		{
			CorpStore.App.LogInfoWithToast(msg, p);
		}
		#endregion
		private async void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			// Reruns the environment check with the same change callback, passing true as its
			// second argument.
			await viewModel.checkEnvironment(this.FileQuery_ContentsChanged, true);

		}
		private async void btnRebuildCatalog_Click(object sender, RoutedEventArgs e)
		{
			// When the rebuild changes the local folder, FileQuery_ContentsChanged loads the new
			// catalog.
			await viewModel.LaunchUpdateMasterRequest(this.FileQuery_ContentsChanged);
		}

		private async void BasePage_Loaded(object sender, RoutedEventArgs e)
		{
			await GenLib.SleepAsync(3000);
		}
		private async void onLocalFolderChangedAsync(IStorageQueryResultBase sender, Object args)
		{
			
			await dispatcher.RunAsync(CoreDispatcherPriority.Normal, ()=> { viewModel.InitAsync(); });
		}

		private void ScrollViewer_ViewChanged(object sender, ScrollViewerViewChangedEventArgs e)
		{
			// Scrolling resets the rotation countdown in the same way a selection change does.
			timer.Stop();
			timer.Start();
		}

		private void Header_Click(object sender, RoutedEventArgs e)
		{
			// Each header's DataContext is the group it heads.
			var group = (PackageInfoGroup)(sender as FrameworkElement).DataContext;
			showGroupDetailsPage(group);
		}

	}

}

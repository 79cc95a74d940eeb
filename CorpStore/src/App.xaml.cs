using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.Foundation;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Windows.UI.ApplicationSettings;
using CorpStore.Common;
using Windows.Globalization;
using Windows.UI;
using CorpStore.CorpStore_XamlTypeInfo;
using CorpStore.Models;
using CorpStore.Library;

namespace CorpStore {
    public sealed partial class App : Application {
        public static StoreHelper.Log log = new StoreHelper.Log();

        public static string STORE_FAMILY_NAME = "CorpStore_zykmbad61hv5m";
        public static string storeTitle = "App Store";

        public App() {
            this.InitializeComponent();
            // Saving navigation state must finish during suspension, so the handler takes a
            // deferral before any awaits.
            this.Suspending += OnSuspendingAsync;
            this.DebugSettings.BindingFailed += DebugSettings_BindingFailed;
            this.UnhandledException += App_UnhandledException;
        }

        /// <summary>
        /// Any exception not caught elsewhere ends up here and is shown to the user with its
        /// message and stack trace; it is marked handled so the app lives to show the dialog.
        /// </summary>
        private async void App_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            var dlg = new MessageDialog(e.Exception.Message + " " + e.Exception.StackTrace);
            await dlg.ShowAsync();
        }

        private void DebugSettings_BindingFailed(object sender, BindingFailedEventArgs e)
        {
            var str = e.Message;
        }

        protected override async void OnLaunched(LaunchActivatedEventArgs e) {

            // The log is opened first so that every LogInfo call below has a file to write to.
            await log.initAsync(@"Log\CorpStore.log",true);
            
            Frame rootFrame = Window.Current.Content as Frame;

            // Do not repeat app initialization when the Window already has content,
            // just ensure that the window is active
            if (rootFrame == null) {
                // Create a Frame to act as the navigation context and navigate to the first page
                rootFrame = new Frame();
                // The frame is registered before any navigation or restore so SuspensionManager
                // can save and restore its history under the "AppFrame" key.
                SuspensionManager.RegisterFrame(rootFrame, "AppFrame");

                // Set the default language
                rootFrame.Language = ApplicationLanguages.Languages[0];
                                
                rootFrame.NavigationFailed += OnNavigationFailed;

                // Attached once, with the new frame, so About is listed only once.
                var settingsPane = SettingsPane.GetForCurrentView();
                settingsPane.CommandsRequested += App_CommandsRequested;
                App.LogInfo("Arguments passed to OnLaunched = '{0}'",e.Arguments);
                // The first space-separated token of the launch arguments is treated as an app
                // family name. An empty argument string splits into one empty token, so the check
                // below falls through to the home page.
                var args = e.Arguments.Split(' ');
                if (args.Length > 0 && args[0] != "") {
                    
                    var appName = args[0];
                    var navData = new NavData() { FamilyName = appName };
                    var navDataSerialized = navData.Serialize();
                    // A successful navigation gives the frame content, so the MainPage fallback
                    // further down is skipped.
                    if (!rootFrame.Navigate(typeof(AppDetailsPage), navDataSerialized)) {
                        throw new Exception("Failed to Navigate to app details page");
                    }
                    
                }
                // Saved state is restored only after a termination by the system, not after the
                // user closed the app, and not over the details page asked for above. If restoring
                // throws SuspensionManagerException, the app simply starts fresh.
                if (rootFrame.Content == null && e.PreviousExecutionState == ApplicationExecutionState.Terminated) {
                    try {
                        await SuspensionManager.RestoreAsync();
                    } catch (SuspensionManagerException) {
                        
                    }
                }

                // Place the frame in the current Window
                Window.Current.Content = rootFrame;
            } else {
                App.LogInfo("Rootframe was not null");
            }
            // This covers a launch with no app name where nothing was restored, including
            // reactivation of an existing window that has no page.
            if (rootFrame.Content == null) {
                App.LogInfo("About to navigate to MainPage");
                rootFrame.Navigate(typeof(MainPage), e.Arguments);
                
            }
            Window.Current.Activate();
        }

        void App_CommandsRequested(SettingsPane sender, SettingsPaneCommandsRequestedEventArgs args) {
            var aboutCmd = new SettingsCommand("about", "About", (handler) => {
                var flyout = new Controls.AboutFlyout();
                flyout.Show();
            });
            args.Request.ApplicationCommands.Add(aboutCmd);
        }

        /// <summary>
        /// Turning a failed page load into an exception sends it to App_UnhandledException, which
        /// shows it in a dialog.
        /// </summary>
        void OnNavigationFailed(object sender, NavigationFailedEventArgs e) {
            throw new Exception("Failed to load Page " + e.SourcePageType.FullName);
        }


        private async void OnSuspendingAsync(object sender, SuspendingEventArgs e) {
            // Suspension waits until Complete is called, so the save can finish before the process
            // is frozen.
            var deferral = e.SuspendingOperation.GetDeferral();
            await SuspensionManager.SaveAsync();
            deferral.Complete();
        }

        /// <summary>
        /// Logging calls are skipped quietly when there is no log.
        /// </summary>
        public static void LogInfo(string msg, params object[] parms) {
            if (App.log != null) App.log.logInfo(msg,parms);
        }
        /// <summary>
        /// This returns null when there is no log, so callers that await the result must allow for
        /// that.
        /// </summary>
        public static Task LogInfoWithMsg(string msg, params object[] parms) {
            if (App.log != null) {
                App.log.logInfo(msg, parms);
                return StoreHelper.GenLib.ShowMessageAsync(string.Format(msg, parms));
            } else return null;
        }

        
        public static void LogInfoWithToast(string msg, params object[] parms) {
            if (App.log != null) {
                App.log.logInfo(msg, parms);
                StoreHelper.GenLib.ShowToast(string.Format(msg, parms));
            }
        }
        public static void LogErr(string msg, params object[] parms) {
            if (App.log != null) App.log.logErr(msg, parms);
        }
        /// <summary>
        /// The message dialog is started but not awaited, so this returns before the user dismisses
        /// it.
        /// </summary>
        public static void LogErrWithMsg(string msg, params object[] parms) {
            if (App.log != null) {
                App.log.logErr(msg, parms);
                StoreHelper.GenLib.ShowMessageAsync(string.Format(msg, parms));
            }
        }

       
    }
}

/*
 * Static helpers for a Windows Store app wrap WinRT calls for files, dialogs, background tasks,
 * toasts, secondary tiles, images, version and user information. Most methods catch exceptions and
 * report failure through their return value (false, null or -1). They also store a formatted
 * message in a shared static string, which callers read afterwards through errStr. That string is
 * overwritten only on failure paths, so after a successful call it may still describe an earlier
 * error. WatchFolderAsync keeps its query in a static field so the change subscription stays
 * referenced after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.Foundation;
using Windows.System.UserProfile;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Notifications;
using Windows.UI.StartScreen;
using Windows.UI.Xaml.Media.Imaging;
using Windows.Storage;
using Windows.Storage.Search;
using Windows.Storage.Streams;

namespace StoreHelper
{
    public sealed class GenLib
    {
        /// <summary>
        /// Starts empty and holds the last message passed to setErr. Nothing clears it, so it keeps
        /// the most recent failure from any method.
        /// </summary>
        private static string _errStr = "";
        public static string errStr { get { return _errStr; } }
        #region Async file methods
        public static async Task<bool> FileExistsAsync(StorageFolder folder, string filename)
        {
            // Existence is tested by attempting GetFileAsync. Any exception, such as a missing
            // file, denied access or an invalid name, yields false, and errStr is left unchanged.
            try
            {
                await folder.GetFileAsync(filename);
                return true;
            }
            catch { }
            return false;
        }

        public static async Task<bool> DeleteFileAsync(StorageFolder folder, string filename)
        {
            try
            {
                // A missing file throws here and lands in the catch, so deleting an absent file
                // returns false with a message rather than counting as success.
                var file = await folder.GetFileAsync(filename);
                await file.DeleteAsync();
                return true;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception while deleting file: {0}", e.Message);
            }
            return false;
        }

        public async static Task<bool> RenameFileAsync(StorageFolder folder, string origFn, string newFn, Windows.Storage.NameCollisionOption options)
        {
            try
            {
                var file = await folder.GetFileAsync(origFn);
                // options decides what happens when newFn is already taken in the same folder.
                // With FailIfExists the clash throws and the method returns false.
                await file.RenameAsync(newFn, options);
                return true;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception while renaming file: {0}", e.Message);
            }
            return false;
        }

        public async static Task<bool> MoveFileAsync(StorageFolder sourceFolder, string sourceFn, Windows.Storage.StorageFolder destFolder, string destFn, Windows.Storage.NameCollisionOption options)
        {
            try
            {
                var file = await sourceFolder.GetFileAsync(sourceFn);
                // The file ends up in destFolder under destFn. options chooses between replacing,
                // generating a unique name or failing when destFn already exists there.
                await file.MoveAsync(destFolder, destFn, options);
                return true;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception while moving file: {0}", e.Message);
            }
            return false;
        }

        public async static Task<bool> AppendLinesToFileAsync(StorageFile file, List<string> linesToAppend)
        {
            try
            {
                // Each string in the list is written as its own line at the end of the file, which
                // the caller must already have obtained as a StorageFile.
                await FileIO.AppendLinesAsync(file, linesToAppend);
                return true;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception while appending lines to file : {0}", e.Message);
            }
            return false;
        }
        #endregion

        #region dialogs
        /// <summary>
        /// Registrations are matched by name first. A repeated call therefore returns the existing
        /// registration and ignores the entry point, trigger and condition passed this time.
        /// </summary>
        public static Windows.ApplicationModel.Background.BackgroundTaskRegistration RegisterBackgroundTask(string taskEntryPoint, string name, Windows.ApplicationModel.Background.IBackgroundTrigger trigger, IBackgroundCondition condition)
        {
            foreach (var t in BackgroundTaskRegistration.AllTasks)
            {
                if (t.Value.Name == name)
                {
                    // AllTasks exposes IBackgroundTaskRegistration values, so the cast is needed
                    // to return the concrete registration type.
                    return (BackgroundTaskRegistration)(t.Value);
                }
            }
            var taskBuilder = new BackgroundTaskBuilder();
            taskBuilder.Name = name;
            taskBuilder.TaskEntryPoint = taskEntryPoint;
            taskBuilder.SetTrigger(trigger);
            // The condition is optional. When it is null the task depends only on the trigger.
            if (condition != null)
                taskBuilder.AddCondition(condition);
            BackgroundTaskRegistration task = taskBuilder.Register();
            return task;
        }
        /// <summary>
        /// Returns the dialog's task so callers can await its closing. The single Ok command runs
        /// OkHandler when chosen. If creating or showing the dialog throws, the result is null
        /// rather than a Task, so callers must check for null before awaiting.
        /// </summary>
        public static Task ShowMessageAsync(string msg, UICommandInvokedHandler OkHandler = null)
        {
            try
            {
                var dialog = new Windows.UI.Popups.MessageDialog(msg);
                dialog.Commands.Add(new UICommand("Ok", OkHandler));
                return dialog.ShowAsync().AsTask();
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in ShowMessageAsync: {0}", e.Message);
            }
            return null;
        }
        #endregion

        #region Notifications
        public static void ShowToast(string msg)
        {
            // The ToastText01 template carries one text element. Its first text node receives msg
            // as plain text content.
            ToastTemplateType toastType = ToastTemplateType.ToastText01;
            var toastXml = ToastNotificationManager.GetTemplateContent(toastType);

            var txtNodes = toastXml.GetElementsByTagName("text");
            var txtNode = txtNodes.FirstOrDefault();
            txtNode.AppendChild(toastXml.CreateTextNode(msg));

            // show the toast
            var toast = new ToastNotification(toastXml);
            ToastNotificationManager.CreateToastNotifier().Show(toast);
        }
        #endregion

        #region SecondaryTile
        public async static Task<bool> CreateSecondaryTileAsync(string tileID, string displayName, Uri squareLogoUri, Uri wideLogoUri, Color backgroundColor, bool useDarkForegroundText, string launchArg)
        {
            try
            {
                // An existing ID makes the method return false with a message, and the existing
                // tile is left untouched.
                if (!SecondaryTile.Exists(tileID))
                {
                    SecondaryTile tile = new SecondaryTile();
                    tile.TileId = tileID;
                    tile.DisplayName = displayName;
                    tile.VisualElements.Square150x150Logo = squareLogoUri;
                    tile.VisualElements.Wide310x150Logo = wideLogoUri;
                    // The name is shown on all three tile sizes, although only the square 150x150
                    // and wide logos are assigned.
                    tile.VisualElements.ShowNameOnSquare150x150Logo = true;
                    tile.VisualElements.ShowNameOnWide310x150Logo = true;
                    tile.VisualElements.ShowNameOnSquare310x310Logo = true;
                    tile.VisualElements.ForegroundText = useDarkForegroundText ? ForegroundText.Dark : ForegroundText.Light;
                    tile.VisualElements.BackgroundColor = backgroundColor;
                    tile.Arguments = launchArg;
                    // RequestCreateAsync asks the user to confirm pinning. If the user declines,
                    // it returns false and errStr is not set.
                    return await tile.RequestCreateAsync();
                }
                else
                {
                    setErr("Secondary tile with ID '{0}' already exists.", tileID);
                }
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in createSecondaryTile: {0}", e.Message);
            }
            return false;
        }

        #endregion

        #region SleepAsync
        /// <summary>
        /// Waits without blocking the calling thread, so UI code stays responsive during the delay.
        /// </summary>
        public static async Task SleepAsync(int milliseconds)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(milliseconds));
        }
        #endregion

        #region Misc
        public static string GetExeVer()
        {
            var ver = Windows.ApplicationModel.Package.Current.Id.Version;
            return ver.Major.ToString() + "." + ver.Minor.ToString() + '.' + ver.Build.ToString() + '.' + ver.Revision.ToString();
        }
        #endregion

        #region BitmapImage methods
        public static Task<bool> SetImageFromLocalFolderAsync(BitmapImage image, string relativeFn)
        {
            return SetImageFromUriAsync(image, "ms-appdata:///local/" + relativeFn);
        }

        public async static Task<bool> SetImageFromUriAsync(BitmapImage image, string fileUri)
        {
            // This lookup sits outside the try block, so a malformed URI or a missing file throws
            // to the caller instead of returning false.
            StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(new Uri(fileUri));
            try
            {
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                {
                    await image.SetSourceAsync(stream);
                    return true;
                }
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in SetImageFromUriAsync with fileUri = '{0}: {1}", fileUri, e.Message);
            }
            return false;
        }
        #endregion

        #region line counting
        /// <summary>
        /// Formats the message with string.Format and replaces any previous error text.
        /// </summary>
        private static void setErr(string format, params object[] parms)
        {
            _errStr = string.Format(format, parms);
        }

        public static async Task<long> CountLines(StorageFolder localFolder, string fn)
        {
            try
            {
                // Existence is checked first so a missing file gets its own message. A return of
                // -1 marks any failure and stays distinct from 0, which is returned for an empty
                // file.
                if (await FileExistsAsync(localFolder, fn))
                {
                    StorageFile file = await localFolder.GetFileAsync(fn);
                    if (file != null)
                    {
                        // Reads the whole file into memory as a list of lines and returns how many
                        // there are.
                        var lines = await FileIO.ReadLinesAsync(file);
                        return lines.Count;
                    }
                    else
                    {
                        setErr("Cannot open file '{0}' in local folder", fn);
                    }
                }
                else
                {
                    setErr("File {0} does not exist and no lines can be counted", fn);
                }
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in CountLines: {0}", e.Message);
            }
            return -1;
        }
        #endregion

        #region user getters 
        public async static Task<string> GetCurrentUserNameAsync()
        {
            try
            {
                // Returns the domain-qualified account name. As the error text notes, the
                // Enterprise Authentication capability is needed, otherwise the call throws and
                // null is returned.
                string userName = await UserInformation.GetDomainNameAsync();
                return userName;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in GetCurrentUserNameAsync: {0}; check that Enterprise Authentication is ON as a capability in the manifest", e.Message);
                return null;
            }
        }
        #endregion

        #region file watcher

        public static async Task<bool> WatchFolderAsync(Windows.Storage.StorageFolder folder, List<string> fileTypeFilters, Windows.Storage.Search.FolderDepth depth, TypedEventHandler<Windows.Storage.Search.IStorageQueryResultBase, object> OnChanged)
        {
            try
            {
                // Uses the default file query restricted to the given type filters, such as
                // ".txt". FolderDepth then chooses whether subfolders are included.
                var queryOptions = new Windows.Storage.Search.QueryOptions(Windows.Storage.Search.CommonFileQuery.DefaultQuery, fileTypeFilters);
                queryOptions.FolderDepth = depth;
                // Each call replaces the single stored query, so only the most recently watched
                // folder stays referenced by this class.
                _query = folder.CreateFileQueryWithOptions(queryOptions);
                // The result list is unused. Running the query once primes it, because WinRT
                // raises ContentsChanged only for queries that have been evaluated.
                IReadOnlyList<StorageFile> filesInFolder = await _query.GetFilesAsync();
                _query.ContentsChanged += OnChanged;
                return true;
            }
            catch (Exception e)
            {
                setErr("Unhandled exception in WatchFolderAsync: {0}", e.Message);
            }
            return false;
        }
        /// <summary>
        /// This static reference keeps the query object alive, so its ContentsChanged handler keeps
        /// firing after WatchFolderAsync returns.
        /// </summary>
        private static StorageFileQueryResult _query = null;
        #endregion
    }
}

namespace CorpStore.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using Windows.Storage;
    using Windows.UI.Xaml.Controls;

    /// <summary>
    /// Keeps the session state: for each registered frame its navigation history and the state of
    /// its pages (NavigationHelper). SaveAsync writes it to a file in the local folder when the app
    /// is suspended, RestoreAsync reads it back after the system ended the app.
    /// </summary>
    public sealed class SuspensionManager
    {
        private const string SESSION_STATE_FN = "_sessionState.xml";
        private static Dictionary<string, object> sessionState = new Dictionary<string, object>();
        private static Dictionary<Frame, string> registeredFrames = new Dictionary<Frame, string>();

        /// <summary>
        /// The frame's history and page states are kept under sessionStateKey.
        /// </summary>
        public static void RegisterFrame(Frame frame, String sessionStateKey)
        {
            registeredFrames[frame] = "_Frame-" + sessionStateKey;
        }

        /// <summary>
        /// The state kept for the frame; a frame that was never registered gets a new, unsaved one.
        /// </summary>
        public static Dictionary<String, Object> SessionStateForFrame(Frame frame)
        {
            string key;
            if (!registeredFrames.TryGetValue(frame, out key))
                return new Dictionary<String, Object>();
            if (!sessionState.ContainsKey(key))
                sessionState[key] = new Dictionary<String, Object>();
            return (Dictionary<String, Object>)sessionState[key];
        }

        public static async Task SaveAsync()
        {
            try
            {
                foreach (var frame in registeredFrames.Keys)
                    SessionStateForFrame(frame)["Navigation"] = frame.GetNavigationState();

                var sessionData = new MemoryStream();
                serializer().WriteObject(sessionData, sessionState);
                var file = await ApplicationData.Current.LocalFolder.CreateFileAsync(SESSION_STATE_FN, CreationCollisionOption.ReplaceExisting);
                using (var fileStream = await file.OpenStreamForWriteAsync())
                {
                    sessionData.Seek(0, SeekOrigin.Begin);
                    await sessionData.CopyToAsync(fileStream);
                }
            }
            catch (Exception e)
            {
                throw new SuspensionManagerException(e);
            }
        }

        public static async Task RestoreAsync()
        {
            try
            {
                var file = await ApplicationData.Current.LocalFolder.GetFileAsync(SESSION_STATE_FN);
                using (var fileStream = await file.OpenStreamForReadAsync())
                {
                    sessionState = (Dictionary<string, object>)serializer().ReadObject(fileStream);
                }

                foreach (var frame in registeredFrames.Keys)
                {
                    var frameState = SessionStateForFrame(frame);
                    if (frameState.ContainsKey("Navigation"))
                        frame.SetNavigationState((string)frameState["Navigation"]);
                }
            }
            catch (Exception e)
            {
                throw new SuspensionManagerException(e);
            }
        }

        /// <summary>
        /// Page states hold strings only (the view models save their objects as JSON), inside
        /// nested dictionaries.
        /// </summary>
        private static DataContractSerializer serializer()
        {
            return new DataContractSerializer(typeof(Dictionary<string, object>), new[] { typeof(Dictionary<string, object>) });
        }
    }
}

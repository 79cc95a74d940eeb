namespace CorpStore.Models
{
    /// <summary>
    /// How an app is started: from the Windows Store, as a sideloaded package, or as a desktop exe.
    /// </summary>
    public enum eAppType { storeApp, enterpriseApp, win32App, unknown }
}

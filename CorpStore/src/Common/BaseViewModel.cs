/*
 * Adds no members to BindableBase, so subclasses get only its property-change notification.
 */
namespace CorpStore.Common
{
    using Windows.Security.Credentials;
    using Windows.UI.Popups;

    class BaseViewModel : BindableBase
    {
    }
}

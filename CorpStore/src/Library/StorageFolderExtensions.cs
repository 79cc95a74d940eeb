using System.Threading.Tasks;
using Windows.Storage;

namespace CorpStore.Library
{
    public static class StorageFolderExtensions
    {
        /// <summary>
        /// Any failure counts as "does not exist", as in StoreHelper.GenLib.FileExistsAsync.
        /// </summary>
        public static Task<bool> FileExistsAsync(this StorageFolder folder, string filename)
        {
            return StoreHelper.GenLib.FileExistsAsync(folder, filename);
        }
    }
}

/*
 * Synchronous photo lookups in App.Database by integer id or by code, and an existence check by
 * code, all passed straight to the shared store.
 */
using Dravoto.Models.PhotoLogModels;

namespace Dravoto.SelteNor.Data
{
    public class PhotosRepository
    {
        public static PhotosRepository Instance { get; private set; }

        static PhotosRepository()
        {
            Instance = new PhotosRepository();
        }

        private PhotosRepository() { }

        #region Local Database methods

        public static Photo Get(int id)
        {
            // Uses the store's synchronous Get, so no task is waited on here.
            return App.Database.Get<Photo>(id);
        }

        public static Photo Get(string code)
        {
            return App.Database.Get<Photo>(code);
        }

        public static bool Exists(string code)
        {
            return App.Database.Exists<Photo>(code);
        }
        #endregion
    }
}

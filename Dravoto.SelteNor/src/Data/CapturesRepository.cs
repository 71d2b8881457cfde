/*
 * Static access to photo capture rows in the shared App.Database store: an existence check and a
 * blocking fetch by code, plus an asynchronous query filtered by an expression the caller
 * supplies.
 */
using Dravoto.Models.PhotoLogModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Data
{
    public class CapturesRepository
    {
        public static CapturesRepository Instance { get; private set; }

        static CapturesRepository()
        {
            Instance = new CapturesRepository();
        }

        private CapturesRepository() { }

        #region Local Database methods

        public static bool Exists(string code)
        {
            return App.Database.Exists<PhotoCapture>(code);
        }

        public static PhotoCapture Get(string code)
        {
            // Blocks the calling thread until the fetch by code completes; a failure comes out of
            // Wait wrapped in an AggregateException.
            var task = App.Database.GetAsync<PhotoCapture>(code);
            task.Wait();
            return task.Result;
        }

        public static async Task<List<PhotoCapture>> GetListAsync(System.Linq.Expressions.Expression<Func<PhotoCapture, bool>> expr)
        {
            return await App.Database.GetListAsync(expr);
        }

        #endregion
    }
}

using Dravoto.Models.Lib;
using Dravoto.SelteNor.Droid.Platform;

using SQLite;

[assembly: Xamarin.Forms.Dependency(typeof(SQLiteImplementation))]
namespace Dravoto.SelteNor.Droid.Platform
{
    /// <summary>
    /// One connection of each kind to App.DatabaseFileName in the app's files folder, made on first
    /// use and shared afterwards.
    /// </summary>
    public class SQLiteImplementation : ISQLite
    {
        private SQLiteConnection _connection;
        private SQLiteAsyncConnection _asyncConnection;

        private string DatabasePath => new FileHelper().GetLocalFilePath(App.DatabaseFileName);

        public SQLiteConnection GetConnection() => _connection ??= new SQLiteConnection(DatabasePath);

        public SQLiteAsyncConnection GetAsyncConnection() => _asyncConnection ??= new SQLiteAsyncConnection(DatabasePath);

        // Copies the database into Downloads.
        public void DumpFile() => new FileHelper().Dump(DatabasePath, "");
    }
}

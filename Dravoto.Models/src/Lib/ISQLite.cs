/*
 * Supplies synchronous and asynchronous SQLite-net connections, plus a DumpFile call.
 */
using SQLite;

namespace Dravoto.Models.Lib
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection();

        SQLiteAsyncConnection GetAsyncConnection();


        void DumpFile();
    }
}

/*
 * Wraps a SQLite database behind typed calls that read, save and delete model entities by Id or
 * Code. The constructor takes an async connection from the injected ISQLite and at once creates
 * every model table, so tables exist before any other call. Blocking methods wait on the same
 * async calls as the Async region, except Exists, which runs raw SQL on a separate synchronous
 * connection from ISQLite. Save and SaveAsync pick insert or update from whether the entity's Id
 * is zero.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Linq.Expressions;
using SQLite;
using System.Collections.Generic;

using Dravoto.Models.JobModels;
using Dravoto.Models.VocabularyModels;
using Dravoto.Models.PhotoLogModels;
using Dravoto.Models.Lib;

namespace Dravoto.SelteNor
{
    public class DbContext
    {
        private readonly ISQLite _sqlite;
        private readonly SQLiteAsyncConnection _connection;
        
        public DbContext(ISQLite sqlite)
        {
            _sqlite = sqlite;
            // The connection must be assigned before CreateTables runs, because CreateTables does
            // nothing while it is null.
            _connection = sqlite.GetAsyncConnection();
            CreateTables();
        }
        
        #region Non Async (dont use)

        /// <summary>
        /// Create enuemrable tables in empty db (Set FIRST UP in contructor for init db)
        /// </summary>
        public void CreateTables()
        {
            if (_connection != null)
            {
                // Each call blocks until its table exists; the order follows the job, vocabulary
                // and photo log model groups.
                _connection.CreateTableAsync<Address>().Wait();
                _connection.CreateTableAsync<Customer>().Wait();
                _connection.CreateTableAsync<Job>().Wait();
                _connection.CreateTableAsync<JobFolder>().Wait();
                _connection.CreateTableAsync<JobFolderTemplate>().Wait();
                _connection.CreateTableAsync<JobFolderTemplate>().Wait();
                _connection.CreateTableAsync<Project>().Wait();
                _connection.CreateTableAsync<Site>().Wait();

                _connection.CreateTableAsync<Lexicon>().Wait();
                _connection.CreateTableAsync<SubjectBook>().Wait();
                _connection.CreateTableAsync<Category>().Wait();
                _connection.CreateTableAsync<Subject>().Wait();
                _connection.CreateTableAsync<Detail>().Wait();
                _connection.CreateTableAsync<TagSet>().Wait();
                _connection.CreateTableAsync<Tag>().Wait();

                _connection.CreateTableAsync<PhotoLog>().Wait();
                _connection.CreateTableAsync<PhotoLogSection>().Wait();
                _connection.CreateTableAsync<PhotoSet>().Wait();
                _connection.CreateTableAsync<Photo>().Wait();
                _connection.CreateTableAsync<PhotoCapture>().Wait();
            }
        }
        /// <summary>
        /// Exist entity by code
        /// </summary>
        public bool Exists<T>(string code) where T : class, IEntity, new()
        {
            try
            {
                // The table name is the type's class name, while the code is bound as a parameter
                // rather than spliced into the SQL.
                string cmd = "SELECT 1 FROM " + typeof(T).Name + " WHERE Code=?";
                // If no row matches, ExecuteScalar yields 0 and the method returns false; a row
                // found yields 1 and returns true.
                return (_sqlite.GetConnection().CreateCommand(cmd, code).ExecuteScalar<int>() == 1);
            }
            catch (Exception)
            {
                // Any failure, such as a table that is not there, is reported as false rather than
                // thrown.
                return false;
            }
        }
        /// <summary>
        /// Get enumerable of entity
        /// </summary>
        public List<T> GetList<T>() where T : class, IEntity, new()
        {
            var task = _connection.Table<T>().ToListAsync();
            task.Wait();
            return task.Result;
        }
        /// <summary>
        /// Get entity by id
        /// </summary>
        public T Get<T>(int id) where T : class, IEntity, new()
        {
            // Returns null when no row has this Id, since T is a reference type.
            var task = _connection.Table<T>().Where(e => e.Id == id).FirstOrDefaultAsync();
            task.Wait();
            return task.Result;
        }
        /// <summary>
        /// Get entity by code
        /// </summary>
        public T Get<T>(string code) where T : class, ICodedEntity, new()
        {
            var task = _connection.Table<T>().Where(e => e.Code == code).FirstOrDefaultAsync();
            task.Wait();
            return task.Result;
        }
        /// <summary>
        /// Save entity
        /// </summary>
        public int Save<T>(T item) where T : IEntity
        {
            int id = 0;
            // An Id of zero marks an entity that has never been stored, so it is inserted; any
            // other Id updates the existing row.
            if (item.Id != 0)
            {
                _connection.UpdateAsync(item).Wait();
                id = item.Id;
            }
            else
            {
                _connection.InsertAsync(item).Wait();
                // The value returned is whatever Id the object holds after the insert, so callers
                // see the new key only if the insert writes it back to the item.
                id = item.Id;
            }
            return id;
        }
        /// <summary>
        /// Delete hack
        /// </summary>
        public int Delete<T>(T item) where T : ICodedEntity  
        {
            int id = 0;
            // Runs DeleteAsync on the thread pool and blocks until it finishes; the result is
            // DeleteAsync's row count, not an entity Id.
            Task.Run(async () =>
            {
                id = await DeleteAsync(item);
            }).Wait();

            return id;
        }
        #endregion

        #region Async

        /// <summary>
        /// Get enumerable of entity
        /// </summary>
        public Task<List<T>> GetListAsync<T>() where T : class, IEntity, new()
        {
            return _connection.Table<T>().ToListAsync();
        }
        /// <summary>
        /// Get enumerable of entity with expression
        /// </summary>
        public Task<List<T>> GetListAsync<T>(Expression<Func<T, bool>> expr) where T : class, IEntity, new()
        {
            // The expression is turned into a SQL WHERE clause, so it may use only members and
            // operations that translation supports.
            return _connection.Table<T>().Where(expr).ToListAsync();
        }
        /// <summary>
        /// Get entity by id
        /// </summary>
        public Task<T> GetAsync<T>(int id) where T : class, IEntity, new()
        {
            return _connection.Table<T>().Where(i => i.Id == id).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Get entity by code
        /// </summary>
        public Task<T> GetAsync<T>(string code) where T : class, ICodedEntity, new()
        {
            return _connection.Table<T>().Where(i => i.Code == code).FirstOrDefaultAsync();
        }
        /// <summary>
        /// Save entity
        /// </summary>
        public Task<int> SaveAsync<T>(T item) where T : IEntity
        {
            // The task yields the affected row count; after an insert the caller reads the new key
            // from item.Id.
            if (item.Id != 0)
            {
                return _connection.UpdateAsync(item);
            }
            return _connection.InsertAsync(item);
        }
        /// <summary>
        /// Delete entity
        /// </summary>
        public Task<int> DeleteAsync<T>(T item)
        {
            // Deletes the row matching the item's primary key, with no constraint on T.
            return _connection.DeleteAsync(item);
        }
        
        #endregion Async
    }
}

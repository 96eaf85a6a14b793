using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System.Threading.Tasks;
using System;
using System.Reflection;
using System.Linq.Expressions;
using System.Collections;
using Ixnovik.Extensions;
using System.IO;
using Ixnovik.Databases.Signals;
using System.Collections.Generic;
using Ixnovik.Databases.Models;
using SqlKata;
using SqlKata.Compilers;
using Xamarin.Forms;
using System.Linq;

namespace Ixnovik.Databases {
    /// <summary>
    /// A thin wrapper. Every instance shares one static SQLiteAsyncConnection.
    /// </summary>
    public class IxnovikDatabase : IDisposable {

        public const int VERSION = 8;
        public const string DATABASE_FILENAME = "ixnovik.db";

        internal static SQLiteAsyncConnection _asyncconnection;

        // This List holds all DB entity classes that are not abstract
        private static List<Type> allModels;

        /// <summary>
        /// Returns a new wrapper on every call. Dispose does nothing, so the using blocks around it
        /// never close the shared connection.
        /// </summary>
        public static IxnovikDatabase GetAsyncConnection()
        {
            return new IxnovikDatabase();
        }

        private List<Tuple<object, bool>> deferedPostSaveSignals = new List<Tuple<object, bool>>();

        private IxnovikDatabase()
        {
            Initialize();
        }

        /// <summary>
        /// The connection is created only once. Later wrappers reuse it.
        /// </summary>
        private async Task Initialize()
        {
            string databasePath = Path.Combine(await FileManager.GetDatabaseFolder(), DATABASE_FILENAME);
            // The lock makes the null check and the assignment a single step, so concurrent first
            // calls open only one connection. Without FullMutex the connection runs each call under
            // its own lock, so an insert reads back its own row id even while other threads write.
            lock (connectionLock)
            {
                _asyncconnection = _asyncconnection ?? new SQLiteAsyncConnection(databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
            }
        }

        // ==========================================================================================
        //  Database Management
        // ==========================================================================================

        public string DatabasePath => _asyncconnection.GetConnection().DatabasePath;

        public bool IsInTransaction => _asyncconnection.GetConnection().IsInTransaction;

        public bool TimeExecution
        {
            get => _asyncconnection.GetConnection().TimeExecution;
            set => _asyncconnection.GetConnection().TimeExecution = value;
        }

        public bool Trace
        {
            get => _asyncconnection.GetConnection().Trace;
            set => _asyncconnection.GetConnection().Trace = value;
        }

        internal static object connectionLock = new object();

        /// <summary>
        /// Built once by reflection and then cached. It holds the non-abstract types in IDbModel's
        /// own assembly that implement IDbModel. Models in other assemblies are never included.
        /// </summary>
        public static List<Type> AllModels
        {
            get
            {
                if (allModels != null)
                {
                    return allModels;
                }
                else
                {
                    Type dbModelType = typeof(IDbModel);
                    allModels = dbModelType.GetTypeInfo().Assembly.GetTypes()
                        .Where(item => !item.GetTypeInfo().IsAbstract && item.GetTypeInfo().ImplementedInterfaces.Any(i => i == dbModelType))
                        .ToList();
                    return allModels;
                }
            }
        }

        // ==========================================================================================
        //  Table Management
        // ==========================================================================================

        public Task<CreateTableResult> CreateTable<T>() where T : new()
        {
            return _asyncconnection.CreateTableAsync<T>();
        }

        public Task<CreateTablesResult> CreateTables(Type[] types)
        {
            return _asyncconnection.CreateTablesAsync(types: types);
        }

        public Task<List<SQLiteConnection.ColumnInfo>> GetTableInfo(string tableName)
        {
            return _asyncconnection.GetTableInfoAsync(tableName);
        }

        public Task<int> Delete(object objectToDelete)
        {
            return _asyncconnection.DeleteAsync(objectToDelete);
        }

        public Task<int> Delete(string query, params object[] parameters)
        {
            return _asyncconnection.ExecuteAsync(query, parameters);
        }

        /// <summary>
        /// tableName goes into the SQL as is, so it must be a plain table name.
        /// </summary>
        public Task<int> Truncate(string tableName)
        {
            return _asyncconnection.ExecuteAsync($"DELETE FROM {tableName}");
        }

        /// <summary>
        /// Tables that don't exist yet are skipped, so this can run before the schema is created.
        /// </summary>
        public async Task TruncateTables(Type[] types)
        {
            foreach (Type type in types)
            {
                string tableName = GetMapping(type).TableName;
                if (await Exists(tableName))
                {
                    await Truncate(tableName);
                }
            }
        }

        public Task<int> DropTable<T>() where T : new()
        {
            return _asyncconnection.DropTableAsync<T>();
        }

        // ==========================================================================================
        //  Query Management
        // ==========================================================================================

        public async Task<int> Execute(string query, params object[] args)
        {
            return await _asyncconnection.ExecuteAsync(query, args);
        }

        public Task<T> ExecuteScalar<T>(string query, params object[] args)
        {
            return _asyncconnection.ExecuteScalarAsync<T>(query, args);
        }

        /// <summary>
        /// Retrieves the first record found with the given primary key from database
        /// </summary>
        /// <typeparam name="T">Database model type</typeparam>
        /// <param name="pk">Primary Key</param>
        public Task<T> Find<T>(object pk) where T : new()
        {
            return _asyncconnection.FindAsync<T>(pk);
        }

        /// <summary>
        /// The count is read as a bool, so this is true only when a table with exactly this name
        /// exists.
        /// </summary>
        public Task<bool> Exists(string tableName)
        {
            return _asyncconnection.ExecuteScalarAsync<bool>("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=?", tableName);
        }

        public Task<bool> Exists(IDbModel entry)
        {
            return Exists(entry.Id, entry.GetType());
        }

        /// <summary>
        /// A null id matches no row, because "Id = NULL" is never true in SQL.
        /// </summary>
        public async Task<bool> Exists(int? id, Type model)
        {
            var tableName = GetMapping(model).TableName;

            return await _asyncconnection.ExecuteScalarAsync<bool>($"select count(*) > 0 from {tableName} where Id = ?", id);
        }

        public TableMapping GetMapping(Type type)
        {
            return _asyncconnection.GetConnection().GetMapping(type);
        }

        public Task<int> Insert(object obj) => _asyncconnection.InsertAsync(obj);

        public Task<int> InsertAll(IEnumerable objects) => _asyncconnection.InsertAllAsync(objects);

        public Task<int> Update(object obj) => _asyncconnection.UpdateAsync(obj);

        /// <summary>
        /// Returns the first matching row mapped to the model, or null.
        /// </summary>
        public async Task<object> FindWithQuery(Type model, string query, params object[] parameters)
        {
            var mapping = await _asyncconnection.GetMappingAsync(model);
            return await _asyncconnection.FindWithQueryAsync(mapping, query, parameters);
        }

        public async Task<IEnumerable> Query(Type model, string query)
        {
            var mapping = await _asyncconnection.GetMappingAsync(model);
            return await _asyncconnection.QueryAsync(mapping, query);
        }

        public Task<IEnumerable> Query<T>(Expression<Func<T, bool>> filter = null) where T : new()
        {
            var query = _asyncconnection.Table<T>();
            if (filter != null)
            {
                query = query.Where(filter);
            }
            return query.ToListAsync().ToEnumerable();
        }

        public Task<IEnumerable> Query<T>(string sql, params object[] args) where T : new() => _asyncconnection.QueryAsync<T>(sql, args).ToEnumerable();

        public AsyncTableQuery<T> Table<T>() where T : new() => _asyncconnection.Table<T>();

        /// <summary>
        /// Retrieves any object from database, recursively fetching for each Foreign Key attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="pk"></param>
        /// <returns></returns>
        public Task<T> GetWithChildren<T>(object pk) where T : new()
        {
            return _asyncconnection.GetWithChildrenAsync<T>(pk);
        }

        /// <summary>
        /// Retrieves all objects from database that match the given expression, recursively fetching for each Foreign Key attribute
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="filter"></param>
        /// <returns></returns>
        public Task<List<T>> GetAllWithChildrenAsync<T>(Expression<Func<T, bool>> filter) where T : new()
        {
            return _asyncconnection.GetAllWithChildrenAsync(filter);
        }

        /// <summary>
        /// Updates all of the provided object's foreign key relationship properties, recursively.
        /// </summary>
        /// <typeparam name="T">Database model type</typeparam>
        /// <param name="element">Element</param>
        public Task GetChildren<T>(ref T element) where T : new()
        {
            return _asyncconnection.GetChildrenAsync(element);
        }

        /// <summary>
        /// Retrieves the object marked by the provided relationship property.
        /// </summary>
        /// <typeparam name="T">SQLite model object type</typeparam>
        /// <param name="element">The object which has the foreign key property</param>
        /// <param name="relationshipProperty">PropertyInfo that provides the foreign key marked with ForeignKeyAttribute</param>
        public Task GetChild<T>(T element, PropertyInfo relationshipProperty)
        {
            return _asyncconnection.GetChildAsync(element, relationshipProperty);
        }

        /// <summary>
        /// Retrieves the child object using the relationshipProperty expression that matches the provided foreign key.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="element"></param>
        /// <param name="relationshipProperty"></param>
        /// <returns></returns>
        public Task GetChild<T>(T element, string relationshipProperty)
        {
            return _asyncconnection.GetChildAsync(element, relationshipProperty);
        }

        /// <summary>
        /// Forces the reload of the child object, as defined by the provided relationshipProperty.
        /// </summary>
        /// <typeparam name="T">SQLite model object type</typeparam>
        /// <param name="element">The object that has the foreign key</param>
        /// <param name="relationshipProperty">PropertyInfo that provides the foreign key marked with ForeignKeyAttribute</param>
        public Task GetChild<T>(ref T element, PropertyInfo relationshipProperty)
        {
            return _asyncconnection.GetChildAsync(element, relationshipProperty);
        }

        /// <summary>
        /// Gets the first entry which matches the expression <see cref="expr"/>
        /// </summary>
        public Task<T> Get<T>(Expression<Func<T, bool>> expr) where T : new()
        {
            return _asyncconnection.GetAsync<T>(expr);
        }

        /// <summary>
        /// Returns null both when no row matches and when the query fails, for example when the
        /// table is missing.
        /// </summary>
        public async Task<object> Get(Type instance, int id)
        {
            Query q = new Query(instance.Name);
            q = q.Where("Id", id);

            SqliteCompiler compiler = new SqliteCompiler();
            SqlResult query = compiler.Compile(q);
            try
            {
                return await FindWithQuery(instance, query.RawSql, query.Bindings.ToArray());
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the local `Id` value from a specific table to match the provided <see cref="globalId"/> value
        /// </summary>
        /// <param name="model">Entity class, used to resolve the tableName</param>
        /// <param name="globalId">Initial model +`.Id` field value </param>
        public async Task<int> GetLocalId(Type model, int? globalId)
        {
            if(globalId == null)
            {
                return 0;
            }

            Query q = new Query(model.Name);
            q = q.Select("Id");
            q = q.Where("GlobalId", globalId);

            SqliteCompiler compiler = new SqliteCompiler();
            SqlResult query = compiler.Compile(q);
            try
            {
                var result = await _asyncconnection.ExecuteScalarAsync<int>(query.RawSql, query.Bindings.ToArray());
                return result;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A null localId throws. A missing row, a NULL column or a failed query all return null.
        /// </summary>
        public async Task<int?> GetGlobalId(Type model, int? localId)
        {
            if (localId == null)
            {
                throw new ArgumentException("localId");
            }

            Query q = new Query(model.Name);
            q = q.Select("GlobalId");
            q = q.Where("Id", localId);

            SqliteCompiler compiler = new SqliteCompiler();
            SqlResult query = compiler.Compile(q);
            try
            {
                var result = await _asyncconnection.ExecuteScalarAsync<int?>(query.RawSql, query.Bindings.ToArray());
                return result;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// A null id throws here, before any query runs. GetAsync also throws when no row matches.
        /// </summary>
        public Task<T> GetByGlobalId<T>(int? id) where T : BaseModel, new()
        {
            if (id == null)
            {
                throw new ArgumentException("id");
            }

            return _asyncconnection.GetAsync<T>(item => item.GlobalId == id);
        }

        public Task RunInTransactionAsync(Action<SQLiteConnection> callback)
        {
            return _asyncconnection.RunInTransactionAsync(callback);
        }

        /// <summary>
        /// This runs synchronously on the caller's thread.
        /// </summary>
        public int Count<T>(TableQuery<T> query) where T : IDbModel, new()
        {
            return query.Count();
        }

        /// <summary>
        /// An Id of 0 always inserts. A non-zero Id with no stored row also inserts, so Save is
        /// safe to call for records that came from the server.
        /// </summary>
        public async Task Save(IDbModel entry)
        {
            bool created;

            if (entry.Id == 0 || ! await Exists(entry))
            {
                await Insert(entry);
                created = true;
            }
            else
            {
                await Update(entry);
                created = false;
            }

            //Messaging saving event
            PostSave.Dispatch(DATABASE_FILENAME, entry, created);
        }

        public void Dispose()
        {

        }
    }
}

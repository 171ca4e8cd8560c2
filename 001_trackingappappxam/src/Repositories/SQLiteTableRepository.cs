/*
 * Stores records in a single SQLite database file in local application data, through sqlite-net's
 * async connection. GetTable makes sure the table for a type exists and hands out one cached
 * SQLiteTable per type, all sharing the same connection. Each table wraps queries, inserts,
 * updates and deletes keyed by the record's Id.
 */
using SQLite;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    public class SQLiteTableRepository : ITableRepository
    {
        private SQLiteAsyncConnection conn;
        private readonly ConcurrentDictionary<Type, object> cachedTables = new ConcurrentDictionary<Type, object>();

        public SQLiteTableRepository()
        {
            var dbName = "sqlitedb.db3";
            var dbPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                dbName);
            this.conn = new SQLiteAsyncConnection(dbPath);
        }

        public async Task<ITable<T>> GetTable<T>() where T : IIdentifiable, new()
        {
            // CreateTableAsync runs on every call but creates the table only when it is missing,
            // so the first call for a type also sets up its table.
            await this.conn.CreateTableAsync<T>();
            return (SQLiteTable<T>)this.cachedTables.GetOrAdd(typeof(T), new SQLiteTable<T>(this.conn));
        }
    }

    public class SQLiteTable<T> : ITable<T> where T : IIdentifiable, new()
    {
        private readonly SQLiteAsyncConnection conn;

        public SQLiteTable(SQLiteAsyncConnection conn)
        {
            this.conn = conn;
        }

        public Task<List<T>> GetAsync()
        {
            return this.conn.Table<T>().ToListAsync();
        }

        public async Task<List<T>> GetAsyncByIds(IEnumerable<long> ids)
        {
            var retList = new List<T>();
            var chunkResult = new HashSet<long>();
            var idsList = ids.ToList();

            // Ids are queried in chunks of up to 100 distinct values, so each query's IN list
            // holds at most 100 entries. For example, 250 ids give queries of 100, 100 and 50.
            // Repeated ids collapse into one set entry.
            for (var i = 0; i < idsList.Count; i++)
            {
                chunkResult.Add(idsList[i]);

                if (chunkResult.Count >= 100 || i == idsList.Count - 1)
                {
                    retList.AddRange(await this.conn.Table<T>().Where(item => chunkResult.Contains(item.Id)).ToListAsync());
                    chunkResult.Clear();
                }
            }

            return retList;
        }

        public Task<int> InsertAsync(IEnumerable<T> items)
        {
            // The second argument runs the whole insert in one transaction, and the returned
            // number is the count of rows inserted.
            return this.conn.InsertAllAsync(items, true);
        }

        public Task<int> InsertAsync(T item)
        {
            return this.conn.InsertAsync(item);
        }

        public Task<int> UpdateAsync(IEnumerable<T> items)
        {
            return this.conn.UpdateAllAsync(items, true);
        }

        public Task<int> UpdateAsync(T item)
        {
            return this.conn.UpdateAsync(item);
        }

        public Task<int> DeleteAsync(IEnumerable<long> ids)
        {
            HashSet<long> allIds = new HashSet<long>(ids);
            return this.conn.Table<T>().DeleteAsync(item => allIds.Contains(item.Id));
        }


        public Task ClearAsync()
        {
            // Deletes every row but keeps the table itself.
            return this.conn.Table<T>().DeleteAsync(r => true);
        }

        public Task<List<T>> GetAsyncWhere(Expression<Func<T, bool>> selector)
        {
            return this.conn.Table<T>().Where(selector).ToListAsync();
        }
    }
}

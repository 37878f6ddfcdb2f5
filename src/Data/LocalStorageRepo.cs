/*
 * Keeps key-value strings in a SQLite localstorage table through one async connection opened in
 * the constructor. GetItemAsync finds a row by key and SaveItemAsync updates when Id is non-zero
 * and inserts otherwise. SetItem combines them: it finds any row with the same key and reuses its
 * Id, so an existing key is overwritten rather than inserted a second time against the unique
 * constraint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SQLite;
using PelnoVo.Classes;

namespace PelnoVo.Data
{
    public class LocalStorageRepo
    {
        private SQLiteAsyncConnection conn;
        public string StatusMessage { get; set; }

        public LocalStorageRepo(string dbPath)
        {
            conn = new SQLiteAsyncConnection(dbPath);
            // Wait blocks until the table exists; a failure is thrown here wrapped in an
            // AggregateException.
            conn.CreateTableAsync<LocalStorage>().Wait();
        }

        public Task<List<LocalStorage>> GetItemsAsync()
        {
            return conn.Table<LocalStorage>().ToListAsync();
        }

        public Task<LocalStorage> GetItemAsync(string id)
        {
            return conn.Table<LocalStorage>().Where(i => i.Key == id).FirstOrDefaultAsync();
        }

        public Task<int> SaveItemAsync(LocalStorage item)
        {
            // Zero marks a row not yet stored, as SQLite auto-increment IDs start at 1.
            if (item.Id != 0)
            {
                return conn.UpdateAsync(item);
            }
            else
            {
                return conn.InsertAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(LocalStorage item)
        {
            return conn.DeleteAsync(item);
        }

        public Task<int> DropLocalStorage()
        {
            return conn.DropTableAsync<LocalStorage>();
        }

        public async Task SetItem(string field, string value)
        {
            // Loads every row and searches in memory, unlike GetItemAsync, which filters in the
            // query.
            LocalStorage localItem = (await GetItemsAsync()).Find(x => x.Key == field);
            int? id = 0;

            if (localItem != null)
            {
                id = localItem.Id;
            }

            LocalStorage setItem = new LocalStorage()
            {
                Id = Convert.ToInt32(id),
                Key = field,
                Value = value
            };

            await SaveItemAsync(setItem);
        }
    }
}

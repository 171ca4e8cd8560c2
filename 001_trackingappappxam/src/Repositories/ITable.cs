/*
 * Async storage contract for one IIdentifiable entity type: filtered, full or id-based reads,
 * single or batch inserts and updates, deletes by id, and clearing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using trackingapp_appxam.Models;

namespace trackingapp_appxam.Repositories
{
    public interface ITable<T> where T : IIdentifiable, new()
    {
        /// <summary>
        /// An expression tree, not a compiled delegate, lets implementations inspect the predicate.
        /// </summary>
        Task<List<T>> GetAsyncWhere(Expression<Func<T, bool>> selector);
        Task<List<T>> GetAsync();
        Task<List<T>> GetAsyncByIds(IEnumerable<long> ids);
        Task<int> InsertAsync(IEnumerable<T> items);
        Task<int> InsertAsync(T item);
        Task<int> UpdateAsync(IEnumerable<T> items);
        Task<int> UpdateAsync(T item);
        Task<int> DeleteAsync(IEnumerable<long> ids);
        Task ClearAsync();
    }
}

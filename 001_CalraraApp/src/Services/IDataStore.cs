/*
 * Generic asynchronous store contract: add, update and delete each report a bool, items are
 * fetched by string id, and listing takes an optional refresh flag that defaults to false.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Calrara.App.Services
{
    public interface IDataStore<T>
    {
        Task<bool> AddItemAsync(T item);
        Task<bool> UpdateItemAsync(T item);
        Task<bool> DeleteItemAsync(T item);
        Task<T> GetItemAsync(string id);
        Task<IEnumerable<T>> GetItemsAsync(bool forceRefresh = false);
    }
}

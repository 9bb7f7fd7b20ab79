using System.Threading.Tasks;

namespace Calrara.App.Services
{
    /// <summary>
    /// A named group of saved string values, such as "CalraraPrefs". Get gives null for a key
    /// that is not there.
    /// </summary>
    public interface IKeyValueStore
    {
        string Get(string key);
        Task<string> GetAsync(string key);
        void Put(string key, string value);
        Task PutAsync(string key, string value);
        void Delete(string key);
        Task DeleteAsync(string key);
    }
}

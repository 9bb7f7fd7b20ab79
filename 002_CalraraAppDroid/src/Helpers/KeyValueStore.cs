/*
 * Stores the core's string values in Android SharedPreferences, one private preferences file per
 * group name. Every method works synchronously, and the async forms only wrap the result in a
 * completed task.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Calrara.App.Services;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// One group of values in the app's private SharedPreferences of that name.
    /// </summary>
    public class KeyValueStore : IKeyValueStore
    {
        private readonly ISharedPreferences _preferences;

        public KeyValueStore(string group)
        {
            _preferences = Application.Context.GetSharedPreferences(group, FileCreationMode.Private);
        }

        /// <summary>
        /// A key that was never stored, or was deleted, reads as null.
        /// </summary>
        public string Get(string key) => _preferences.GetString(key, null);

        public Task<string> GetAsync(string key) => Task.FromResult(Get(key));

        /// <summary>
        /// Commit writes before returning, so a later Get sees the value.
        /// </summary>
        public void Put(string key, string value) => _preferences.Edit().PutString(key, value).Commit();

        public Task PutAsync(string key, string value)
        {
            Put(key, value);
            return Task.CompletedTask;
        }

        public void Delete(string key) => _preferences.Edit().Remove(key).Commit();

        public Task DeleteAsync(string key)
        {
            Delete(key);
            return Task.CompletedTask;
        }
    }
}

// A stand-in replacement of the maker's API: the records clients store, kept in memory and written to
// DataDir/store.json, starting from the shipped seed (Data/seed.json and Data/media).
using Calrara.Sdk.Models.V1;
using Newtonsoft.Json;

namespace Calrara.Server
{
    public class StoreData
    {
        public Dictionary<Guid, AccountModel> accounts { get; set; } = new Dictionary<Guid, AccountModel>();
        public Dictionary<Guid, ContactModel> contacts { get; set; } = new Dictionary<Guid, ContactModel>();
        public Dictionary<Guid, ImageModel> images { get; set; } = new Dictionary<Guid, ImageModel>();
        public Dictionary<Guid, VideoModel> videos { get; set; } = new Dictionary<Guid, VideoModel>();
        public Dictionary<Guid, StoryModel> stories { get; set; } = new Dictionary<Guid, StoryModel>();
    }

    /// <summary>
    /// Callers lock the store around each read or change of Data.
    /// </summary>
    public class Store
    {
        private readonly string _file;

        public string DataDir { get; }

        /// <summary>
        /// Uploaded objects, seed media and books, each under its key (e.g. "books/x.epub").
        /// </summary>
        public string ObjectsDir { get; }

        public StoreData Data { get; }

        private Store(string dataDir, StoreData data)
        {
            DataDir = dataDir;
            ObjectsDir = Path.Combine(dataDir, "objects");
            _file = Path.Combine(dataDir, "store.json");
            Data = data;
        }

        public static Store Open(string dataDir)
        {
            dataDir = Path.GetFullPath(dataDir);
            var file = Path.Combine(dataDir, "store.json");
            var fresh = !File.Exists(file);
            var store = new Store(dataDir, JsonConvert.DeserializeObject<StoreData>(fresh ? SeedFiles.ReadText("Data/seed.json") : File.ReadAllText(file)));
            Directory.CreateDirectory(store.ObjectsDir);
            if (fresh)
            {
                foreach (var name in SeedFiles.Under("Data/media/"))
                {
                    var path = store.ObjectPath(name.Substring("Data/media/".Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var source = SeedFiles.Open(name))
                    using (var target = File.Create(path))
                    {
                        source.CopyTo(target);
                    }
                }
                store.Save();
            }
            return store;
        }

        public void Save()
        {
            File.WriteAllText(_file, JsonConvert.SerializeObject(Data, Formatting.Indented));
        }

        /// <summary>
        /// The file of an object key, or null when the key would leave the objects folder.
        /// </summary>
        public string ObjectPath(string key)
        {
            var path = Path.GetFullPath(Path.Combine(ObjectsDir, key ?? ""));
            return path.StartsWith(ObjectsDir + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? path : null;
        }

        /// <summary>
        /// A caller writes for its own account and for the guests it set up.
        /// </summary>
        public bool CanWrite(AccountModel caller, Guid accountId)
        {
            return accountId == caller.id
                || Data.accounts.TryGetValue(accountId, out var account) && account.is_guest && account.parent_account_id == caller.id;
        }

        public AccountModel AccountByIdMeUuid(string uuid)
        {
            return Data.accounts.Values.FirstOrDefault(a => a.deleted == null && string.Equals(a.idme_uuid, uuid, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The member account (not a guest) that uses this email, if any.
        /// </summary>
        public AccountModel AccountByEmail(string email)
        {
            return string.IsNullOrWhiteSpace(email)
                ? null
                : Data.accounts.Values.FirstOrDefault(a => a.deleted == null && !a.is_guest && string.Equals(a.email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Creates or updates a contact; the email is kept in lower case and tied to the account that
        /// uses it.
        /// </summary>
        public ContactModel UpsertContact(ContactModel model)
        {
            if (!Data.contacts.TryGetValue(model.id, out var contact))
            {
                contact = new ContactModel { id = model.id, created = DateTime.UtcNow };
                Data.contacts[model.id] = contact;
            }
            contact.account_id = model.account_id;
            contact.nick_name = model.nick_name;
            contact.email = model.email?.Trim().ToLowerInvariant();
            contact.email_hash = model.email_hash;
            contact.activation_hash = model.activation_hash;
            contact.contact_account_id = AccountByEmail(contact.email)?.id;
            contact.deleted = model.deleted;
            contact.updated = DateTime.UtcNow;
            return contact;
        }
    }
}

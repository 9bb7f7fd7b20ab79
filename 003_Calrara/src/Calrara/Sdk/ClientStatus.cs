namespace Calrara.Sdk
{
    /// <summary>
    /// Local sync state of a record. Members after unchanged take the implicit values 1 to 5, so
    /// inserting a member renumbers every member that follows it.
    /// </summary>
    public enum ClientStatus
    {
        unchanged=0,
        created,
        updated,
        deleted,
        failed,
        downloaded,

        // The app's names. Those that mean a state above share its value, so stored rows keep
        // their meaning; the others take the values after downloaded.
        Unchanged = unchanged,
        CreatedOffline = created,
        UpdatedOffline = updated,
        DeletedOffline = deleted,
        Failed = failed,
        None = 6,
        New = 7,
        Pending = 8,
        Uploading = 9,
        Error = failed,
        Synchronized = 11
    }
}

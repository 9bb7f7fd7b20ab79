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
        downloaded
    }
}

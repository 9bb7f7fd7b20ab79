using Calrara.Sdk;

namespace Calrara.App.Models
{
    /// <summary>
    /// The statuses the account and contact queries compare with: OK once the server has the
    /// record, Created while it exists only on this device.
    /// </summary>
    public static class ClientStatusEnum
    {
        public const ClientStatus OK = ClientStatus.Synchronized;
        public const ClientStatus Created = ClientStatus.CreatedOffline;
    }
}

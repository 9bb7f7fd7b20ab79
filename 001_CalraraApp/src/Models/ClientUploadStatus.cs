using Calrara.Sdk;

namespace Calrara.App.Models
{
    /// <summary>
    /// A story's client_status read as upload state. Downloaded stories are saved Unchanged, so
    /// Complete takes that value.
    /// </summary>
    public enum ClientUploadStatus
    {
        None = (int)ClientStatus.None,
        Complete = (int)ClientStatus.Unchanged
    }
}

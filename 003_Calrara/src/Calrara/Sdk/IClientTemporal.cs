/*
 * Extends the ITemporal timestamps with a ClientStatus and an upload-ready flag.
 */
namespace Calrara.Sdk
{
    public interface IClientTemporal: ITemporal
    {
        ClientStatus client_status { get; set; }
        bool ready_to_upload { get; set; }
    }
}

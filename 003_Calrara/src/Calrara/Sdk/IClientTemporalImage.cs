/*
 * Adds a client_path string to the IClientTemporal status and timestamps.
 */
namespace Calrara.Sdk
{
    public interface IClientTemporalImage : IClientTemporal, ITemporal
    {
        string client_path { get; set; }
    }
}

/*
 * Logging contract in which each of the four methods takes a tag string and a message string.
 */
namespace Calrara.App.Services
{
    public interface ILog
    {
        void Info(string tag, string message);

        void Error(string tag, string message);

        void Debug(string tag, string message);

        void MemoryCheck(string tag, string message);
    }
}

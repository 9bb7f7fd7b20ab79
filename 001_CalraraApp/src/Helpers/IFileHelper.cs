/*
 * Declares file-location helpers: database and storage paths, backupDbToSd, and
 * GetNewFilePathAfterInstall mapping an original path to a new one.
 */
namespace Calrara.App.Helpers
{
    public interface IFileHelper
    {
        string GetDatabasePath(string filename);
        string GetStoragePath();
        void backupDbToSd();
        string GetNewFilePathAfterInstall(string origPath);
    }
}

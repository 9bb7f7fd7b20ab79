using System.IO;
using Android.Content;
using Calrara.App.Helpers;

namespace Calrara.App.Droid.Helpers
{
    /// <summary>
    /// The database lies in the app's private files, the media in its external files folder.
    /// </summary>
    public class FileHelper : IFileHelper
    {
        private readonly Context _context;

        public FileHelper(Context context)
        {
            _context = context;
        }

        public string GetDatabasePath(string filename)
        {
            return Path.Combine(_context.FilesDir.AbsolutePath, filename);
        }

        public string GetStoragePath()
        {
            return _context.GetExternalFilesDir(null).AbsolutePath;
        }

        public void backupDbToSd()
        {
            File.Copy(GetDatabasePath("calrara.db3"), Path.Combine(GetStoragePath(), "calrara.db3"), true);
        }

        /// <summary>
        /// A reinstall moves the app's folders, so a stored path is read as its file name in the
        /// current storage folder.
        /// </summary>
        public string GetNewFilePathAfterInstall(string origPath)
        {
            return Path.Combine(GetStoragePath(), Path.GetFileName(origPath));
        }
    }
}

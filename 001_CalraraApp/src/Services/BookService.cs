/*
 * Keeps a local database catalogue of books in step with a remote books endpoint, and downloads
 * book files into app storage. GetBooksAsync merges the books recorded locally with the server's
 * list. When the app is online and the server returns a non-empty list, it deletes local entries
 * the server no longer lists, through DeleteBook. GetBookDetailAsync refreshes or creates the
 * BookDetail row from the server's info call, and GetBookAndSaveAsync needs that row to exist
 * before it streams the file from S3 and stores its path in client_path. Every lookup by resource
 * path ignores case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Calrara.App.Helpers;
using Calrara.App.Models;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Services
{
    public class BookService
    {
        /// <summary>
        /// Folder under the app storage path that holds downloaded book files.
        /// </summary>
        public const string BookDirectory = "CALRARABookResource";
        S3DownloadService _s3DownloadService;
        


        Data.CalraraContext _db;
        IFileHelper _fileHelper;
        INetworkHelper _networkHelper;
        public BookService(Data.CalraraContext db, IFileHelper fileHelper, INetworkHelper networkHelper)
        {
            _db = db;
            _fileHelper = fileHelper;
            _networkHelper = networkHelper;
            // The static HttpClient declared lower in the class is initialized before any instance
            // constructor runs. The download service and the JSON calls therefore share one client
            // with the long timeout.
            _s3DownloadService = new S3DownloadService(_client);
        }

        /// <summary>
        /// Returns null, not an empty sequence, when neither the database nor the server yields a
        /// book. Keys ignore case, so "A.epub" and "a.epub" count as one entry, and ToDictionary
        /// throws if two database rows differ only in case.
        /// </summary>
        public async Task<IEnumerable<Book>> GetBooksAsync(string authToken)
        {
            // prepare local storage query
            var books = _db.BookDetails.Where(x => !string.IsNullOrEmpty(x.ResourcePath))
                .Select(x => new Book
                {
                    Title = x.Title,
                    ResourcePath = x.ResourcePath,
                    IsInLocalStorage = (!string.IsNullOrEmpty(x.client_path) && File.Exists(x.client_path))
                }).ToDictionary(x => x.ResourcePath, StringComparer.CurrentCultureIgnoreCase);

            // Stays empty when offline, and a null server response also becomes an empty list, so
            // the merge below keeps the local data as it is.
            List<Sdk.Models.V1.BookResponse> results = new List<Sdk.Models.V1.BookResponse>();

            // add to the dictionary results from the service, updating locally stored entries
            if (_networkHelper.IsInternetConnected)
                results = await _client.GetJsonAsync<List<Sdk.Models.V1.BookResponse>>(App.Settings.Api.BooksEndpoint, authToken) ?? new List<BookResponse>();

            results.ForEach(x => {
                // A book already known locally only takes the server's title and keeps its
                // IsInLocalStorage flag. A book known only to the server is added as not stored
                // locally.
                if (books.ContainsKey(x.ResourcePath))
                {
                    books[x.ResourcePath].Title = x.Title;
                }
                else
                {
                    books.Add(x.ResourcePath, new Book()
                    {
                        Title = x.Title,
                        ResourcePath = x.ResourcePath
                    });
                }
            });

            // NOTE: we ensure that if network was available that only those books are used.
            if (_networkHelper.IsInternetConnected && results.Count > 0)
            {
                // Ignores case as the dictionary does, so a key whose casing differs from the
                // server's still counts as listed.
                books.Keys.Where(x => !results.Any(y => y.ResourcePath.Equals(x, StringComparison.CurrentCultureIgnoreCase)))
                    .ToList()
                    .ForEach(x => {
                        // DeleteBook removes the row and any downloaded file before the key is
                        // dropped from the result. The ToList above takes a copy of the keys,
                        // which allows removing them from the dictionary during this loop.
                        DeleteBook(x);
                        books.Remove(x);
                    });
            }


            return (books?.Count > 0) ? books.Values : null;
        }

        /// <summary>
        /// Returns the local row, refreshed from the server when online and the server answers.
        /// Offline or on a null response, the local row, which may be null, is returned with only
        /// IsInLocalStorage recomputed.
        /// </summary>
        public async Task<BookDetail> GetBookDetailAsync(string authToken, string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath))
                return null;

            // Read from local database
            var local = _db.BookDetails.SingleOrDefault(x => !string.IsNullOrEmpty(x.ResourcePath) && x.ResourcePath.ToLower() == resourcePath.ToLower());
            if (local != null)
                local.IsInLocalStorage = (!string.IsNullOrEmpty(local.client_path) && File.Exists(local.client_path));
            // If no network connection use what is already local
            Sdk.Models.V1.BookDetailResponse content = null;

            if (_networkHelper.IsInternetConnected)
            {
                content = await _client.GetJsonAsync<Sdk.Models.V1.BookDetailResponse>(App.Settings.Api.BooksEndpoint + $"/info?resourcePath={Uri.EscapeDataString(resourcePath)}", authToken);
            }

            if(content != null)
            {
                // An existing row is saved with Update. A new row gets a fresh Guid id and is
                // saved with Add.
                var addOrUpdate = (local != null);

                if (local == null)
                    local = new BookDetail();

                local.Title = content.Title;
                local.Author = content.Author;
                local.Publisher = content.Publisher;
                local.Description = content.Description;
                // The resource path is taken from the server, so its casing can change. Later
                // lookups still match because they compare lowercased strings.
                local.ResourcePath = content.ResourcePath;

                if (addOrUpdate)
                    _db.BookDetails.Update(local);
                else
                {
                    local.id = Guid.NewGuid();
                    _db.BookDetails.Add(local);
                }

                _db.SaveChanges();
            }

            return local;
        }

        /// <summary>
        /// Returns (success, message), with an empty message on success. progressCallback receives
        /// a status text and a fraction from 0 to 1, and its bool result is not read.
        /// </summary>
        public async Task<(bool, string)> GetBookAndSaveAsync(string authToken, string resourcePath, Func<string, decimal, bool> progressCallback)
        {
            if (string.IsNullOrEmpty(resourcePath))
                return (false, "ResourcePath is null or empty");

            if (!_networkHelper.IsInternetConnected)
                return (false, "An internet connection is required");

            var book = _db.BookDetails.SingleOrDefault(x => !string.IsNullOrEmpty(x.ResourcePath) && x.ResourcePath.ToLower() == resourcePath.ToLower());

            // Fails when no row exists, so GetBookDetailAsync must have stored one first. It also
            // fails when a downloaded file already exists for the row, and both cases return the
            // same message.
            if (book == null || (!string.IsNullOrEmpty(book.client_path)) && File.Exists(book.client_path))
                return (false, "BookDetail is null");

            // Download from S3 bucket
            var (downloadStream, size) = await _s3DownloadService.DownloadFileAsync(authToken, resourcePath);

            if (downloadStream == null)
                return (false, "S3 download failed");

            // Move downloadStream to local storage in the useful library
            var filename = Guid.NewGuid().ToString() + ResourceSuffix(resourcePath);

            var path = Path.Combine(_fileHelper.GetStoragePath(), BookDirectory);

            var localFilePath = Path.Combine(path, filename);

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // Draws new GUID names until no file has that name, so FileMode.CreateNew below does
            // not throw on an existing file.
            while (File.Exists(localFilePath))
            {
                filename = Guid.NewGuid().ToString() + ResourceSuffix(resourcePath);
                localFilePath = Path.Combine(path, filename);
            }

            // At this point there is no existing file with that filename, preserve this for the life of the app local storage instance
            using (downloadStream)
            using (var outStream = new FileStream(localFilePath, FileMode.CreateNew))
            {
                // Read bytes from stream and add to the file
                int count;
                // Copies the stream in 256 KB chunks.
                byte[] buffer = new byte[256 * 1024];

                long bytesDownloaded = 0;


                while ((count = downloadStream.Read(buffer, 0, buffer.Length)) > 0)
                {

                    outStream.Write(buffer, 0, count);

                    bytesDownloaded += count;

                    // Integer division truncates. For example, after 524288 bytes of a
                    // 2097152-byte file, percent = 52428800 / 2097152 = 25, so the callback gets
                    // "Downloading... 25%" and 0.25.
                    long percent = (bytesDownloaded * 100) / size;
                    progressCallback($"Downloading... {percent}%", (decimal)percent / 100);

                }
            }

            // client_path is set only after the whole stream has been written and the file closed.
            book.client_path = localFilePath;

            _db.BookDetails.Update(book);
            _db.SaveChanges();

            return (true, string.Empty);
        }

        /// <summary>
        /// Returns the text from the last dot onward, so "books/a.epub" gives ".epub". It returns
        /// null when there is no dot or the dot is the first character, and the filename is then
        /// the GUID alone.
        /// </summary>
        internal static string ResourceSuffix(string resource)
        {
            var li = resource.LastIndexOf(".");
            if (li <= 0)
                return null;
            return resource.Substring(li);
        }


        static HttpClient _client = new HttpClient { Timeout = CommunicationSettings.LongTimeout };

        /// <summary>
        /// Returns false for an empty path or when no row matches. Otherwise it deletes the
        /// downloaded file, if there is one, and then the row. SingleOrDefault throws if two rows
        /// match ignoring case.
        /// </summary>
        public bool DeleteBook(string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath))
                return false;

            var existing = _db.BookDetails.
                                    SingleOrDefault(x => !string.IsNullOrEmpty(x.ResourcePath) &&
                                                         x.ResourcePath.ToLower() == resourcePath.ToLower());
            
            if (existing == null)
                return false;
            
            if (!string.IsNullOrEmpty(existing.client_path) && File.Exists(existing.client_path))
                File.Delete(existing.client_path);

            _db.BookDetails.Remove(existing);
            _db.SaveChanges();

            return true;
        }

        /// <summary>
        /// Returns the stored client_path without checking that the file still exists, and null
        /// when no row matches.
        /// </summary>
        public string GetLocalPathFromResourcePath(string resourcePath)
        {
            if (string.IsNullOrEmpty(resourcePath))
                return null;

            var book = _db.BookDetails.
                                    SingleOrDefault(x => !string.IsNullOrEmpty(x.ResourcePath) && 
                                                         x.ResourcePath.ToLower() == resourcePath.ToLower());
            if (book != null)
                return book.client_path;

            return null;
        } 
    }
}

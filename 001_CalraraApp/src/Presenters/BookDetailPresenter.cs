/*
 * Drives a single-book detail screen: when a view attaches, it loads the book at the resource path
 * it was built with and pushes it to the view, then handles the view's delete, download and record
 * actions. Every action reads the bearer token from the "CalraraPrefs" key-value group, calls
 * BookService, and reports back through the view's callbacks. HTTP failures whose message contains
 * "401 (Unauthorized)" go to OnUnauthorized; any other exception is logged and shown as a generic
 * load error by OnException. The last fetched detail is cached so a failed download can redraw the
 * page.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Services;
using Calrara.Sdk;
using Calrara.Sdk.Models.V1;

namespace Calrara.App.Presenters
{
    public class BookDetailPresenter : Presenter<IBookDetailView>, IBookDetailPresenter
    {
        private const string TAG = "CALRARA BookDetailPresenter";
        private BookService _bookService;
        private ILog _log;
        private Helpers.IFileHelper _fileHelper;
        /// <summary>
        /// Holds the last non-null detail from FetchBookDetail, and Download re-sends it to the
        /// view after a failed download; it stays null until a fetch succeeds.
        /// </summary>
        private BookDetail _bookDetail;
        private string _bookResourcePath;

        /// <summary>
        /// Services are resolved from the app container here, so the container must be set up
        /// before a presenter is built; the path is used later by AttachViewAsync.
        /// </summary>
        public BookDetailPresenter(string bookResourcePath)
        {
            _bookResourcePath = bookResourcePath;
            _bookService = App.Container.GetService<BookService>();
            _log = App.Container.GetService<ILog>();
            _fileHelper = App.Container.GetService<Helpers.IFileHelper>();
        }

        /// <summary>
        /// Fetch the book detail data from the API
        /// </summary>
        /// <returns></returns>
        public async Task FetchBookDetail(string resourcePath)
        {
            // The token is read outside the try block, so a failure here propagates to the caller;
            // on attach, AttachViewAsync catches it.
            string authToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");
            try
            {
                BookDetail result = await _bookService.GetBookDetailAsync(authToken, resourcePath);
                // A null result leaves both the view and the cached detail unchanged.
                if (result != null)
                {
                    View?.OnDataChanged(result);
                    _bookDetail = result;
                }
            }
            catch(HttpRequestException ex)
            {
                // Unauthorized is detected by matching the message text rather than a status code,
                // so an HttpRequestException whose message lacks this exact phrase is treated as a
                // general error.
                if (ex.Message.Contains("401 (Unauthorized)"))
                    View?.OnUnauthorized();
                else
                    OnException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// Remove the book from the local storage
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        public async Task Delete(string resourcePath)
        {
            string authToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");
            try
            {
                // DeleteBook runs synchronously; the view is told only when it returns true, and a
                // false result shows nothing.
                bool result = _bookService.DeleteBook(resourcePath);
                if (result)
                    View?.OnDelete();
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("401 (Unauthorized)"))
                    View?.OnUnauthorized();
                else
                    OnException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// Download a copy of the book to local storage
        /// </summary>
        /// <param name="resourcePath"></param>
        /// <returns></returns>
        public async Task Download(string resourcePath)
        {
            string authToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");

            try
            {
                // Show simple progress handler
                View?.OnProgressChanged("Downloading...", 00.00M);
                // Downloading mode is switched off again in the finally block, so it is cleared on
                // success, on failure and on exceptions alike.
                View?.OnDownloading(true);

                (bool result, string resultMessage) = await _bookService.GetBookAndSaveAsync(authToken, resourcePath,
                    delegate (string message, decimal percent)
                    {
                        // Update progress
                        View?.OnProgressChanged(message, percent);

                        // Return true if the command should continue execution
                        return true;
                    }
                );
                // On success the detail is fetched again so the view reflects the new local copy;
                // this fresh detail goes to the view but is not stored in _bookDetail.
                if (result)
                {
                    View?.OnDataChanged(await _bookService.GetBookDetailAsync(authToken, resourcePath));
                }
                else
                {
                    // The service's result message is shown to the user as it comes back.
                    View?.OnError(resultMessage);

                    // Leave page intact
                    if (_bookDetail != null)
                        View?.OnDataChanged(_bookDetail);
                }
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("401 (Unauthorized)"))
                    View?.OnUnauthorized();
                else
                    OnException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
            finally
            {
                // Disable simple progress handler
                View?.OnDownloading(false);
            }
        }

        public async Task Record(string resourcePath)
        {
            string authToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");

            try
            {
                // Get book detail
                BookDetail bookDetail = await _bookService.GetBookDetailAsync(authToken, resourcePath);

                // Recording starts only for a book whose fresh detail says it is in local storage;
                // otherwise the call ends without telling the view anything.
                if((bookDetail != null) && (bookDetail.IsInLocalStorage))
                {
                    View?.OnRecord();
                }
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("401 (Unauthorized)"))
                    View?.OnUnauthorized();
                else
                    OnException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }

        /// <summary>
        /// Presenter exception
        /// </summary>
        /// <param name="e"></param>
        private void OnException(Exception e)
        {
            string msg = e.Message;
            // The inner message is appended so the log shows the underlying cause, e.g. "A" with
            // inner "B" becomes "A B".
            if (e.InnerException != null)
                msg = msg + " " + e.InnerException.Message;

            _log.Error(TAG, "Error loading story: " + msg);

            // The view gets a resolved string ID, not the exception text, so users see one generic
            // message for every failure on this screen.
            int errorString = App.Container.GetService<IStringResolver>().ResolveStringID((int)StringEnum.book_detail_load_error);
            View?.OnError(errorString);

            return;
        }

        /// <summary>
        /// The view is attached before fetching so that View is set when FetchBookDetail reports
        /// its result.
        /// </summary>
        public override async Task AttachViewAsync(IBookDetailView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                await FetchBookDetail(_bookResourcePath);
            }
            catch (HttpRequestException ex)
            {
                if (ex.Message.Contains("401 (Unauthorized)"))
                    View?.OnUnauthorized();
                else
                    OnException(ex);
            }
            catch (Exception ex)
            {
                OnException(ex);
            }
        }
    }
}

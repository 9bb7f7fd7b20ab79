/*
 * Loads every book for a list screen when a view attaches: it reads the bearer token from the
 * "CalraraPrefs" group, fetches all books through BookService, sorts them by title and pushes the
 * list to the view. Errors follow the same path as the detail screen, with 401 messages sent to
 * OnUnauthorized and everything else logged and shown as a list load error.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Calrara.App.Models;
using Calrara.App.Services;
using System.Linq;

namespace Calrara.App.Presenters
{
    public class BookListPresenter : Presenter<IBookListView>, IBookListPresenter
    {
        private const string TAG = "CALRARA BookListPresenter";
        private BookService _bookService;
        private ILog _log;
        private Helpers.IFileHelper _fileHelper;

        public BookListPresenter()
        {
            _bookService = App.Container.GetService<BookService>();
            _log = App.Container.GetService<ILog>();
            _fileHelper = App.Container.GetService<Helpers.IFileHelper>();
        }

        /// <summary>
        /// Fetch the book title data from the API
        /// </summary>
        /// <returns></returns>
        public async Task FetchAllTitles()
        {
            string authToken = await KeyValueStoreFactory.EditGroup("CalraraPrefs").GetAsync("BearerToken");
            try
            {
                var result = await _bookService.GetBooksAsync(authToken);
                // A null result sends nothing to the view, so it keeps whatever it showed before.
                if (result != null)
                {
                    // OrderBy uses the default string comparer and is stable, so books with equal
                    // titles keep the order the service returned.
                    var sortedResult = result.OrderBy(b => b.Title).ToList();
                    View?.OnDataChanged(sortedResult);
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
            if (e.InnerException != null)
                msg = msg + " " + e.InnerException.Message;

            _log.Error(TAG, "Error loading story: " + msg);

            // This resolves the list-specific error string, not the detail screen's one.
            int errorString = App.Container.GetService<IStringResolver>().ResolveStringID((int)StringEnum.book_list_load_error);
            View?.OnError(errorString);

            return;
        }

        public override async Task AttachViewAsync(IBookListView view)
        {
            try
            {
                await base.AttachViewAsync(view);

                await FetchAllTitles();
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

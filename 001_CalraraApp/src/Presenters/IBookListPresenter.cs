/*
 * Declares a presenter that asynchronously fetches all titles for a book-list view.
 */
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IBookListPresenter : IPresenter<IBookListView>
    {
        Task FetchAllTitles();
    }
}

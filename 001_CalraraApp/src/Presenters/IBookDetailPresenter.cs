/*
 * Declares a book-detail presenter whose fetch, download, delete and record operations are
 * asynchronous, each keyed by a resource path string.
 */
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IBookDetailPresenter : IPresenter<IBookDetailView>
    {
        Task FetchBookDetail(string resourcePath);
        Task Download(string resourcePath);
        Task Delete(string resourcePath);
        Task Record(string resourcePath);
    }
}

/*
 * Declares book-detail view callbacks: new data, errors given as a message id or text,
 * unauthorized access, record and delete notices, a downloading flag, and progress as text plus a
 * decimal percent.
 */
using Calrara.App.Models;

namespace Calrara.App.Presenters
{
    public interface IBookDetailView : IView
    {
        void OnDataChanged(BookDetail book);
        void OnError(int messageId);
        void OnError(string message);
        void OnUnauthorized();
        void OnRecord();
        void OnDelete();
        void OnDownloading(bool isDownloading);
        void OnProgressChanged(string progress, decimal progressPercent);
    }
}

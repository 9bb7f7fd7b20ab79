/*
 * Declares book-list view callbacks: a list of Book results, an error message id, and unauthorized
 * access.
 */
using System.Collections.Generic;
using Calrara.App.Models;

namespace Calrara.App.Presenters
{
    public interface IBookListView : IView
    {
        void OnDataChanged(List<Book> response);
        void OnError(int messageId);
        void OnUnauthorized();
    }
}

/*
 * Base presenter contract: a view constrained to IView is attached asynchronously, then detached,
 * closed or disposed.
 */
using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public interface IPresenter<T> : IDisposable where T : IView
    {
        Task AttachViewAsync(T view);
        void DetachView();
        void Close();
    }
}

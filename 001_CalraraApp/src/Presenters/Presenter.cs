using System;
using System.Threading.Tasks;

namespace Calrara.App.Presenters
{
    public class Presenter<T> : IPresenter<T>, IDisposable
        where T : IView
    {
        /// <summary>
        /// Indicate whether this instance is disposed or not.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Obtain the attached view to this presenter, if any.
        /// </summary>
        /// <value>The T view. </value>
        protected T View { get; set; }


        ~Presenter()
        {
            Dispose(false);
        }
        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Once disposed explicitly, the finalizer is skipped, so Dispose(false) never follows
            // Dispose(true).
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;
            // Overrides must call this base method, or IsDisposed stays false and attaching or
            // detaching keeps working after disposal.
            _disposed = true;
        }

        /// <summary>
        /// Must be invoked at the beginning of public methods in subclasses
        /// except for those that need work even when already detached.
        /// </summary>
        protected bool IsDisposed { get { return _disposed; } }

        public void Close()
        {
            // Close is Dispose under another name, and afterwards attach and detach throw.
            Dispose();
        }


        public virtual Task AttachViewAsync(T view)
        {
            if (_disposed)
                throw new ObjectDisposedException("Presenter", "Cannot attach " + typeof(T).Name + " to a disposed presenter");
            // Replaces any view already attached without detaching it first.
            View = view;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches an attached view from this presenter instance.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If thrown, this means that
        /// this is already disposed.</exception>
        public virtual void DetachView()
        {
            if (_disposed)
                throw new ObjectDisposedException("Presenter", "Must detatch " + typeof(T).Name + " before disposing presenter");
            View = default(T);
        }



    }
}

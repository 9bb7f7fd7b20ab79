using System;

namespace Calrara.App.Helpers
{
    /// <summary>
    /// An IDisposable instance that does nothing when disposed.
    /// </summary>
    public sealed class DisposableEmpty : IDisposable
    {
        /// <summary>
        /// Does nothing.
        /// </summary>
        public void Dispose()
        {
            // no op
        }
    }

    /// <summary>
    /// Empty is one shared instance; disposing it any number of times has no effect.
    /// </summary>
    public class Disposable
    {
        /// <summary>
        /// Gets the disposable that does nothing when disposed.
        /// </summary>
        public static readonly DisposableEmpty Empty = new DisposableEmpty();
    }
}

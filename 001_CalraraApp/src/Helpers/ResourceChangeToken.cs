/*
 * A change token that never reports a change: HasChanged and ActiveChangeCallbacks read false, and
 * registering a callback returns a no-op disposable without keeping the callback.
 */
using System;
using Microsoft.Extensions.Primitives;

namespace Calrara.App.Helpers
{
    public class ResourceChangeToken : IChangeToken
    {
        public IDisposable RegisterChangeCallback(Action<object> callback, object state)
        {
            return Disposable.Empty;
        }

        public bool HasChanged
        {
            get { return false; }
        }

        public bool ActiveChangeCallbacks
        {
            get { return false; }
        }
    }
}

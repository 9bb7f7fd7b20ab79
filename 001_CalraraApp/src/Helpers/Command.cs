using System;

namespace Calrara.App.Helpers
{
    /// <summary>
    /// Wraps a typed delegate; the parameter is cast to T, so a parameter of another type throws
    /// InvalidCastException when the command runs.
    /// </summary>
    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o => execute((T)o))
        {
            // The lambda passed to base captures execute, so null is caught here before first use.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => execute((T)o), o => canExecute((T)o))
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
            if (canExecute == null)
                throw new ArgumentNullException(nameof(canExecute));
        }
    }
}

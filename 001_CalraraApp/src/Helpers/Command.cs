/*
 * Wraps delegates as an ICommand for UI binding: the untyped class stores an execute action and an
 * optional predicate. The generic subclass adapts typed delegates by casting the object parameter
 * to T before passing it on.
 */
using System;
using System.Windows.Input;

namespace Calrara.App.Helpers
{
    /// <summary>
    /// Runs a delegate as an ICommand; without canExecute it can always run.
    /// </summary>
    public class Command : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;

        public event EventHandler CanExecuteChanged;

        public Command(Action execute)
            : this(o => execute())
        {
            // The chained constructor has already received a non-null wrapper lambda, so without
            // this check a null execute would only surface when Execute runs.
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }
    }

    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o => execute((T)o))
        {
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

/*
 * Wraps delegates as an ICommand. The untyped class stores an object-taking action and an optional
 * predicate. The generic subclass adapts typed delegates by casting the parameter to T. When no
 * predicate is given, CanExecute returns true for any parameter.
 */
using System;
using System.Windows.Input;

namespace Caltevia
{
    /// <summary>
    /// Untyped command that the view models bind their loads to; Execute runs the action whether
    /// or not CanExecute allows it, so callers that care check CanExecute first.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action<object> execute;
        readonly Func<object, bool> canExecute;

        public event EventHandler CanExecuteChanged;

        public Command(Action<object> execute)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
        }

        /// <summary>
        /// The null check runs after the base call because the wrapping lambda passed to it is
        /// never null, so a null action is caught here rather than when the lambda first runs.
        /// </summary>
        public Command(Action execute) : this(o => execute())
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            this.canExecute = canExecute ?? throw new ArgumentNullException("canExecute");
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }

    public sealed class Command<T> : Command
    {
        /// <summary>
        /// The cast (T)o throws InvalidCastException for a parameter of another type, and a null
        /// parameter with a non-nullable value type T throws NullReferenceException.
        /// </summary>
        public Command(Action<T> execute)
            : base(o => execute((T)o))
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }
        }

        public Command(Action<T> execute, Func<T, bool> canExecute)
            : base(o => execute((T)o), o => canExecute((T)o))
        {
            if (execute == null)
            {
                throw new ArgumentNullException("execute");
            }

            if (canExecute == null)
            {
                throw new ArgumentNullException("canExecute");
            }
        }
    }
}

using System;

namespace Caltevia
{
    /// <summary>
    /// Typed wrapper over the untyped Command; the parameter is cast to T, so a wrong type throws
    /// InvalidCastException when the command runs.
    /// </summary>
    public sealed class Command<T> : Command
    {
        public Command(Action<T> execute)
            : base(o => execute((T)o))
        {
            // The lambdas capture execute, so this check is what turns a null delegate into an
            // immediate error instead of a failure on first use.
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

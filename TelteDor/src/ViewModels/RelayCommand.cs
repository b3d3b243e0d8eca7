using System;
using System.Windows.Input;

namespace TelteDor.ViewModels
{
    /// <summary>
    /// Synchronous command; the parameter goes to both delegates unchanged, and without a predicate
    /// it is always enabled.
    /// </summary>
    public sealed class RelayCommand : ICommand
    {
        private readonly Action<object?> execute;
        private readonly Predicate<object?>? canExecute;
        /// <summary>
        /// The context the command was created on (the UI thread's); null outside a UI.
        /// </summary>
        private readonly SynchronizationContext? context = SynchronizationContext.Current;

        public RelayCommand(Action<object?> execute, Predicate<object?>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object? parameter) => execute(parameter);

        /// <summary>
        /// Raised on the creating context when called from another thread, since command sources
        /// must be told on the UI thread.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (context is null || SynchronizationContext.Current == context)
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
                return;
            }

            context.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
        }
    }
}

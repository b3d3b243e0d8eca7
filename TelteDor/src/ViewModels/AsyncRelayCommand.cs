using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace TelteDor.ViewModels
{
    /// <summary>
    /// Async command that disables itself while its task runs, so a second click cannot start a
    /// parallel run.
    /// </summary>
    public sealed class AsyncRelayCommand : ICommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool>? canExecute;
        /// <summary>
        /// The context the command was created on (the UI thread's); null outside a UI.
        /// </summary>
        private readonly SynchronizationContext? context = SynchronizationContext.Current;
        private bool isExecuting;

        public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute(object? parameter) => !isExecuting && (canExecute?.Invoke() ?? true);

        /// <summary>
        /// async void is required by ICommand; exceptions from execute are not caught here and
        /// reach the dispatcher.
        /// </summary>
        public async void Execute(object? parameter) => await ExecuteAsync();

        public async Task ExecuteAsync()
        {
            // Checked here as well, since direct callers skip the UI's CanExecute query.
            if (!CanExecute(null))
            {
                return;
            }

            isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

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

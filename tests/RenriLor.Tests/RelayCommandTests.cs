/*
 * Checks that both relay command types, built while a recording synchronization context is
 * current, deliver CanExecuteChanged through that context even when raised from a thread-pool
 * thread, by counting posts and handler calls.
 */
using TelteDor.ViewModels;

namespace RenriLor.Tests;

public class RelayCommandTests
{
    private sealed class RecordingContext : SynchronizationContext
    {
        public int Posted;

        /// <summary>
        /// Runs the callback inline, so the handlers have finished before the pool task completes
        /// and the counts are final when asserted.
        /// </summary>
        public override void Post(SendOrPostCallback callback, object? state)
        {
            Posted++;
            callback(state);
        }
    }

    [Fact]
    public async Task CanExecuteChanged_FromPoolThread_GoesThroughCreatingContext()
    {
        var context = new RecordingContext();
        var previous = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(context);
        var relay = new RelayCommand(_ => { });
        var asyncRelay = new AsyncRelayCommand(() => Task.CompletedTask);
        // Restores the previous context so that only construction sees the recording one.
        SynchronizationContext.SetSynchronizationContext(previous);
        var raised = 0;
        relay.CanExecuteChanged += (_, _) => raised++;
        asyncRelay.CanExecuteChanged += (_, _) => raised++;

        await Task.Run(() =>
        {
            relay.RaiseCanExecuteChanged();
            asyncRelay.RaiseCanExecuteChanged();
        });

        Assert.Equal((2, 2), (context.Posted, raised));
    }
}

using RenriLor.Shared;

namespace RenriLor.Tests;

public class LauncherStateMachineTests
{
    [Fact]
    public void AllowedMove_Changes_RefusedMove_LeavesCurrent()
    {
        var machine = new LauncherStateMachine(LauncherState.Ready);

        machine.TransitionTo(LauncherState.Verifying);
        Assert.Equal(LauncherState.Verifying, machine.Current);

        Assert.False(machine.CanTransitionTo(LauncherState.InGame));
        Assert.Throws<InvalidOperationException>(() => machine.TransitionTo(LauncherState.InGame));
        Assert.Equal(LauncherState.Verifying, machine.Current);
    }
}

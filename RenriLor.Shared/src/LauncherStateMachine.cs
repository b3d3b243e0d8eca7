/*
 * Holds one launcher's current state and lets it move only along a fixed table of permitted steps.
 * Callers can test a step with CanTransitionTo before taking it with TransitionTo, which throws on
 * a refused step and leaves the state unchanged. The table is static and shared by every instance;
 * each instance keeps only its own current state.
 */
using System;
using System.Collections.Generic;

namespace RenriLor.Shared;

public sealed class LauncherStateMachine
{
    /// <summary>
    /// Each key is a current state and its set holds the states reachable in one step. Every state
    /// except Error can move to Error, and Error can only return to Starting or Loading. No state
    /// lists itself, so asking to re-enter the current state is refused.
    /// </summary>
    private static readonly IReadOnlyDictionary<LauncherState, HashSet<LauncherState>> AllowedTransitions = new Dictionary<LauncherState, HashSet<LauncherState>>
    {
        [LauncherState.Starting] = [LauncherState.SelfUpdate, LauncherState.SessionCheck, LauncherState.Error],
        [LauncherState.SelfUpdate] = [LauncherState.SessionCheck, LauncherState.Error],
        [LauncherState.SessionCheck] = [LauncherState.LoginRequired, LauncherState.Loading, LauncherState.Error],
        [LauncherState.LoginRequired] = [LauncherState.Loading, LauncherState.Offline, LauncherState.Error],
        [LauncherState.Loading] = [LauncherState.ClientCheck, LauncherState.Maintenance, LauncherState.Offline, LauncherState.Error],
        [LauncherState.ClientCheck] = [LauncherState.Ready, LauncherState.UpdateRequired, LauncherState.RepairRequired, LauncherState.Error],
        [LauncherState.UpdateRequired] = [LauncherState.Updating, LauncherState.Offline, LauncherState.Error],
        [LauncherState.Updating] = [LauncherState.Verifying, LauncherState.RepairRequired, LauncherState.Error],
        [LauncherState.Verifying] = [LauncherState.Ready, LauncherState.CreatingLaunchSession, LauncherState.RepairRequired, LauncherState.Error],
        [LauncherState.Ready] = [LauncherState.CreatingLaunchSession, LauncherState.Verifying, LauncherState.Maintenance, LauncherState.Offline, LauncherState.Error],
        [LauncherState.CreatingLaunchSession] = [LauncherState.Launching, LauncherState.Ready, LauncherState.Error],
        [LauncherState.Launching] = [LauncherState.AuthHandshake, LauncherState.Ready, LauncherState.Error],
        [LauncherState.AuthHandshake] = [LauncherState.InGame, LauncherState.Ready, LauncherState.Error],
        [LauncherState.InGame] = [LauncherState.ClientCheck, LauncherState.Error],
        [LauncherState.Maintenance] = [LauncherState.Loading, LauncherState.Offline, LauncherState.Error],
        [LauncherState.Offline] = [LauncherState.Loading, LauncherState.Error],
        [LauncherState.RepairRequired] = [LauncherState.Verifying, LauncherState.Updating, LauncherState.Error],
        [LauncherState.Error] = [LauncherState.Starting, LauncherState.Loading]
    };

    /// <summary>
    /// The initial state is not checked, so a machine can begin in any state, including Error.
    /// </summary>
    public LauncherStateMachine(LauncherState initialState = LauncherState.Starting)
    {
        Current = initialState;
    }

    public LauncherState Current { get; private set; }

    /// <summary>
    /// A value with no table entry, such as an integer cast outside the enum, allows no step.
    /// Example: from Ready, InGame gives false, since InGame is reached only from AuthHandshake.
    /// </summary>
    public bool CanTransitionTo(LauncherState next) =>
        AllowedTransitions.TryGetValue(Current, out var allowed) && allowed.Contains(next);

    public void TransitionTo(LauncherState next)
    {
        // The check comes first so that Current keeps its old value when the step is refused.
        if (!CanTransitionTo(next))
        {
            throw new InvalidOperationException($"Invalid launcher state transition: {Current} -> {next}.");
        }

        Current = next;
    }
}

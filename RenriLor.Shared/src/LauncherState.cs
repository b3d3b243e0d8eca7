/*
 * Lists the launcher's possible stages, from startup through updating and launching to in-game,
 * maintenance, offline and error.
 */
namespace RenriLor.Shared;

public enum LauncherState
{
    Starting,
    SelfUpdate,
    SessionCheck,
    LoginRequired,
    Loading,
    ClientCheck,
    UpdateRequired,
    Updating,
    Verifying,
    Ready,
    CreatingLaunchSession,
    Launching,
    AuthHandshake,
    InGame,
    Maintenance,
    Offline,
    RepairRequired,
    Error
}

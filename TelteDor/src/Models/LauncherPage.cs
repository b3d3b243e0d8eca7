namespace TelteDor.Models;

public enum LauncherPage
{
    Home,
    News,
    PatchNotes,
    Status,
    Settings,
    Tools,
    Login
}

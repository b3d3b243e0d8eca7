using System.Windows;
using Forms = System.Windows.Forms;

namespace TelteDor.Services;

/// <summary>
/// Shows a tray icon while the window is hidden; double-clicking it restores the window. Calls may
/// come from pool threads, so they reach the window through its Dispatcher.
/// </summary>
public sealed class TrayService : IDisposable
{
    private Window? window;
    private Forms.NotifyIcon? notifyIcon;

    public void Attach(Window window)
    {
        this.window = window;
        notifyIcon = new Forms.NotifyIcon
        {
            Icon = System.Drawing.SystemIcons.Application,
            Text = "TelteDor",
            Visible = false,
        };
        notifyIcon.DoubleClick += (_, _) => Restore();
    }

    public void HideToTray() => OnWindow(w =>
    {
        w.Hide();
        notifyIcon!.Visible = true;
    });

    public void Restore() => OnWindow(w =>
    {
        notifyIcon!.Visible = false;
        w.Show();
        w.WindowState = WindowState.Normal;
        w.Activate();
    });

    public void Dispose() => notifyIcon?.Dispose();

    private void OnWindow(Action<Window> action)
    {
        var attached = window;
        attached?.Dispatcher.Invoke(() => action(attached));
    }
}

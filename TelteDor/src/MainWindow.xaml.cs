/*
 * Creates the launcher's view model, makes it the DataContext and links it to the tray service: a
 * game start or a minimise hides the window to the tray, and a game end restores it. The tray
 * service is attached at construction and disposed when the window closes. The view model's
 * initialization starts once the window has loaded. A click handler opens the registration page in
 * the default browser and ignores any failure.
 */
using System;
using System.Windows;
using TelteDor.ViewModels;
using TelteDor.Services;

namespace TelteDor
{
    public partial class MainWindow : Window
    {
        private readonly TrayService trayService = new();

        public MainWindow()
        {
            InitializeComponent();

            var viewModel = new MainViewModel();
            viewModel.GameStarted += (_, _) => trayService.HideToTray();
            viewModel.GameEnded += (_, _) => trayService.Restore();
            DataContext = viewModel;
            trayService.Attach(this);
            StateChanged += OnStateChanged;
            Closed += (_, _) => trayService.Dispose();
            Loaded += async (_, _) => await viewModel.InitializeAsync().ConfigureAwait(false);
        }

        private void OnStateChanged(object? sender, EventArgs? e)
        {
            if (WindowState == WindowState.Minimized)
            {
                trayService.HideToTray();
            }
        }

        /// <summary>
        /// PasswordBox.Password cannot be data-bound, so each edit is copied into LoginPassword by
        /// hand.
        /// </summary>
        private void LoginPasswordBox_PasswordChanged(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel vm && sender is System.Windows.Controls.PasswordBox pb)
            {
                vm.LoginPassword = pb.Password;
            }
        }

        private void OnOpenRegisterWebsite(object? sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "https://gameportal.example/register",
                    UseShellExecute = true,
                });
            }
            catch
            {
                // ignore silently
            }
        }
    }
}

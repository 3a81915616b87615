using System.Diagnostics;
using System.Windows;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;

namespace ScreenRecorder.App.Views;

public partial class UpdateWindow : Window
{
    private readonly AvailableUpdate _update;

    public UpdateWindow(AvailableUpdate update)
    {
        InitializeComponent();
        _update = update;
        VersionText.Text = Strings.UpdateAvailable(update.Version.ToString());
        NotesText.Text = update.Notes;
    }

    private async void OnInstallClick(object sender, RoutedEventArgs e)
    {
        // The button is off during the download so that one click starts one installer.
        InstallButton.IsEnabled = false;
        try
        {
            string installer = await UpdateService.DownloadAsync(_update);
            // UseShellExecute lets Windows start the installer with the elevation it asks for.
            _ = Process.Start(new ProcessStartInfo(installer) { UseShellExecute = true });
            DialogResult = true;
        }
        catch (Exception ex)
        {
            // The window stays open so that the person can try again or choose Later.
            ErrorText.Text = Strings.UpdateFailed(ex.Message);
            InstallButton.IsEnabled = true;
        }
    }

    private void OnLaterClick(object sender, RoutedEventArgs e) => DialogResult = false;
}

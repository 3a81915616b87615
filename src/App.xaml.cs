/*
 * Before the base startup runs, loads saved settings, applies their language and theme, then runs
 * the update service's cleanup and starts its check.
 */
using System.Windows;
using ScreenRecorder.App.Services;

namespace ScreenRecorder.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        var settings = new SettingsService().Load();
        LocalizationService.Apply(settings.Language);
        ThemeService.Apply(settings.Theme);
        UpdateService.CleanupLeftovers();
        UpdateService.StartCheck();
        base.OnStartup(e);
    }
}

/*
 * Shows the running assembly's version and opens clicked links in the system's default handler.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using ScreenRecorder.App.Resources;

namespace ScreenRecorder.App.Views;

public partial class AboutWindow : Window
{
    public AboutWindow()
    {
        this.InitializeComponent();
        var version = Assembly.GetExecutingAssembly().GetName().Version;
        // Falls back to 1.0.0 when the assembly has no version.
        this.VersionText.Text = Strings.AboutVersion(version?.ToString() ?? "1.0.0");
    }

    private void OnNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the shell pick the default app for the URI; Handled stops the
        // hyperlink from navigating itself.
        _ = Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => this.Close();
}

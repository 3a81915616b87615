using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using ScreenRecorder.App.Models;

namespace ScreenRecorder.App.Services;

/// <summary>
/// Looks for a newer version in the update feed and downloads its installer into the app's own
/// folder under the temp path.
/// </summary>
public static class UpdateService
{
    private const string DefaultFeedUrl = "https://screenrecorder.example/update.json";

    private static readonly HttpClient Http = new();
    private static readonly string DownloadFolder = Path.Combine(Path.GetTempPath(), "ScreenRecorder.Update");

    /// <summary>The check that StartCheck began; it yields null when there is no update.</summary>
    public static Task<AvailableUpdate?> PendingCheck { get; private set; } = Task.FromResult<AvailableUpdate?>(null);

    public static void StartCheck() => PendingCheck = CheckAsync();

    private static async Task<AvailableUpdate?> CheckAsync()
    {
        // A feed that cannot be reached or read means no update: the app starts all the same.
        try
        {
            var feedUrl = new Uri(Environment.GetEnvironmentVariable("SCREENRECORDER_UPDATE_URL") ?? DefaultFeedUrl);
            var feed = await Http.GetFromJsonAsync<UpdateFeed>(feedUrl);
            // The running version is read as AboutWindow reads it.
            var current = Assembly.GetExecutingAssembly().GetName().Version;
            if (!Version.TryParse(feed?.Version, out var version) || version <= current || feed?.Url == null)
                return null;
            // The installer's address may be relative to the feed.
            return new AvailableUpdate(version, new Uri(feedUrl, feed.Url), feed.Notes);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Downloads the installer and returns the path of the saved file.</summary>
    public static async Task<string> DownloadAsync(AvailableUpdate update)
    {
        Directory.CreateDirectory(DownloadFolder);
        string path = Path.Combine(DownloadFolder, Path.GetFileName(update.DownloadUrl.LocalPath));
        await File.WriteAllBytesAsync(path, await Http.GetByteArrayAsync(update.DownloadUrl));
        return path;
    }

    public static void CleanupLeftovers()
    {
        try
        {
            Directory.Delete(DownloadFolder, recursive: true);
        }
        catch (Exception)
        {
            // The folder may be missing, or an installer that is still running may hold it; it is
            // tried again at the next start.
        }
    }

    private record UpdateFeed(string? Version, string? Url, string? Notes);
}

namespace ScreenRecorder.App.Models;

/// <summary>A newer version announced by the update feed; DownloadUrl is already absolute.</summary>
public record AvailableUpdate(Version Version, Uri DownloadUrl, string? Notes);

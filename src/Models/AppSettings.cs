namespace ScreenRecorder.App.Models;

/// <summary>
/// What the user chose, stored as JSON by SettingsService and read by RecordingService.
/// </summary>
public class AppSettings
{
    public RecordingSourceType SourceType { get; set; }
    public string? SelectedMonitorDeviceName { get; set; }
    public string? SelectedWindowTitle { get; set; }
    public RegionRect? LastRegion { get; set; }
    public bool MicEnabled { get; set; }
    public string? SelectedMicDeviceName { get; set; }
    public bool SystemAudioEnabled { get; set; }
    public string? SelectedSpeakerDeviceName { get; set; }
    public bool CursorEnabled { get; set; } = true;
    public bool ClickHighlightEnabled { get; set; }
    public string OutputFolder { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
    public int VideoBitrateKbps { get; set; } = 8000;
    public int Framerate { get; set; } = 30;
    public AppTheme Theme { get; set; } = AppTheme.System;
    // Null follows the system language.
    public string? Language { get; set; }
}

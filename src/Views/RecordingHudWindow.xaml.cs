using System.Windows;
using System.Windows.Interop;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;
using ScreenRecorderLib;

namespace ScreenRecorder.App.Views;

/// <summary>
/// The small overlay shown while the main window is hidden during a recording.
/// </summary>
public partial class RecordingHudWindow : Window
{
    private readonly RecordingService _service;

    public event EventHandler? StopRequested;

    public RecordingHudWindow(RecordingService service)
    {
        InitializeComponent();
        _service = service;
        _service.StatusChanged += OnStatusChanged;
        Closed += (_, _) => _service.StatusChanged -= OnStatusChanged;
        ShowPauseText();
    }

    /// <summary>The window's handle, created on demand so that it can be kept out of the capture before Show.</summary>
    public nint Handle => new WindowInteropHelper(this).EnsureHandle();

    // The service raises StatusChanged off the UI thread.
    private void OnStatusChanged(object? sender, RecordingStatusChangedEventArgs e) => _ = Dispatcher.BeginInvoke(ShowPauseText);

    private void ShowPauseText() => PauseButton.Content = _service.Status == RecorderStatus.Paused ? Strings.Resume : Strings.Pause;

    private void OnPauseClick(object sender, RoutedEventArgs e)
    {
        if (_service.Status == RecorderStatus.Paused)
            _service.Resume();
        else
            _service.Pause();
    }

    private void OnStopClick(object sender, RoutedEventArgs e) => StopRequested?.Invoke(this, EventArgs.Empty);
}

/*
 * Runs one ScreenRecorderLib recording at a time, building the recorder's options from AppSettings
 * and re-raising the library's status, completion and failure events as this service's own. Start
 * refuses while a recorder exists, picks an unused timestamped .mp4 path, creates the recorder,
 * wires the handlers and begins recording. The completion and failure handlers raise their event
 * and then dispose and clear the recorder, which allows Start again. Pause, Resume and Stop do
 * nothing when no recorder exists.
 */
using System.IO;
using ScreenRecorder.App.Models;
using ScreenRecorderLib;

namespace ScreenRecorder.App.Services;

public class RecordingStatusChangedEventArgs : EventArgs
{
    public RecorderStatus Status { get; init; }
}

public class RecordingCompletedEventArgs : EventArgs
{
    public required string FilePath { get; init; }
}

public class RecordingFailedEventArgs : EventArgs
{
    public required string Error { get; init; }
}

public class RecordingService : IDisposable
{
    /// <summary>
    /// Non-null from Start until the completion or failure handler or Dispose clears it; Start uses
    /// it as the busy flag.
    /// </summary>
    private Recorder? _recorder;

    public event EventHandler<RecordingStatusChangedEventArgs>? StatusChanged;
    public event EventHandler<RecordingCompletedEventArgs>? RecordingCompleted;
    public event EventHandler<RecordingFailedEventArgs>? RecordingFailed;

    /// <summary>
    /// Reports Idle whenever no recorder exists, including after a recording has finished.
    /// </summary>
    public RecorderStatus Status => _recorder?.Status ?? RecorderStatus.Idle;

    public static List<RecordableDisplay> GetDisplays() => Recorder.GetDisplays();

    public static List<RecordableWindow> GetWindows() => Recorder.GetWindows();

    /// <summary>
    /// Microphones are the system's input devices; GetSpeakers lists output devices.
    /// </summary>
    public static List<AudioDevice> GetMicrophones() => Recorder.GetSystemAudioDevices(AudioDeviceSource.InputDevices);

    public static List<AudioDevice> GetSpeakers() => Recorder.GetSystemAudioDevices(AudioDeviceSource.OutputDevices);

    /// <summary>Starts a recording and returns the output file path.</summary>
    public string Start(AppSettings settings, nint? windowHandle = null)
    {
        // A second Start before the first recording ends throws rather than replacing the running
        // recorder.
        if (_recorder != null)
            throw new InvalidOperationException("A recording is already in progress.");

        Directory.CreateDirectory(settings.OutputFolder);
        // Names have one-second resolution, so a counter is added when an earlier recording in the
        // folder already has the name.
        string name = $"Recording_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}";
        string outputPath = Path.Combine(settings.OutputFolder, $"{name}.mp4");
        // If name.mp4 exists, name_2.mp4 is tried, then name_3.mp4, and so on until a free path is
        // found.
        for (int i = 2; File.Exists(outputPath); i++)
            outputPath = Path.Combine(settings.OutputFolder, $"{name}_{i}.mp4");

        RecorderOptions options = BuildOptions(settings, windowHandle);
        _recorder = Recorder.CreateRecorder(options);
        // The library's sender is replaced with this service, and only the status is passed on.
        _recorder.OnStatusChanged += (_, e) => StatusChanged?.Invoke(this, new RecordingStatusChangedEventArgs { Status = e.Status });
        // The finally block disposes the recorder even if a subscriber throws, so Start can run
        // again afterwards.
        _recorder.OnRecordingComplete += (_, e) =>
        {
            try
            {
                RecordingCompleted?.Invoke(this, new RecordingCompletedEventArgs { FilePath = e.FilePath });
            }
            finally
            {
                DisposeRecorder();
            }
        };
        _recorder.OnRecordingFailed += (_, e) =>
        {
            try
            {
                RecordingFailed?.Invoke(this, new RecordingFailedEventArgs { Error = e.Error });
            }
            finally
            {
                DisposeRecorder();
            }
        };

        // The returned path is the one requested; subscribers to RecordingCompleted receive the
        // path the library reports.
        _recorder.Record(outputPath);
        return outputPath;
    }

    /// <summary>
    /// Marks the window so the library leaves it out of captured frames.
    /// </summary>
    public void ExcludeWindowFromCapture(nint hwnd) => Recorder.SetExcludeFromCapture(hwnd, true);

    public void Pause() => _recorder?.Pause();

    public void Resume() => _recorder?.Resume();

    public void Stop() => _recorder?.Stop();

    private static RecorderOptions BuildOptions(AppSettings settings, nint? windowHandle)
    {
        // Each typed case needs its data, or it falls through to the main monitor. For example,
        // Window with no handle, or Region with no saved LastRegion, records the whole main
        // monitor. Region captures only the saved rectangle on the monitor stored with it.
        RecordingSourceBase source = settings.SourceType switch
        {
            RecordingSourceType.Window when windowHandle is not null =>
                new WindowRecordingSource(windowHandle.Value)
                {
                    IsCursorCaptureEnabled = settings.CursorEnabled
                },
            RecordingSourceType.Monitor when settings.SelectedMonitorDeviceName is not null =>
                new DisplayRecordingSource(settings.SelectedMonitorDeviceName)
                {
                    IsCursorCaptureEnabled = settings.CursorEnabled
                },
            RecordingSourceType.Region when settings.LastRegion is { } region =>
                new DisplayRecordingSource(region.MonitorDeviceName)
                {
                    IsCursorCaptureEnabled = settings.CursorEnabled,
                    SourceRect = new ScreenRect(region.X, region.Y, region.Width, region.Height)
                },
            _ => new DisplayRecordingSource(DisplayRecordingSource.MainMonitor.DeviceName)
                {
                    IsCursorCaptureEnabled = settings.CursorEnabled
                }
        };

        // Bitrate is converted from kbps to bps, so 8000 becomes 8,000,000. Audio is on if either
        // source is on, and a device name is passed only for a source that is enabled. Clicks are
        // highlighted in yellow with a radius of 20 when ClickHighlightEnabled is set.
        return new RecorderOptions
        {
            SourceOptions = new SourceOptions
            {
                RecordingSources = { source }
            },
            OutputOptions = new OutputOptions
            {
                RecorderMode = RecorderMode.Video,
                Stretch = StretchMode.Uniform
            },
            VideoEncoderOptions = new VideoEncoderOptions
            {
                Bitrate = settings.VideoBitrateKbps * 1000,
                Framerate = settings.Framerate,
                IsFixedFramerate = true,
                IsHardwareEncodingEnabled = true,
                IsMp4FastStartEnabled = true,
                Encoder = new H264VideoEncoder
                {
                    BitrateMode = H264BitrateControlMode.CBR,
                    EncoderProfile = H264Profile.Main
                }
            },
            AudioOptions = new AudioOptions
            {
                IsAudioEnabled = settings.MicEnabled || settings.SystemAudioEnabled,
                IsInputDeviceEnabled = settings.MicEnabled,
                IsOutputDeviceEnabled = settings.SystemAudioEnabled,
                AudioInputDevice = settings.MicEnabled ? settings.SelectedMicDeviceName : null,
                AudioOutputDevice = settings.SystemAudioEnabled ? settings.SelectedSpeakerDeviceName : null,
                Bitrate = AudioBitrate.bitrate_128kbps,
                Channels = AudioChannels.Stereo
            },
            MouseOptions = new MouseOptions
            {
                IsMousePointerEnabled = settings.CursorEnabled,
                IsMouseClicksDetected = settings.ClickHighlightEnabled,
                MouseClickDetectionRadius = 20,
                MouseLeftClickDetectionColor = "#FFFF00"
            }
        };
    }

    /// <summary>
    /// The field is cleared before Dispose, so Status reports Idle at once and a repeated call
    /// finds nothing to dispose.
    /// </summary>
    private void DisposeRecorder()
    {
        var recorder = _recorder;
        _recorder = null;
        recorder?.Dispose();
    }

    public void Dispose() => DisposeRecorder();
}

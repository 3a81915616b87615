// Stand-in for the Recorder of the ScreenRecorderLib package (Windows-only, served by no registry
// here), written from ScreenRecorder's calls. It hands capture to an ffmpeg process: gdigrab of the
// desktop on Windows, x11grab of the X display elsewhere, H.264 in MP4. Audio devices are stand-ins
// recorded as silence (anullsrc). Pause and Resume only change Status: ffmpeg is not suspended.
// Click highlighting, hardware encoding, stretching and SetExcludeFromCapture have no effect.
using System.Diagnostics;
using System.Globalization;

namespace ScreenRecorderLib;

public class RecordingStatusEventArgs(RecorderStatus status) : EventArgs
{
    public RecorderStatus Status { get; } = status;
}

public class RecordingCompleteEventArgs(string filePath) : EventArgs
{
    public string FilePath { get; } = filePath;
}

public class RecordingErrorEventArgs(string error) : EventArgs
{
    public string Error { get; } = error;
}

public class Recorder : IDisposable
{
    private readonly RecorderOptions _options;
    private Process? _ffmpeg;
    private string _filePath = "";
    private string? _lastError;
    private bool _stopRequested;
    private bool _disposed;

    public RecorderStatus Status { get; private set; } = RecorderStatus.Idle;

    public event EventHandler<RecordingStatusEventArgs>? OnStatusChanged;
    public event EventHandler<RecordingCompleteEventArgs>? OnRecordingComplete;
    public event EventHandler<RecordingErrorEventArgs>? OnRecordingFailed;

    private Recorder(RecorderOptions options) => _options = options;

    public static Recorder CreateRecorder(RecorderOptions options) => new(options);

    public static List<RecordableDisplay> GetDisplays() =>
        [new RecordableDisplay(DisplayRecordingSource.MainMonitor.DeviceName, "Main display")];

    // A process's main window is only known on Windows; elsewhere the list is empty.
    public static List<RecordableWindow> GetWindows() => Process.GetProcesses()
        .Where(p => p.MainWindowHandle != nint.Zero && p.MainWindowTitle.Length > 0)
        .Select(p => new RecordableWindow(p.MainWindowHandle, p.MainWindowTitle))
        .ToList();

    public static List<AudioDevice> GetSystemAudioDevices(AudioDeviceSource source) => source == AudioDeviceSource.InputDevices
        ? [new AudioDevice("silence-input", "Microphone (silence)")]
        : [new AudioDevice("silence-output", "System audio (silence)")];

    public static void SetExcludeFromCapture(nint hwnd, bool exclude)
    {
    }

    public void Record(string filePath)
    {
        _filePath = filePath;
        var info = new ProcessStartInfo("ffmpeg")
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardError = true
        };
        foreach (string argument in BuildArguments(filePath))
            info.ArgumentList.Add(argument);

        var ffmpeg = new Process { StartInfo = info };
        ffmpeg.ErrorDataReceived += (_, e) =>
        {
            if (!string.IsNullOrWhiteSpace(e.Data))
                _lastError = e.Data;
        };
        try
        {
            _ = ffmpeg.Start();
        }
        catch (Exception ex)
        {
            // Like the library, a recorder that cannot start reports it through its event.
            _ = Task.Run(() => OnRecordingFailed?.Invoke(this, new RecordingErrorEventArgs(ex.Message)));
            return;
        }
        _ffmpeg = ffmpeg;
        ffmpeg.BeginErrorReadLine();
        SetStatus(RecorderStatus.Recording);
        // The outcome is reported off the calling thread once ffmpeg has exited and its error output
        // is read to the end.
        _ = Task.Run(() =>
        {
            ffmpeg.WaitForExit();
            Finish(ffmpeg.ExitCode);
        });
    }

    public void Pause() => SetStatus(RecorderStatus.Paused);

    public void Resume() => SetStatus(RecorderStatus.Recording);

    /// <summary>Asks ffmpeg to finish the file; the outcome arrives through the events.</summary>
    public void Stop()
    {
        if (_ffmpeg == null || _stopRequested)
            return;
        _stopRequested = true;
        _ffmpeg.StandardInput.Write('q');
        _ffmpeg.StandardInput.Flush();
    }

    private void Finish(int exitCode)
    {
        Status = RecorderStatus.Idle;
        if (_disposed)
            return;
        // ffmpeg ending before Stop means the source could not be captured.
        if (_stopRequested && File.Exists(_filePath) && new FileInfo(_filePath).Length > 0)
            OnRecordingComplete?.Invoke(this, new RecordingCompleteEventArgs(_filePath));
        else
            OnRecordingFailed?.Invoke(this, new RecordingErrorEventArgs(_lastError ?? $"ffmpeg exited with code {exitCode}."));
    }

    private void SetStatus(RecorderStatus status)
    {
        Status = status;
        OnStatusChanged?.Invoke(this, new RecordingStatusEventArgs(status));
    }

    private List<string> BuildArguments(string filePath)
    {
        bool windows = OperatingSystem.IsWindows();
        VideoEncoderOptions video = _options.VideoEncoderOptions;
        AudioOptions audio = _options.AudioOptions;
        var args = new List<string>
        {
            "-y", "-f", windows ? "gdigrab" : "x11grab",
            "-framerate", video.Framerate.ToString(CultureInfo.InvariantCulture),
            "-draw_mouse", _options.MouseOptions.IsMousePointerEnabled ? "1" : "0"
        };

        string input = DisplayRecordingSource.MainMonitor.DeviceName;
        switch (_options.SourceOptions.RecordingSources[0])
        {
            case WindowRecordingSource window when windows:
                input = $"hwnd={window.Handle}";
                break;
            case WindowRecordingSource window:
                args.AddRange(["-window_id", window.Handle.ToString(CultureInfo.InvariantCulture)]);
                break;
            case DisplayRecordingSource display:
                if (!windows)
                    input = display.DeviceName;
                if (display.SourceRect is { } rect)
                {
                    args.AddRange(["-video_size", $"{rect.Width}x{rect.Height}"]);
                    if (windows)
                        args.AddRange(["-offset_x", $"{rect.Left}", "-offset_y", $"{rect.Top}"]);
                    else
                        input += $"+{rect.Left},{rect.Top}";
                }
                break;
        }
        args.AddRange(["-i", input]);

        if (audio.IsAudioEnabled)
            args.AddRange(["-f", "lavfi", "-i", "anullsrc=sample_rate=48000"]);
        args.AddRange(["-c:v", "libx264", "-pix_fmt", "yuv420p", "-b:v", video.Bitrate.ToString(CultureInfo.InvariantCulture)]);
        if (audio.IsAudioEnabled)
            args.AddRange(["-c:a", "aac", "-b:a", $"{(int)audio.Bitrate}k", "-ac", $"{(int)audio.Channels}"]);
        if (video.IsMp4FastStartEnabled)
            args.AddRange(["-movflags", "+faststart"]);
        args.Add(filePath);
        return args;
    }

    public void Dispose()
    {
        _disposed = true;
        if (_ffmpeg is { HasExited: false })
            _ffmpeg.Kill();
    }
}

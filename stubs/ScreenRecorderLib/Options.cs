// Stand-in for the options and device types of the ScreenRecorderLib package (Windows-only, served by
// no registry here). It holds only the members that ScreenRecorder calls; Recorder.cs says what of
// them the ffmpeg capture honours.
namespace ScreenRecorderLib;

public enum RecorderStatus { Idle, Recording, Paused }

public enum AudioDeviceSource { InputDevices, OutputDevices }

public enum RecorderMode { Video }

public enum StretchMode { Uniform }

public enum H264BitrateControlMode { CBR }

public enum H264Profile { Main }

// The values are what ffmpeg is given: kilobits per second and the channel count.
public enum AudioBitrate { bitrate_128kbps = 128 }

public enum AudioChannels { Stereo = 2 }

public record ScreenRect(int Left, int Top, int Width, int Height);

public record RecordableDisplay(string DeviceName, string FriendlyName);

public record RecordableWindow(nint Handle, string Title);

public record AudioDevice(string DeviceName, string FriendlyName);

public abstract class RecordingSourceBase
{
    public bool IsCursorCaptureEnabled { get; set; }
}

public class DisplayRecordingSource(string deviceName) : RecordingSourceBase
{
    // ffmpeg grabs one display: the desktop on Windows, the X display named in DISPLAY elsewhere.
    public static DisplayRecordingSource MainMonitor =>
        new(OperatingSystem.IsWindows() ? "desktop" : Environment.GetEnvironmentVariable("DISPLAY") ?? ":0");

    public string DeviceName { get; } = deviceName;
    public ScreenRect? SourceRect { get; set; }
}

public class WindowRecordingSource(nint handle) : RecordingSourceBase
{
    public nint Handle { get; } = handle;
}

public class SourceOptions
{
    public List<RecordingSourceBase> RecordingSources { get; } = new();
}

public class OutputOptions
{
    public RecorderMode RecorderMode { get; set; }
    public StretchMode Stretch { get; set; }
}

public class H264VideoEncoder
{
    public H264BitrateControlMode BitrateMode { get; set; }
    public H264Profile EncoderProfile { get; set; }
}

public class VideoEncoderOptions
{
    public int Bitrate { get; set; }
    public int Framerate { get; set; }
    public bool IsFixedFramerate { get; set; }
    public bool IsHardwareEncodingEnabled { get; set; }
    public bool IsMp4FastStartEnabled { get; set; }
    public H264VideoEncoder? Encoder { get; set; }
}

public class AudioOptions
{
    public bool IsAudioEnabled { get; set; }
    public bool IsInputDeviceEnabled { get; set; }
    public bool IsOutputDeviceEnabled { get; set; }
    public string? AudioInputDevice { get; set; }
    public string? AudioOutputDevice { get; set; }
    public AudioBitrate Bitrate { get; set; }
    public AudioChannels Channels { get; set; }
}

public class MouseOptions
{
    public bool IsMousePointerEnabled { get; set; }
    public bool IsMouseClicksDetected { get; set; }
    public int MouseClickDetectionRadius { get; set; }
    public string? MouseLeftClickDetectionColor { get; set; }
}

public class RecorderOptions
{
    public SourceOptions SourceOptions { get; set; } = new();
    public OutputOptions OutputOptions { get; set; } = new();
    public VideoEncoderOptions VideoEncoderOptions { get; set; } = new();
    public AudioOptions AudioOptions { get; set; } = new();
    public MouseOptions MouseOptions { get; set; } = new();
}

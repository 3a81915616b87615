/*
 * Runs FfmpegService against a real ffmpeg found on the PATH. One short generated clip, made once
 * and shared, serves for duration reading, both trim modes and an unreadable input. Each test
 * instance gets its own output folder from TestSetup.
 */
using System.Diagnostics;
using ScreenRecorder.App.Services;
using Xunit;

namespace ScreenRecorder.App.Tests;

public class FfmpegServiceTests
{
    /// <summary>
    /// The field is static, so Lazy makes the clip once for all tests in this class.
    /// </summary>
    private static readonly Lazy<string> Video = new(MakeVideo);
    private readonly FfmpegService _service = new();
    private readonly string _folder = TestSetup.NewFolder();

    /// <summary>Four seconds of ffmpeg's test pattern with a keyframe every second.</summary>
    private static string MakeVideo()
    {
        string path = Path.Combine(TestSetup.NewFolder(), "source.mp4");
        using var ffmpeg = Process.Start("ffmpeg", ["-loglevel", "error", "-f", "lavfi", "-i", "testsrc=duration=4:size=160x120:rate=25",
            "-c:v", "libx264", "-g", "25", "-pix_fmt", "yuv420p", path])!;
        ffmpeg.WaitForExit();
        return path;
    }

    [Fact]
    public async Task ReadsTheDuration()
    {
        Assert.Equal(4.0, (await _service.GetDurationAsync(Video.Value)).TotalSeconds, 0.1);
    }

    [Theory]
    [InlineData(false, 0.6)]
    [InlineData(true, 0.1)]
    public async Task TrimWritesTheRequestedSection(bool precise, double tolerance)
    {
        string output = Path.Combine(_folder, "trimmed.mp4");

        Assert.True(await _service.TrimAsync(Video.Value, output, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), precise));

        // The fast copy cuts at keyframes, so its length is only near the request.
        Assert.Equal(2.0, (await _service.GetDurationAsync(output)).TotalSeconds, tolerance);
    }

    [Fact]
    public async Task AnInputThatFfmpegCannotReadGivesFalse()
    {
        string input = Path.Combine(_folder, "text.mp4");
        File.WriteAllText(input, "not a video");

        // An unreadable file must come back as false, not as an exception.
        Assert.False(await _service.TrimAsync(input, Path.Combine(_folder, "out.mp4"), TimeSpan.Zero, TimeSpan.FromSeconds(1), precise: false));
    }
}

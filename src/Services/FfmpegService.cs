/*
 * Finds a folder holding ffmpeg.exe, registers it process-wide with FFMpegCore, then uses it to
 * read media durations and cut clips. The constructor runs TryConfigure, which tries the given
 * folder and otherwise scans PATH; IsAvailable and BinaryFolder record the outcome. TrimAsync
 * calls RunTrimAsync up to twice on the same output path: a stream-copy pass unless a precise cut
 * is asked for, then a re-encode if that pass reported failure or left no non-empty file.
 */
using System.IO;
using FFMpegCore;
using FFMpegCore.Arguments;
using FFMpegCore.Enums;

namespace ScreenRecorder.App.Services;

public class FfmpegService
{
    public bool IsAvailable { get; private set; }
    public string? BinaryFolder { get; private set; }

    public FfmpegService(string? preferredFolder = null)
    {
        TryConfigure(preferredFolder);
    }

    /// <summary>Configures ffmpeg from the given folder or falls back to PATH. Returns whether ffmpeg is available.</summary>
    public bool TryConfigure(string? folder)
    {
        // The folder counts only if ffmpeg.exe sits directly in it; otherwise PATH is searched,
        // even when a folder was passed.
        string? resolved = folder != null && File.Exists(Path.Combine(folder, "ffmpeg.exe"))
            ? folder
            : FindOnPath();

        if (resolved == null)
        {
            IsAvailable = false;
            return false;
        }

        // GlobalFFOptions is shared by every FFMpegCore call in the process, including the FFProbe
        // call in GetDurationAsync.
        GlobalFFOptions.Configure(new FFOptions { BinaryFolder = resolved });
        BinaryFolder = resolved;
        IsAvailable = true;
        return true;
    }

    private static string? FindOnPath()
    {
        string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        // Entries are checked in PATH order, so the first folder containing ffmpeg.exe wins.
        foreach (string dir in path.Split(Path.PathSeparator))
        {
            string candidate = Path.Combine(dir.Trim(), "ffmpeg.exe");
            if (File.Exists(candidate))
                return Path.GetDirectoryName(candidate);
        }

        return null;
    }

    public async Task<TimeSpan> GetDurationAsync(string filePath)
    {
        // There is no try/catch here, so any exception from probing reaches the caller, unlike
        // trimming.
        IMediaAnalysis info = await FFProbe.AnalyseAsync(filePath);
        return info.Duration;
    }

    /// <summary>
    /// Trims the section between start and end. Unless a precise cut is requested, tries a fast
    /// stream copy first; if that fails or yields an empty file, falls back to a re-encode.
    /// </summary>
    public async Task<bool> TrimAsync(string inputPath, string outputPath, TimeSpan start, TimeSpan end, bool precise, Action<double>? onProgress = null)
    {
        // Short-circuiting sets the order: the copy runs only when precise is false, and the size
        // check only after the copy reports success. If the copy succeeds but writes a 0-byte
        // file, the re-encode below overwrites it.
        if (!precise && await RunTrimAsync(inputPath, outputPath, start, end, losslessCopy: true, onProgress) && IsPlayableOutput(outputPath))
            return true;

        return await RunTrimAsync(inputPath, outputPath, start, end, losslessCopy: false, onProgress);
    }

    private static async Task<bool> RunTrimAsync(
        string inputPath,
        string outputPath,
        TimeSpan start,
        TimeSpan end,
        bool losslessCopy,
        Action<double>? onProgress)
    {
        // For example, start 00:10 and end 00:25 give a 15-second clip; this value also sets the
        // total for progress.
        TimeSpan duration = end - start;
        FFMpegArgumentProcessor processor = FFMpegArguments
            .FromFileInput(inputPath, verifyExists: true, options => options.Seek(start))
            .OutputToFile(outputPath, overwrite: true, options =>
            {
                options.WithDuration(duration);
                if (losslessCopy)
                {
                    options.WithCopyCodec();
                }
                else
                {
                    // The fallback re-encodes to H.264 at CRF 18 with the veryfast preset and AAC
                    // audio.
                    options.WithVideoCodec(VideoCodec.LibX264)
                        .WithConstantRateFactor(18)
                        .WithSpeedPreset(Speed.VeryFast)
                        .WithAudioCodec(AudioCodec.Aac);
                }
            });

        if (onProgress != null)
            processor = processor.NotifyOnProgress(percent => onProgress(percent), duration);

        // Any exception is turned into false so TrimAsync can fall back to the re-encode.
        try
        {
            return await processor.ProcessAsynchronously();
        }
        catch (Exception)
        {
            return false;
        }
    }

    private static bool IsPlayableOutput(string path)
    {
        try
        {
            // Only existence and a non-zero length are checked, not whether the file decodes.
            return File.Exists(path) && new FileInfo(path).Length > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }
}

/*
 * Lets the user cut a section out of a recorded video and save it as a new MP4 through
 * FfmpegService. On load it checks that ffmpeg is available and reads the video's duration. It
 * then fills the start and end boxes with the full span, and only after that does it enable
 * export. Export checks the typed range against that duration and asks for a target file. It then
 * runs the trim, shows progress in a bar and reports success or failure in the message text.
 */
using System.Globalization;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;

namespace ScreenRecorder.App.Views;

public partial class TrimExportWindow : Window
{
    /// <summary>
    /// The same format is used for display and for parsing. For example, 90.5 seconds shows as
    /// 00:01:30.500.
    /// </summary>
    private const string TimeFormat = @"hh\:mm\:ss\.fff";

    private readonly string _path;
    private readonly FfmpegService _ffmpeg = new();
    /// <summary>
    /// Upper bound for the end time checked in OnExportClick.
    /// </summary>
    private TimeSpan _duration;

    public TrimExportWindow(string path)
    {
        InitializeComponent();
        _path = path;
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Export stays off until ffmpeg is found and the duration is known.
        if (!_ffmpeg.IsAvailable)
        {
            MessageText.Text = Strings.FfmpegNotFound;
            return;
        }

        try
        {
            _duration = await _ffmpeg.GetDurationAsync(_path);
        }
        catch (Exception ex)
        {
            // The exception message is shown as it is, and export stays unavailable.
            MessageText.Text = ex.Message;
            return;
        }
        StartBox.Text = TimeSpan.Zero.ToString(TimeFormat, CultureInfo.InvariantCulture);
        EndBox.Text = _duration.ToString(TimeFormat, CultureInfo.InvariantCulture);
        ExportButton.IsEnabled = true;
    }

    private async void OnExportClick(object sender, RoutedEventArgs e)
    {
        // The times are read in the invariant format they are shown in.
        if (!TimeSpan.TryParse(StartBox.Text, CultureInfo.InvariantCulture, out var start)
            || !TimeSpan.TryParse(EndBox.Text, CultureInfo.InvariantCulture, out var end)
            || end <= start
            || end > _duration)
        {
            MessageText.Text = Strings.InvalidTrimRange;
            return;
        }

        var dialog = new SaveFileDialog
        {
            InitialDirectory = Path.GetDirectoryName(_path),
            FileName = $"{Path.GetFileNameWithoutExtension(_path)}_trimmed.mp4",
            DefaultExt = ".mp4",
            Filter = "MP4|*.mp4"
        };
        if (dialog.ShowDialog(this) != true)
            return;

        // The button stays off during the trim so a second export cannot start while one runs. It
        // is turned back on after either outcome.
        ExportButton.IsEnabled = false;
        MessageText.Text = string.Empty;
        // Progress is reported on ffmpeg's output thread, hence the dispatcher.
        bool exported = await _ffmpeg.TrimAsync(_path, dialog.FileName, start, end, PreciseBox.IsChecked == true,
            percent => _ = Dispatcher.BeginInvoke(() => ExportProgress.Value = percent));
        // TrimAsync gives only a bool, so only a fixed success or failure text can be shown here.
        MessageText.Text = exported ? Strings.TrimSucceeded : Strings.TrimFailed;
        ExportButton.IsEnabled = true;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Close();
}

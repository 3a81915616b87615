/*
 * Drives MainViewModel with a real RecordingService and a settings file on disk. The tests cover a
 * short region recording, a failed start, when the start command is allowed and settings kept
 * between runs. The service's completion and failure events are caught in TaskCompletionSources,
 * and the test then hands their values to the view model's OnRecordingCompleted and
 * OnRecordingFailed.
 */
using FFMpegCore;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;
using ScreenRecorder.App.ViewModels;
using ScreenRecorderLib;
using Xunit;

namespace ScreenRecorder.App.Tests;

public class MainViewModelTests
{
    private readonly RecordingService _service = new();
    private readonly string _outputFolder = TestSetup.NewFolder();

    /// <summary>
    /// The settings are saved first and a new SettingsService is built, so the view model reads
    /// them back from disk rather than from the object passed in.
    /// </summary>
    private MainViewModel CreateViewModel(AppSettings settings)
    {
        settings.OutputFolder = _outputFolder;
        new SettingsService().Save(settings);
        return new MainViewModel(_service, new SettingsService());
    }

    [Fact]
    public async Task RecordsTheRegionAndReportsTheSavedFile()
    {
        var viewModel = CreateViewModel(new AppSettings
        {
            SourceType = RecordingSourceType.Region,
            LastRegion = new RegionRect(0, 0, 320, 240, DisplayRecordingSource.MainMonitor.DeviceName)
        });
        var completed = new TaskCompletionSource<string>();
        // Subscribed before starting, so a quick completion cannot be missed; TrySetResult ignores
        // any later event.
        _service.RecordingCompleted += (_, e) => completed.TrySetResult(e.FilePath);

        // The start button follows CanExecuteChanged, so it must be raised once recording begins.
        bool startReevaluated = false;
        viewModel.StartRecordingCommand.CanExecuteChanged += (_, _) => startReevaluated = true;

        viewModel.StartRecordingCommand.Execute(null);
        Assert.True(viewModel.IsRecording);
        Assert.Equal(Strings.RecordingInProgress, viewModel.StatusText);
        Assert.True(startReevaluated);
        // About 1.5 seconds of capture gives the file some frames before stopping.
        await Task.Delay(1500);
        viewModel.StopRecording();
        // The 30-second limit fails the test instead of hanging if the event never fires.
        string path = await completed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        viewModel.OnRecordingCompleted(path);

        Assert.Equal(path, viewModel.LastRecordingPath);
        Assert.True(viewModel.HasLastRecording);
        var video = (await FFProbe.AnalyseAsync(path)).PrimaryVideoStream!;
        Assert.Equal((320, 240), (video.Width, video.Height));
    }

    [Fact]
    public async Task AMonitorThatCannotBeOpenedIsReportedAsFailed()
    {
        var viewModel = CreateViewModel(new AppSettings());
        var failed = new TaskCompletionSource<string>();
        _service.RecordingFailed += (_, e) => failed.TrySetResult(e.Error);
        // A monitor that went away after the list was read.
        viewModel.SelectedMonitor = new RecordableDisplay(":4242", "Gone");

        // The failure arrives later through RecordingFailed, not as an exception from Execute.
        viewModel.StartRecordingCommand.Execute(null);
        string error = await failed.Task.WaitAsync(TimeSpan.FromSeconds(30));
        viewModel.OnRecordingFailed(error);

        Assert.False(viewModel.IsRecording);
        Assert.Equal(Strings.RecordingError(error), viewModel.StatusText);
        // After a failure the start command must be usable again with no other reset.
        Assert.True(viewModel.StartRecordingCommand.CanExecute(null));
    }

    [Fact]
    public void StartNeedsWhatTheSourceAndAudioNeedAndNoRecordingUnderWay()
    {
        var viewModel = CreateViewModel(new AppSettings());
        // Default settings are enough to start.
        Assert.True(viewModel.StartRecordingCommand.CanExecute(null));

        // No window is listed here, and no region has been selected.
        viewModel.SourceType = RecordingSourceType.Window;
        Assert.False(viewModel.StartRecordingCommand.CanExecute(null));
        viewModel.SourceType = RecordingSourceType.Region;
        Assert.False(viewModel.StartRecordingCommand.CanExecute(null));

        viewModel.SourceType = RecordingSourceType.Monitor;
        viewModel.MicEnabled = true;
        viewModel.SelectedMicrophone = null;
        Assert.False(viewModel.StartRecordingCommand.CanExecute(null));

        viewModel.MicEnabled = false;
        // IsRecording alone blocks starting, even with every other need met.
        viewModel.IsRecording = true;
        Assert.False(viewModel.StartRecordingCommand.CanExecute(null));
    }

    [Fact]
    public void ChoicesAreKeptBetweenRunsAndAMalformedFileGivesTheDefaults()
    {
        var viewModel = CreateViewModel(new AppSettings());
        var region = new RegionRect(10, 20, 300, 200, "screen");
        viewModel.SelectedRegion = region;
        viewModel.SourceType = RecordingSourceType.Region;
        viewModel.SystemAudioEnabled = true;
        viewModel.CursorEnabled = false;
        // Choices reach the file only through PersistSettings, and the second view model reads
        // them back.
        viewModel.PersistSettings();

        var again = new MainViewModel(_service, new SettingsService());
        Assert.Equal((RecordingSourceType.Region, region, true, false, _outputFolder),
            (again.SourceType, again.SelectedRegion, again.SystemAudioEnabled, again.CursorEnabled, again.OutputFolder));

        // The test expects SettingsService to read this file. Broken JSON there must give the next
        // view model the defaults rather than an exception.
        string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScreenRecorder", "settings.json");
        File.WriteAllText(settingsFile, "{ not json");
        var defaults = new MainViewModel(_service, new SettingsService());
        Assert.Equal((RecordingSourceType.Monitor, false, true), (defaults.SourceType, defaults.SystemAudioEnabled, defaults.CursorEnabled));
    }
}

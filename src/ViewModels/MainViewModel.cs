/*
 * Backs the recorder's main window: it loads the saved settings once, fills the monitor, window,
 * microphone and speaker lists, and exposes the choices as bindable properties and commands. Every
 * choice is copied into the one shared settings object, which is saved when recording starts and
 * whenever language or theme changes. Starting a recording hands those settings to the recording
 * service; the view model stays in the recording state until OnRecordingCompleted or
 * OnRecordingFailed is called. Change hooks on each input that CanStartRecording reads keep the
 * start command's enabled state current.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;
using ScreenRecorderLib;

namespace ScreenRecorder.App.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private readonly RecordingService _recordingService;
    private readonly SettingsService _settingsService;
    /// <summary>
    /// Loaded once in the constructor and mutated in place by ApplyToSettings, so every save writes
    /// this same instance.
    /// </summary>
    private readonly AppSettings _settings;

    public ObservableCollection<RecordableDisplay> Monitors { get; } = new();
    public ObservableCollection<RecordableWindow> Windows { get; } = new();
    public ObservableCollection<AudioDevice> Microphones { get; } = new();
    public ObservableCollection<AudioDevice> Speakers { get; } = new();

    /// <summary>
    /// Every value of the enum, for binding the source type picker.
    /// </summary>
    public Array SourceTypes { get; } = Enum.GetValues(typeof(RecordingSourceType));

    [ObservableProperty]
    private RecordingSourceType _sourceType;

    [ObservableProperty]
    private RecordableDisplay? _selectedMonitor;

    [ObservableProperty]
    private RecordableWindow? _selectedWindow;

    [ObservableProperty]
    private AudioDevice? _selectedMicrophone;

    [ObservableProperty]
    private AudioDevice? _selectedSpeaker;

    [ObservableProperty]
    private bool _micEnabled;

    [ObservableProperty]
    private bool _systemAudioEnabled;

    [ObservableProperty]
    private bool _cursorEnabled;

    [ObservableProperty]
    private bool _clickHighlightEnabled;

    [ObservableProperty]
    private RegionRect? _selectedRegion;

    [ObservableProperty]
    private string _regionSummary = Strings.RegionNotSelected;

    [ObservableProperty]
    private string _outputFolder;

    [ObservableProperty]
    private bool _isRecording;

    [ObservableProperty]
    private string _statusText = Strings.ReadyToRecord;

    [ObservableProperty]
    private string? _lastRecordingPath;

    [ObservableProperty]
    private bool _hasLastRecording;

    public IReadOnlyList<LanguageOption> Languages { get; } = LocalizationService.GetLanguages();

    [ObservableProperty]
    private LanguageOption _selectedLanguage;

    public IReadOnlyList<ThemeOption> Themes { get; } = ThemeService.GetThemes();

    [ObservableProperty]
    private ThemeOption _selectedTheme;

    public event EventHandler? RecordingStarted;
    public event EventHandler? RecordingStoppedOrFailed;
    public event EventHandler? LanguageChanged;

    public MainViewModel(RecordingService recordingService, SettingsService settingsService)
    {
        _recordingService = recordingService;
        _settingsService = settingsService;
        _settings = _settingsService.Load();

        // Backing fields are set directly so the generated change hooks do not run during
        // construction; otherwise the language and theme hooks would save settings and apply
        // localization and theme before setup finishes.
        _sourceType = _settings.SourceType;
        _micEnabled = _settings.MicEnabled;
        _systemAudioEnabled = _settings.SystemAudioEnabled;
        _cursorEnabled = _settings.CursorEnabled;
        _clickHighlightEnabled = _settings.ClickHighlightEnabled;
        _selectedRegion = _settings.LastRegion;
        _outputFolder = _settings.OutputFolder;
        // An unknown saved code falls back to the first entry, so both option lists must hold at
        // least one item.
        _selectedLanguage = Languages.FirstOrDefault(l => l.Code == _settings.Language) ?? Languages[0];
        _selectedTheme = Themes.FirstOrDefault(t => t.Theme == _settings.Theme) ?? Themes[0];

        if (_selectedRegion != null)
        {
            _regionSummary = FormatRegion(_selectedRegion);
        }

        // Selections are still null here, so each device list restores its saved device name or
        // falls back to its first entry.
        RefreshDevices();
    }

    [RelayCommand]
    private void RefreshDevices()
    {
        // The current choices are read before the lists are cleared, because clearing a bound list
        // empties its selection. A choice whose device is still listed is kept; otherwise the saved
        // device name is restored, else the first entry, or null when the list is empty.
        string? monitorName = SelectedMonitor?.DeviceName;
        string? micName = SelectedMicrophone?.DeviceName;
        string? speakerName = SelectedSpeaker?.DeviceName;

        Monitors.Clear();
        foreach (var monitor in RecordingService.GetDisplays())
            Monitors.Add(monitor);

        SelectedMonitor = FindByDeviceName(Monitors, monitorName) ?? FindByDeviceName(Monitors, _settings.SelectedMonitorDeviceName) ?? Monitors.FirstOrDefault();

        Windows.Clear();
        foreach (var window in RecordingService.GetWindows())
            Windows.Add(window);

        Microphones.Clear();
        foreach (var mic in RecordingService.GetMicrophones())
            Microphones.Add(mic);
        SelectedMicrophone = FindByDeviceName(Microphones, micName) ?? FindByDeviceName(Microphones, _settings.SelectedMicDeviceName) ?? Microphones.FirstOrDefault();

        Speakers.Clear();
        foreach (var sp in RecordingService.GetSpeakers())
            Speakers.Add(sp);
        SelectedSpeaker = FindByDeviceName(Speakers, speakerName) ?? FindByDeviceName(Speakers, _settings.SelectedSpeakerDeviceName) ?? Speakers.FirstOrDefault();
    }

    /// <summary>
    /// A null name returns null without scanning, so the caller's ?? chain moves on to its next
    /// fallback.
    /// </summary>
    private static RecordableDisplay? FindByDeviceName(ObservableCollection<RecordableDisplay> items, string? name)
        => name == null ? null : items.FirstOrDefault(m => m.DeviceName == name);

    private static AudioDevice? FindByDeviceName(ObservableCollection<AudioDevice> items, string? name)
        => name == null ? null : items.FirstOrDefault(d => d.DeviceName == name);

    [RelayCommand]
    private async Task PickRegionAsync()
    {
        // A null result leaves the region, its summary and the source type unchanged.
        var region = await RegionSelectorService.SelectRegionAsync();
        if (region != null)
        {
            SelectedRegion = region;
            RegionSummary = FormatRegion(region);
            // Picking a region also switches the source to Region; with a region now set,
            // CanStartRecording can pass for that source.
            SourceType = RecordingSourceType.Region;
        }
    }

    private static string FormatRegion(RegionRect region)
        => Strings.RegionSummary(region.Width, region.Height, region.MonitorDeviceName);

    [RelayCommand]
    private void BrowseOutputFolder()
    {
        using var dialog = new System.Windows.Forms.FolderBrowserDialog
        {
            SelectedPath = Directory.Exists(OutputFolder)
                ? OutputFolder
                : Environment.GetFolderPath(Environment.SpecialFolder.MyVideos),
            Description = Strings.ChooseOutputFolderDescription,
        };
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            // OutputFolder changes only on OK; cancelling keeps the previous folder.
            OutputFolder = dialog.SelectedPath;
        }
    }

    [RelayCommand(CanExecute = nameof(CanStartRecording))]
    private void StartRecording()
    {
        // Settings are copied and saved before Start, so the service reads the current choices and
        // they persist even if starting throws.
        ApplyToSettings();
        _settingsService.Save(_settings);

        // A window handle is passed only for the Window source; for Monitor or Region it is null,
        // as it is when no window is selected.
        nint? hwnd = SourceType == RecordingSourceType.Window ? SelectedWindow?.Handle : null;

        try
        {
            _recordingService.Start(_settings, hwnd);
            IsRecording = true;
            // IsRecording has no change hook, so the command is re-evaluated here to disable
            // itself now that recording is on.
            StartRecordingCommand.NotifyCanExecuteChanged();
            StatusText = Strings.RecordingInProgress;
            // Hides the previous recording's link until this recording completes.
            HasLastRecording = false;
            RecordingStarted?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            // On failure IsRecording stays false, so the start command stays available.
            StatusText = Strings.StartRecordingFailed(ex.Message);
        }
    }

    /// <summary>
    /// Needs a target for the chosen source and a device for each enabled audio input; for example,
    /// Monitor with a monitor selected but MicEnabled true and no microphone returns false.
    /// </summary>
    private bool CanStartRecording()
    {
        if (IsRecording)
            return false;

        if (SourceType == RecordingSourceType.Monitor && SelectedMonitor == null)
            return false;
        if (SourceType == RecordingSourceType.Window && SelectedWindow == null)
            return false;
        if (SourceType == RecordingSourceType.Region && SelectedRegion == null)
            return false;

        if (MicEnabled && SelectedMicrophone == null)
            return false;
        if (SystemAudioEnabled && SelectedSpeaker == null)
            return false;

        return true;
    }

    /// <summary>
    /// One hook per input that CanStartRecording reads; CursorEnabled and ClickHighlightEnabled do
    /// not affect it and have no hook.
    /// </summary>
    partial void OnSourceTypeChanged(RecordingSourceType value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSelectedMonitorChanged(RecordableDisplay? value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSelectedWindowChanged(RecordableWindow? value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSelectedMicrophoneChanged(AudioDevice? value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSelectedSpeakerChanged(AudioDevice? value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnMicEnabledChanged(bool value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSystemAudioEnabledChanged(bool value) => StartRecordingCommand.NotifyCanExecuteChanged();
    partial void OnSelectedRegionChanged(RegionRect? value) => StartRecordingCommand.NotifyCanExecuteChanged();

    partial void OnSelectedLanguageChanged(LanguageOption value)
    {
        // The hook runs after the field is updated, so the new language code is the one saved
        // before localization is applied and listeners are told.
        PersistSettings();
        LocalizationService.Apply(value.Code);
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    partial void OnSelectedThemeChanged(ThemeOption value)
    {
        ThemeService.Apply(value.Theme);
        PersistSettings();
    }

    /// <summary>
    /// Copies every current choice, device selections included, into the shared settings and writes
    /// them out.
    /// </summary>
    public void PersistSettings()
    {
        ApplyToSettings();
        _settingsService.Save(_settings);
    }

    /// <summary>
    /// Only asks the service to stop; IsRecording stays true until a completion or failure callback
    /// arrives.
    /// </summary>
    public void StopRecording()
    {
        StatusText = Strings.StoppingRecording;
        _recordingService.Stop();
    }

    public void OnRecordingCompleted(string filePath)
    {
        IsRecording = false;
        StatusText = Strings.RecordingSaved;
        LastRecordingPath = filePath;
        HasLastRecording = true;
        RecordingStoppedOrFailed?.Invoke(this, EventArgs.Empty);
        // Command re-evaluation follows the event because IsRecording has no change hook.
        StartRecordingCommand.NotifyCanExecuteChanged();
    }

    public void OnRecordingFailed(string error)
    {
        IsRecording = false;
        StatusText = Strings.RecordingError(error);
        RecordingStoppedOrFailed?.Invoke(this, EventArgs.Empty);
        StartRecordingCommand.NotifyCanExecuteChanged();
    }

    private void ApplyToSettings()
    {
        _settings.SourceType = SourceType;
        // Null selections are stored as null names, and on the next load RefreshDevices then falls
        // back to the first listed device.
        _settings.SelectedMonitorDeviceName = SelectedMonitor?.DeviceName;
        _settings.SelectedWindowTitle = SelectedWindow?.Title;
        _settings.LastRegion = SelectedRegion;
        _settings.MicEnabled = MicEnabled;
        _settings.SelectedMicDeviceName = SelectedMicrophone?.DeviceName;
        _settings.SystemAudioEnabled = SystemAudioEnabled;
        _settings.SelectedSpeakerDeviceName = SelectedSpeaker?.DeviceName;
        _settings.CursorEnabled = CursorEnabled;
        _settings.ClickHighlightEnabled = ClickHighlightEnabled;
        _settings.OutputFolder = OutputFolder;
        _settings.Language = SelectedLanguage.Code;
        _settings.Theme = SelectedTheme.Theme;
    }
}

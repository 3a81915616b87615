/*
 * Main screen of the recorder, tied to a recording service and a view model built in the
 * constructor. Starting a recording hides this window and shows a HUD excluded from capture.
 * Completion or failure closes the HUD, reshows the window and passes the result to the view
 * model. The update button appears once the check begun at app startup yields an update. A
 * language change swaps this window for a fresh one at the same position, and settings are
 * persisted whenever the window closes.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Resources;
using ScreenRecorder.App.Services;
using ScreenRecorder.App.ViewModels;
using ScreenRecorder.App.Views;

namespace ScreenRecorder.App;

public partial class MainWindow : Window
{
    private readonly RecordingService _recordingService;
    private readonly MainViewModel _viewModel;
    /// <summary>
    /// Set only while a recording runs; cleared when the service reports completion or failure.
    /// </summary>
    private RecordingHudWindow? _hud;
    /// <summary>
    /// Filled by OnLoaded; stays null when no update was found, which makes the update click do
    /// nothing.
    /// </summary>
    private AvailableUpdate? _availableUpdate;

    public MainWindow()
    {
        InitializeComponent();

        _recordingService = new RecordingService();
        var settings = new SettingsService();
        _viewModel = new MainViewModel(_recordingService, settings);
        DataContext = _viewModel;

        _viewModel.RecordingStarted += OnRecordingStarted;
        _viewModel.LanguageChanged += OnLanguageChanged;
        _recordingService.RecordingCompleted += OnRecordingCompleted;
        _recordingService.RecordingFailed += OnRecordingFailed;
        Closing += OnClosing;
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Awaits the check started in App.OnStartup, so the window can show before that check
        // finishes.
        _availableUpdate = await UpdateService.PendingCheck;
        if (_availableUpdate != null)
        {
            UpdateButton.Visibility = Visibility.Visible;
        }
    }

    private void OnUpdateClick(object sender, RoutedEventArgs e)
    {
        if (_availableUpdate == null)
        {
            return;
        }

        var window = new UpdateWindow(_availableUpdate) { Owner = this };
        if (window.ShowDialog() == true)
        {
            // Closing first runs OnClosing, which persists settings before the app shuts down.
            Close();
            Application.Current.Shutdown();
        }
    }

    private void OnRecordingStarted(object? sender, EventArgs e)
    {
        Hide();
        _hud = new RecordingHudWindow(_recordingService);
        _hud.StopRequested += (_, _) => _viewModel.StopRecording();
        // Done before Show, so the exclusion is already in place when the HUD first appears.
        _recordingService.ExcludeWindowFromCapture(_hud.Handle);
        _hud.Show();
    }

    private void OnRecordingCompleted(object? sender, RecordingCompletedEventArgs e)
    {
        // The service may raise this off the UI thread; Invoke runs the window and view-model work
        // on the dispatcher thread and waits for it to finish.
        Dispatcher.Invoke(() =>
        {
            _hud?.Close();
            _hud = null;
            Show();
            _viewModel.OnRecordingCompleted(e.FilePath);
        });
    }

    private void OnRecordingFailed(object? sender, RecordingFailedEventArgs e)
    {
        Dispatcher.Invoke(() =>
        {
            _hud?.Close();
            _hud = null;
            Show();
            _viewModel.OnRecordingFailed(e.Error);
            _ = MessageBox.Show(this, e.Error, Strings.RecordingErrorDialogTitle,
                MessageBoxButton.OK, MessageBoxImage.Error);
        });
    }

    private void OnOpenFolderClick(object sender, RoutedEventArgs e)
    {
        var path = _viewModel.LastRecordingPath;
        if (path != null && File.Exists(path))
        {
            // The /select switch opens Explorer with the file highlighted; the quotes keep a path
            // with spaces as one argument.
            _ = Process.Start("explorer.exe", $"/select,\"{path}\"");
        }
    }

    private void OnEditClick(object sender, RoutedEventArgs e)
    {
        var path = _viewModel.LastRecordingPath;
        if (path == null || !File.Exists(path))
        {
            return;
        }

        var window = new TrimExportWindow(path) { Owner = this };
        _ = window.ShowDialog();
    }

    private void OnLanguageClick(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var menu = new ContextMenu
        {
            PlacementTarget = button,
            Placement = PlacementMode.Bottom
        };
        // The menu is rebuilt on each click, so the checkmark follows the current selection; each
        // lambda captures its own loop variable, so an item sets the language it displays.
        foreach (var language in _viewModel.Languages)
        {
            var item = new MenuItem
            {
                Header = language.DisplayName,
                IsChecked = language == _viewModel.SelectedLanguage
            };
            item.Click += (_, _) => _viewModel.SelectedLanguage = language;
            _ = menu.Items.Add(item);
        }
        menu.IsOpen = true;
    }

    private void OnThemeClick(object sender, RoutedEventArgs e)
    {
        var button = (Button)sender;
        var menu = new ContextMenu
        {
            PlacementTarget = button,
            Placement = PlacementMode.Bottom
        };
        foreach (var theme in _viewModel.Themes)
        {
            var item = new MenuItem
            {
                Header = theme.DisplayName,
                IsChecked = theme == _viewModel.SelectedTheme
            };
            // Same per-item capture as the language menu; picking a theme only updates the view
            // model's selection.
            item.Click += (_, _) => _viewModel.SelectedTheme = theme;
            _ = menu.Items.Add(item);
        }
        menu.IsOpen = true;
    }

    private void OnAboutClick(object sender, RoutedEventArgs e)
    {
        var window = new AboutWindow { Owner = this };
        _ = window.ShowDialog();
    }

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // BeginInvoke defers the swap until the current handler returns. The replacement becomes
        // MainWindow before this one closes, so an app that shuts down when its main window closes
        // keeps running.
        _ = Dispatcher.BeginInvoke(() =>
        {
            var window = new MainWindow { WindowStartupLocation = WindowStartupLocation.Manual, Left = Left, Top = Top };
            Application.Current.MainWindow = window;
            window.Show();
            Close();
        });
    }

    private void OnClosing(object? sender, CancelEventArgs e) => _viewModel.PersistSettings();
}

/*
 * Switches the WPF app between light and dark palettes and matches native title bars to them.
 * Apply stores the choice and calls Refresh, which works out dark from the choice or the Windows
 * app-theme registry value, swaps the merged palette dictionary and recolours the title bars of
 * open windows. EnsureInitialized hooks two handlers once: a class-wide Loaded handler covers
 * windows opened later, and a system-preference listener refreshes while following the system.
 * _appliedDark caches the last result, so an unchanged state does no work.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using ScreenRecorder.App.Models;
using ScreenRecorder.App.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ScreenRecorder.App.Services;

public record ThemeOption(AppTheme Theme, string DisplayName);

public static class ThemeService
{
    private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

    // DWMWA_USE_IMMERSIVE_DARK_MODE: attribute 20 on Windows 10 20H1+ and Windows 11,
    // attribute 19 on earlier Windows 10 builds.
    private const int DwmwaUseImmersiveDarkMode = 20;
    private const int DwmwaUseImmersiveDarkModeLegacy = 19;

    private static AppTheme _theme = AppTheme.System;
    /// <summary>
    /// Null until the first Refresh; ApplyTitleBar does nothing while it is null.
    /// </summary>
    private static bool? _appliedDark;
    /// <summary>
    /// Ensures the class handler and the SystemEvents subscription are registered only once.
    /// </summary>
    private static bool _initialized;

    public static IReadOnlyList<ThemeOption> GetThemes() =>
    [
        new ThemeOption(AppTheme.System, Strings.ThemeSystemDefault),
        new ThemeOption(AppTheme.Light, Strings.ThemeLight),
        new ThemeOption(AppTheme.Dark, Strings.ThemeDark)
    ];

    public static void Apply(AppTheme theme)
    {
        EnsureInitialized();
        _theme = theme;
        Refresh();
    }

    private static void EnsureInitialized()
    {
        if (_initialized)
            return;
        _initialized = true;

        // Applies the title bar colour to every window once it has loaded.
        EventManager.RegisterClassHandler(
            typeof(Window),
            FrameworkElement.LoadedEvent,
            new RoutedEventHandler((sender, _) => ApplyTitleBar((Window)sender)));

        SystemEvents.UserPreferenceChanged += OnUserPreferenceChanged;
    }

    private static void OnUserPreferenceChanged(object sender, UserPreferenceChangedEventArgs e)
    {
        // Only General preference changes matter, and only in System mode; Refresh runs through
        // the dispatcher so resources are changed on the UI thread.
        if (e.Category == UserPreferenceCategory.General && _theme == AppTheme.System)
            Application.Current?.Dispatcher.BeginInvoke(Refresh);
    }

    private static void Refresh()
    {
        bool dark = _theme == AppTheme.Dark || (_theme == AppTheme.System && IsSystemDark());
        if (_appliedDark == dark)
            return;
        _appliedDark = dark;

        var paletteSource = new System.Uri($"pack://application:,,,/Styles/Palette.{(dark ? "Dark" : "Light")}.xaml");
        var dictionaries = Application.Current.Resources.MergedDictionaries;
        // Finds the first merged dictionary whose source contains "Palette." and replaces it in
        // place. If none is found, the new one goes in at index 0, where later dictionaries take
        // precedence over it.
        int index = -1;
        for (int i = 0; i < dictionaries.Count; i++)
        {
            if (dictionaries[i].Source?.OriginalString.Contains("Palette.", StringComparison.Ordinal) == true)
            {
                index = i;
                break;
            }
        }
        var replacement = new ResourceDictionary { Source = paletteSource };
        if (index >= 0)
        {
            dictionaries[index] = replacement;
        }
        else
        {
            dictionaries.Insert(0, replacement);
        }

        foreach (Window window in Application.Current.Windows)
            ApplyTitleBar(window);
    }

    private static bool IsSystemDark()
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
            // AppsUseLightTheme equal to 0 means dark; a missing key or value, or a non-int value,
            // counts as light.
            return (key?.GetValue("AppsUseLightTheme") is int value) && value == 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    [DllImport("dwmapi.dll")]
    private static extern int DwmSetWindowAttribute(nint hwnd, int attribute, ref int value, int size);

    private static void ApplyTitleBar(Window window)
    {
        nint hwnd = new WindowInteropHelper(window).Handle;
        // The handle is zero before the window is created, and nothing is set before a theme has
        // been applied.
        if (hwnd == nint.Zero || _appliedDark is not { } dark)
            return;

        int value = dark ? 1 : 0;
        // A non-zero HRESULT from attribute 20 leads to a retry with the older attribute 19.
        if (DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkMode, ref value, sizeof(int)) != 0)
            DwmSetWindowAttribute(hwnd, DwmwaUseImmersiveDarkModeLegacy, ref value, sizeof(int));
    }
}

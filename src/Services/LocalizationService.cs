using System.Collections.Generic;
using System.Globalization;
using ScreenRecorder.App.Resources;

namespace ScreenRecorder.App.Services;

public record LanguageOption(string? Code, string DisplayName);

public static class LocalizationService
{
    /// <summary>
    /// Captured once at type initialisation, before any Apply call changes the thread culture, so
    /// "system default" can be restored later.
    /// </summary>
    private static readonly CultureInfo SystemUICulture = CultureInfo.CurrentUICulture;

    /// <summary>
    /// The null code means "follow the system"; Apply treats it like an empty or unknown code.
    /// </summary>
    public static IReadOnlyList<LanguageOption> GetLanguages() =>
    [
        new LanguageOption(null, Strings.LanguageSystemDefault),
        new LanguageOption("en", "English"),
        new LanguageOption("ru", "Русский"),
        new LanguageOption("de", "Deutsch"),
        new LanguageOption("fr", "Français"),
        new LanguageOption("it", "Italiano"),
        new LanguageOption("es", "Español"),
        new LanguageOption("pt-BR", "Português (Brasil)"),
        new LanguageOption("tr", "Türkçe")
    ];

    /// <summary>
    /// Applies the UI language to the current thread and to threads created afterwards.
    /// A null or empty language, or an unknown one, restores the culture captured at startup.
    /// </summary>
    public static void Apply(string? language)
    {
        var culture = SystemUICulture;
        if (!string.IsNullOrEmpty(language))
        {
            try
            {
                culture = CultureInfo.GetCultureInfo(language);
            }
            catch (CultureNotFoundException)
            {
            }
        }

        // Setting the default covers threads created later; the current thread must be set
        // separately because the default does not change an existing thread.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
    }
}

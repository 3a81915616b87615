/*
 * Exposes the app's localized texts as static properties and formatting methods, each resolved
 * through one shared ResourceManager at the moment it is read. Plain properties pass their own
 * name to Get through CallerMemberName, so a property's name must match its resource key exactly.
 * The formatting methods pass their key with nameof and fill the looked-up pattern with
 * string.Format.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace ScreenRecorder.App.Resources;

/// <summary>
/// Texts set from code. Each is looked up when read, in the current UI culture, so everything built
/// after LocalizationService.Apply shows the new language.
/// </summary>
public static class Strings
{
    /// <summary>
    /// Built from the Strings type, so it reads the resources that share this class's full name,
    /// and one instance serves every culture.
    /// </summary>
    private static readonly ResourceManager ResourceManager = new(typeof(Strings));

    public static string ReadyToRecord => Get();
    public static string RecordingInProgress => Get();
    public static string StoppingRecording => Get();
    public static string RecordingSaved => Get();
    public static string RegionNotSelected => Get();
    public static string ChooseOutputFolderDescription => Get();
    public static string RecordingErrorDialogTitle => Get();
    public static string LanguageSystemDefault => Get();
    public static string ThemeSystemDefault => Get();
    public static string ThemeLight => Get();
    public static string ThemeDark => Get();
    public static string Pause => Get();
    public static string Resume => Get();
    public static string FfmpegNotFound => Get();
    public static string InvalidTrimRange => Get();
    public static string TrimSucceeded => Get();
    public static string TrimFailed => Get();

    public static string RegionSummary(int width, int height, string monitorName) => Format(nameof(RegionSummary), width, height, monitorName);
    public static string StartRecordingFailed(string message) => Format(nameof(StartRecordingFailed), message);
    public static string RecordingError(string error) => Format(nameof(RecordingError), error);
    public static string AboutVersion(string version) => Format(nameof(AboutVersion), version);
    public static string UpdateAvailable(string version) => Format(nameof(UpdateAvailable), version);
    public static string UpdateFailed(string error) => Format(nameof(UpdateFailed), error);

    /// <summary>
    /// The name is filled in from the calling property when left out, or given by Format as the
    /// method's key.
    /// </summary>
    private static string Get([CallerMemberName] string name = "") => ResourceManager.GetString(name, CultureInfo.CurrentUICulture)!;

    /// <summary>
    /// The pattern comes from the UI culture, but the values placed into it are formatted by
    /// CurrentCulture, and the two cultures can differ.
    /// </summary>
    private static string Format(string name, params object[] values) => string.Format(CultureInfo.CurrentCulture, Get(name), values);
}

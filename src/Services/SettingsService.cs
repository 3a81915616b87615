/*
 * Saves AppSettings as indented JSON in settings.json in a ScreenRecorder folder under the user's
 * application-data folder. Load returns fresh defaults when the file is missing or unreadable, or
 * when it deserializes to null. Save creates the folder, overwrites the file and lets I/O errors
 * reach the caller.
 */
using System.IO;
using System.Text.Json;
using ScreenRecorder.App.Models;

namespace ScreenRecorder.App.Services;

public class SettingsService
{
    private static readonly string SettingsPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "ScreenRecorder",
        "settings.json");

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    public AppSettings Load()
    {
        // Every exception is swallowed, so malformed JSON silently yields defaults.
        try
        {
            if (File.Exists(SettingsPath))
            {
                string json = File.ReadAllText(SettingsPath);
                var settings = JsonSerializer.Deserialize<AppSettings>(json, JsonOptions);
                if (settings != null)
                    return settings;
            }
        }
        catch (Exception)
        {
        }

        return new AppSettings();
    }

    public void Save(AppSettings settings)
    {
        var dir = Path.GetDirectoryName(SettingsPath)!;
        Directory.CreateDirectory(dir);
        string json = JsonSerializer.Serialize(settings, JsonOptions);
        File.WriteAllText(SettingsPath, json);
    }
}

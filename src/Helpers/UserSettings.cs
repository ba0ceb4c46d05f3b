using System.IO;
using System.Text.Json;

namespace QuavoRix.WinUI.Helpers;

/// <summary>The user's own settings, kept in a small JSON file under local application data.</summary>
public static class UserSettings
{
    private sealed record Settings(bool IsDarkMode);

    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "QuavoRix", "settings.json");

    /// <summary>The stored dark-mode switch; false when nothing is stored yet.</summary>
    public static bool IsDarkMode
    {
        get
        {
            try
            {
                return JsonSerializer.Deserialize<Settings>(File.ReadAllText(FilePath))?.IsDarkMode ?? false;
            }
            catch (Exception ex) when (ex is IOException or JsonException)
            {
                return false;
            }
        }
        set
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Settings(value)));
        }
    }
}

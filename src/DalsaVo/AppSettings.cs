using System.Text.Json;

namespace DalsaVo;

internal sealed class AppSettings
{
    public static string SettingsPath { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalsaVo", "settings.json");

    public string? SelectedPrinter { get; set; }

    public int CharactersPerLine { get; set; } = 42;

    public int Port { get; set; } = 9123;

    public List<string> AllowedOrigins { get; set; } = ["null"]; // "null": pages opened from disk

    public static AppSettings Load()
    {
        return File.Exists(SettingsPath)
            ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(SettingsPath)) ?? new AppSettings()
            : new AppSettings();
    }

    public void Save()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath)!);
        File.WriteAllText(SettingsPath, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
    }
}

/*
 * Lazy singleton holding all user settings. It reads a JSON file under the roaming application
 * data folder on first access, and Save writes the settings back. Load fills the existing instance
 * through PopulateObject, so the get-only sub-settings objects are filled in place rather than
 * replaced.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace VoiceChanger.Core.Configurations;

public class AppSettings
{
    /// <summary>
    /// Lazy&lt;T&gt; creates its value thread-safely by default, so the constructor and its Load
    /// run once even if several threads reach Instance first.
    /// </summary>
    private static readonly Lazy<AppSettings> _instance = new Lazy<AppSettings>(() => new AppSettings());

    public static AppSettings Instance => _instance.Value;

    private string _settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlavexVoiceChange", "voiceChangeData", "appsettings.json");

    public bool EnableDebug { get; set; }

    public DeviceSettings DeviceSettings { get; } = new DeviceSettings();

    public VoiceSettings VoiceSettings { get; } = new VoiceSettings();

    public FileSettings FileSettings { get; } = new FileSettings();

    public WindowPosition WindowPosition { get; } = new WindowPosition();

    public AmbientSound AmbientSound { get; set; }

    private AppSettings()
    {
        Load();
    }

    public void Load()
    {
        if (File.Exists(_settingsFile))
        {
            try
            {
                var json = File.ReadAllText(_settingsFile);
                JsonConvert.PopulateObject(json, this);
            }
            catch (JsonException)
            {
                // A file that cannot be parsed is deleted, so the next start uses defaults
                // instead of hitting the same error again.
                File.Delete(_settingsFile);
            }
            catch (Exception)
            {
                // A file that cannot be read now (e.g. held open by another instance) is kept,
                // and the values in memory stay.
            }
        }
    }

    public void Save()
    {
        try
        {
            // Json.NET writes public properties only, so the private file path and the generated
            // backing fields are left out while their public counterparts are saved.
            var json = JsonConvert.SerializeObject(this, Formatting.Indented);
            Directory.CreateDirectory(Path.GetDirectoryName(_settingsFile));
            File.WriteAllText(_settingsFile, json);
        }
        catch (Exception)
        {

        }

    }
}

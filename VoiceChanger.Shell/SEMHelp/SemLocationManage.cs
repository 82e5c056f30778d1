/*
 * Where this install came from: the installer writes the name it was started as into the SEM file
 * named by the app config, in the installer's folder under roaming app data. That name becomes the
 * channel handed to the analysis; without the file the channel stays empty.
 */
using System;
using System.IO;
using Torlavex.Models.App;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Infrastructure.AppConfig;

namespace VoiceChanger.Shell.SEMHelp;

public class SemLocationManage
{
    public static SemLocationManage Current { get; } = new SemLocationManage();

    public string InstallerFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "WonderfulVoxMagicInstaller");

    public AnalysisInitConfig GetLocationDateModel()
    {
        var config = new AnalysisInitConfig();
        try
        {
            string file = AppConfigProviderFactory.GetConfigProvider().AsSemConfig()?.SemInstallerNameFile;
            if (!string.IsNullOrEmpty(file) && File.Exists(Path.Combine(InstallerFolder, file)))
                config.Channel = File.ReadAllText(Path.Combine(InstallerFolder, file)).Trim();
        }
        catch (Exception)
        {
        }
        return config;
    }
}

/*
 * For the packaged (Store) build: tells whether the process runs with a package identity, and puts
 * a desktop shortcut that starts the packaged app through its application id, once.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace VoiceChanger.Shell.Help;

public static class ShortcutHelper
{
    private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern int GetCurrentPackageFamilyName(ref int length, StringBuilder name);

    private static string PackageFamilyName()
    {
        try
        {
            int length = 0;
            if (GetCurrentPackageFamilyName(ref length, null) == APPMODEL_ERROR_NO_PACKAGE) return null;
            var name = new StringBuilder(length);
            return GetCurrentPackageFamilyName(ref length, name) == 0 ? name.ToString() : null;
        }
        catch (Exception)
        {
            // No package API (before Windows 8, or not Windows).
            return null;
        }
    }

    public static bool IsRunningAsUwp() => PackageFamilyName() != null;

    /// <summary>Writes the desktop shortcut unless it was made before (alreadyCreated).</summary>
    public static void CreateUwpDesktopShortcut(bool alreadyCreated)
    {
        string family = PackageFamilyName();
        if (alreadyCreated || family == null) return;
        try
        {
            string link = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Torlavex.AppBase.AppManager.Current.AppName + ".url");
            File.WriteAllText(link, $"[InternetShortcut]\r\nURL=shell:AppsFolder\\{family}!App\r\n");
        }
        catch (Exception)
        {
        }
    }
}

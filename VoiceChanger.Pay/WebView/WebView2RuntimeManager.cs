/*
 * Tells whether the WebView2 runtime is on this machine and installs it with the Evergreen
 * bootstrapper (MicrosoftEdgeWebview2Setup.exe) shipped beside the program, run silently. Without
 * that file, or when the setup fails, the result is Failed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;

namespace VoiceChanger.WebView
{
    public enum RuntimeInstallationResult
    {
        AlreadyInstalled,
        Installed,
        Failed
    }

    public static class WebView2RuntimeManager
    {
        public static bool IsRuntimeInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false;
            }
        }

        public static async Task<RuntimeInstallationResult> EnsureInstalledAsync()
        {
            if (IsRuntimeInstalled())
            {
                return RuntimeInstallationResult.AlreadyInstalled;
            }

            string setup = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MicrosoftEdgeWebview2Setup.exe");
            if (!File.Exists(setup))
            {
                return RuntimeInstallationResult.Failed;
            }

            using (var process = Process.Start(new ProcessStartInfo(setup, "/silent /install") { UseShellExecute = false, CreateNoWindow = true }))
            {
                await Task.Run(() => process.WaitForExit());
                return process.ExitCode == 0 && IsRuntimeInstalled() ? RuntimeInstallationResult.Installed : RuntimeInstallationResult.Failed;
            }
        }
    }
}

/*
 * Starts the Steam client once a running Steam process is found, checks that the user owns the
 * app, and writes or clears an offline authorization cache to match. If Steam never appears, a
 * readable cache alone lets the app start offline. After a successful online start, a 100 ms
 * dispatcher timer pumps Steam callbacks until Shutdown stops it. InitializeAsync must run first,
 * because it sets IsInitialized and IsInitializedFromCache, which the name and language properties
 * and the workshop service read. The other methods check for, and open store pages of, the app and
 * its GPU add-on.
 */
using Steamworks;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Infrastructure
{
    /// <summary>
    /// Steam 平台服务的具体实现。
    /// </summary>
    public class SteamPlatformService : ISteamPlatformService
    {
        private const uint _appId = 0u;
        private const uint _dlcId = 0u;

        /// <summary>
        /// Created only after a successful online start. Because it ticks on the UI dispatcher,
        /// pending Steam results complete only while that dispatcher is running.
        /// </summary>
        private DispatcherTimer _callbackTimer;
        private readonly ISteamAuthCacheService _authCacheService;


        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Set only on the offline path, when no Steam process was found in any attempt but the
        /// auth cache could be read.
        /// </summary>
        public bool IsInitializedFromCache { get; private set; }

        /// <summary>
        /// Three-way fallback: the live Steam persona name when connected, a fixed label when
        /// admitted through the cache, and a plain offline label otherwise.
        /// </summary>
        public string UserName => IsInitialized ? SteamClient.Name : IsInitializedFromCache ? "Offline User" : "Offline";

        /// <summary>
        /// Returns "english" whenever the client is not running, including after a cache-only
        /// start.
        /// </summary>
        public string Language => IsInitialized ? SteamApps.GameLanguage : "english";

        public string SteamUILanguage => IsInitialized ? SteamUtils.SteamUILanguage : "english";

        public SteamPlatformService(ISteamAuthCacheService authCacheService)
        {
            _authCacheService = authCacheService;
        }

        /// <summary>
        /// Returns true for either an online start with verified ownership or an offline start
        /// backed by the cache. Every failure path shows a localized message box and returns false.
        /// </summary>
        public async Task<bool> InitializeAsync()
        {
            try
            {
                // Up to 6 checks 5000 ms apart, so with no Steam process the method waits about 6
                // × 5 s = 30 s before it falls back to the cache.
                const int MaxRetries = 6;
                const int RetryDelayMilliseconds = 5000;
                // 尝试多次检查 Steam 进程是否运行
                for (int i = 0; i < MaxRetries; i++)
                {
                    var steamProcesses = Process.GetProcessesByName("steam");
                    if (steamProcesses.Length == 0)
                    {
                        // 未检测到则等待后重试
                        await Task.Delay(RetryDelayMilliseconds);
                        // A missing Steam process is the only condition that is retried; any
                        // failure after this point ends the method.
                        continue;
                    }

                    // 如果 Steam 正在运行，立即尝试初始化
                    try
                    {
                        // Passing false turns off Facepunch's own asynchronous callback pump,
                        // which is why the dispatcher timer below calls RunCallbacks by hand.
                        SteamClient.Init(_appId, false);

                        if (!SteamClient.IsValid)
                        {
                            MessageBox.Show(LanguageHelper.GetValue("Steam_Init_Failed_Message"), LanguageHelper.GetValue("Steam_Error_Title"), MessageBoxButton.OK, MessageBoxImage.Hand);
                            return false;
                        }

                        // Set before the ownership check and left true if that check fails, so a
                        // later Shutdown still closes the client.
                        IsInitialized = true;

                        if (!CheckOwnership())
                        {
                            // A failed ownership check wipes the cache, so a later offline start
                            // cannot reuse an earlier approval.
                            _authCacheService.ClearAuthCache();
                            return false;
                        }

                        // Refreshed on every successful online check, which keeps the offline
                        // fallback current.
                        _authCacheService.WriteAuthCache();

                        _callbackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
                        // The lambda runs on the dispatcher thread that created the timer, so
                        // Steam callbacks are raised on that thread.
                        _callbackTimer.Tick += (s, e) => SteamClient.RunCallbacks();
                        _callbackTimer.Start();

                        return true; // 初始化成功
                    }
                    catch (Exception ex_inner)
                    {
                        // An exception thrown during Init ends the loop at once; it is not treated
                        // like a missing process and is not retried.
                        MessageBox.Show(LanguageHelper.GetValue("Steam_Init_Exception_Message") + ex_inner.Message + "." + LanguageHelper.GetValue("HaveQuestionConcatUs"), LanguageHelper.GetValue("Steam_FatalError_Title"), MessageBoxButton.OK, MessageBoxImage.Hand);
                        return false;
                    }
                }
                // Reached only when no Steam process appeared in any of the attempts.
                if (_authCacheService.ReadAuthCache())
                {
                    IsInitializedFromCache = true;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(LanguageHelper.GetValue("Steam_Init_Exception_Message") + ex.Message, LanguageHelper.GetValue("Steam_FatalError_Title"), MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
        }

        public void Dispose()
        {
            Shutdown();
        }

        /// <summary>
        /// Shows a warning and returns false when the current Steam account is not subscribed to
        /// the app.
        /// </summary>
        private bool CheckOwnership()
        {
            if (!SteamApps.IsSubscribed)
            {
                MessageBox.Show(LanguageHelper.GetValue("Steam_Ownership_Failed_Message"), LanguageHelper.GetValue("Steam_AuthFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Can run more than once: the timer is null-checked, and the client is shut down only
        /// while IsInitialized is true, which is then cleared.
        /// </summary>
        private void Shutdown()
        {
            _callbackTimer?.Stop();
            if (IsInitialized)
            {
                SteamClient.Shutdown();
                IsInitialized = false;
            }
        }

        /// <summary>
        /// 检查指定的 DLC 是否已安装
        /// </summary>
        /// <returns>true 如果已安装；否则 false</returns>
        public bool CheckCudaInstalled()
        {
            // Asks Steam directly each time; the result is not cached here.
            return SteamApps.IsDlcInstalled(_dlcId);
        }

        public void InstallCuda()
        {
            var isSubscribed = SteamApps.IsSubscribedToApp(_dlcId);
            SteamApps.InstallDlc(_dlcId);//调用Steam下载安装DLC   
            // Waits until Steam reports the add-on installed, or until no download of it runs any
            // more, because the install was refused or failed.
            while (!SteamApps.IsDlcInstalled(_dlcId))
            {
                System.Threading.Thread.Sleep(500);
                var progress = SteamApps.DlcDownloadProgress(_dlcId);//获取下载进度
                if (!progress.Active)
                    break;
            }
        }

        /// <summary>
        /// 打开指定 DLC 的 Steam 页面
        /// </summary>
        public void OpenSteamDlcView()
        {
            var dlcList = SteamApps.DlcInformation();
            // Takes the first DLC whose name contains "GPU"; the check below returns without
            // opening anything when no id results or the id value is zero.
            AppId? dlcAppId = dlcList?.FirstOrDefault(x => x.Name.Contains("GPU")).AppId;

            if (dlcAppId == null || dlcAppId.Value.Value == 0)
                return;

            var steamDlcUrl = $"steam://store/{dlcAppId}";

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = steamDlcUrl,
                    UseShellExecute = true // 必须为 true 才能调用协议
                };
                Process.Start(psi);
                // Success and failure are only written to the console; the user is never notified.
                Console.WriteLine($"已打开 Steam 页面: {steamDlcUrl}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("打开失败: " + ex.Message);
            }
        }

        /// <summary>
        /// 打开应用的 Steam 商店页面
        /// </summary>
        public void OpenSteamStoreView()
        {
            // Same protocol-launch pattern as OpenSteamDlcView, but for the app's own store page.
            var steamStoreUrl = $"steam://store/{_appId}";

            try
            {
                var psi = new ProcessStartInfo
                {
                    FileName = steamStoreUrl,
                    UseShellExecute = true // 必须为 true 才能调用协议
                };
                Process.Start(psi);
                Console.WriteLine($"已打开 Steam 页面: {steamStoreUrl}");
            }
            catch (Exception ex)
            {
                Console.WriteLine("打开失败: " + ex.Message);
            }
        }
    }
}

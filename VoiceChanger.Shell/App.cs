/*
 * Runs the app's start-up, single-instance guard, tray icon and shutdown on top of Prism with a
 * DryIoc container. OnStartup takes a named mutex, or posts WM_SHOWME to the copy already running
 * and quits. It then restores the language and calls base.OnStartup, which makes Prism run
 * CreateShell and OnInitialized before the hotkey, tray and exception handlers are attached. In
 * normal mode OnInitialized shows a splash while downloads and device preloading run on a
 * background task, then shows the main window. In autostart mode no window is built until the
 * hidden message window or the tray asks for one. OnExit releases the mutex, saves settings and
 * reports usage time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Microsoft.Extensions.DependencyInjection;
using Torlavex.Analysis.Models;
using Torlavex.AppBase;
using Torlavex.AppBase.Data.Stores;
using Torlavex.AppBase.Data.Extensions;
using Torlavex.Models.App;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Regions;
using VoiceChanger.Common;
using VoiceChanger.Common.Help;
using VoiceChanger.Core;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Shortcut;
using VoiceChanger.Infrastructure;
using VoiceChanger.Infrastructure.AppConfig;
using VoiceChanger.Pay;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Models;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Shell.ViewModels;
using VoiceChanger.Shell.Views;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace VoiceChanger.Shell
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Passed to the remote configuration service by both start-up paths in OnInitialized.
        /// </summary>
        private static readonly string _remoteConfigUrl = "https://app.example/Config/remote_config.json";
        /// <summary>
        /// Created during static initialization; its Platform decides whether an autostart argument
        /// is honoured and whether the extra runtime check in OnStartup runs.
        /// </summary>
        static IAppConfigProvider _appConfigProvider = AppConfigProviderFactory.GetConfigProvider();
        
        // 新增服务实例
        private static ISteamAuthCacheService _steamAuthCacheService = new SteamAuthCacheService();
        /// <summary>
        /// Built over the shared cache service and disposed in OnExit.
        /// </summary>
        private static ISteamPlatformService _steamPlatformService = new SteamPlatformService(_steamAuthCacheService);
        
        /// <summary>
        /// Created in ShowTrayIcon and disposed in OnExit so the icon leaves the notification area.
        /// </summary>
        private NotifyIcon notifyIcon;
        /// <summary>
        /// Stays null in autostart mode until ShowHomeView resolves it on first request.
        /// </summary>
        public NewMainView mainWindow;
        /// <summary>
        /// Exists only in autostart mode, where it receives the wake-up message from a second
        /// instance.
        /// </summary>
        private HwndSource _hiddenMessageWindow;
        public static FloatingView floatingView;
        public static FloatSpriteWindow spriteWindow;
        /// <summary>
        /// Held for the whole process life and released in OnExit; while held, later launches see
        /// createdNew as false.
        /// </summary>
        private static Mutex mutex = null;
        /// <summary>
        /// While true, the tray Exit item does nothing.
        /// </summary>
        private static bool _frmFeedbackOpend = false;

        /// <summary>
        /// Set only in OnStartup, before base.OnStartup, so CreateShell and OnInitialized already
        /// see it.
        /// </summary>
        private static bool _isAutoStart = false;
        /// <summary>
        /// 是否以自动启动方式运行
        /// </summary>
        public static bool IsAutoStart => _isAutoStart;
        
        /// <summary>
        /// Makes sure the autostart view model wiring in ShowHomeView happens once.
        /// </summary>
        private static bool _autoStartInitialized = false;

        /// <summary>
        /// Called by Prism during base.OnStartup; returning null means Prism sets no main window,
        /// so nothing appears in autostart mode.
        /// </summary>
        protected override Window CreateShell()
        {
            if (_isAutoStart)
            {
                // 自动启动模式下不创建主容器
                return null;
            }
            // Also stored as Application.MainWindow so the OnInitialized continuation can find its
            // DataContext and call AppInitialize.
            mainWindow = Container.Resolve<NewMainView>();
            Application.Current.MainWindow = mainWindow;
            return mainWindow;
        }

        // 添加快捷键事件处理方法
        private void OnHotkeyPressed(object sender, HotkeyPressedEventArgs e)
        {
            // No hotkey fires while a shortcut box is being edited.
            if (!ShortManageHelp.IsCanShort) return;
            var vm = Container.Resolve<VoiceBaseViewModel>();
            if (vm == null) return;
            // Maps the pressed hotkey to a voice model entry; the command runs only when the entry
            // and its command exist and CanExecute is true, so unmapped keys are ignored.
            var item = ShortServerHelp.GetShortToVoiceModelData(e);
            if (item?.ShortcutCommand?.CanExecute(null) == true)
            {
                item.ShortcutCommand.Execute(null);
            }
        }

        private void OnHotkeyDuplicateDetected(object sender, HotkeyDuplicateEventArgs e)
        {
        }

        /// <summary>
        /// Unregistered concrete types resolve as transients through the constructor whose
        /// arguments can all be resolved; Func and Lazy work without registration, and when a
        /// service has several registrations the last one wins.
        /// </summary>
        protected override DryIoc.Rules CreateContainerRules() =>
            DryIoc.Rules.Default
                .WithConcreteTypeDynamicRegistrations(reuse: DryIoc.Reuse.Transient)
                .With(DryIoc.Made.Of(DryIoc.FactoryMethod.ConstructorWithResolvableArguments))
                .WithFuncAndLazyWithoutRegistration()
                .WithTrackingDisposableTransients()
                .WithFactorySelector(DryIoc.Rules.SelectLastRegisteredFactory()); // 全局策略，应用于所有服务

        /// <summary>
        /// Shared services are singletons (one set of devices, one voice-changer chain, one hook);
        /// pages and dialogs are registered by name with the view models they bind to.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IAppConfigProvider>(_appConfigProvider);
            containerRegistry.RegisterInstance<ISteamAuthCacheService>(_steamAuthCacheService);
            containerRegistry.RegisterInstance<ISteamPlatformService>(_steamPlatformService);
            containerRegistry.RegisterInstance(GlobalKeyboardHookService.Instance);
            containerRegistry.RegisterSingleton<IDeviceService, DeviceService>();
            containerRegistry.RegisterSingleton<IRemoteConfigurationService, RemoteConfigService>();
            containerRegistry.RegisterSingleton<ISteamWorkshopService, SteamWorkshopService>();
            containerRegistry.RegisterSingleton<IOnnxFileService, OnnxFileService>();
            containerRegistry.RegisterSingleton<IFolderService, FolderService>();
            containerRegistry.RegisterSingleton<IAudioService, AudioService>();
            containerRegistry.RegisterSingleton<IRecordService, RecordService>();
            containerRegistry.RegisterSingleton<VoiceChangerManager>();

            containerRegistry.RegisterForNavigation<RealTimeVoiceChangeView, RealTimeVoiceChangeViewModel>();
            containerRegistry.RegisterForNavigation<SoundLibraryView, SoundLibraryViewModel>();
            containerRegistry.RegisterForNavigation<RecordingVoiceChangeView, RecordingVoiceChangeViewModel>();
            containerRegistry.RegisterForNavigation<FileVoiceChangeView, FileVoiceChangeViewModel>();
            containerRegistry.RegisterForNavigation<UserGuideView, UserGuideViewModel>();
            containerRegistry.RegisterForNavigation<SettingsView, SettingsViewModel>();
            containerRegistry.RegisterForNavigation<VoiceChangerView, VoiceChangerViewModel>();
            containerRegistry.RegisterForNavigation<EmptyView>();
            containerRegistry.RegisterForNavigation<GuideContentView, GuideContentViewModel>();

            containerRegistry.RegisterDialog<Views.Dialog.QuestionnaireView, ViewModels.Dialog.QuestionnaireViewModel>();
            containerRegistry.RegisterDialog<DevicePresetView, ViewModels.Dialog.DevicePresetViewModel>();
            containerRegistry.RegisterDialog<DeviceSettingTipsView, ViewModels.Dialog.DeviceSettingTipsViewModel>();
            containerRegistry.RegisterDialog<InstallCoreView, ViewModels.Dialog.InstallCoreViewModel>();
            containerRegistry.RegisterDialog<MessageTipsView, ViewModels.Dialog.MessageTipsViewModel>();
            containerRegistry.RegisterDialog<Views.Dialog.UserFeedbackView, ViewModels.Dialog.UserFeedbackViewModel>();
        }

        /// <summary>
        /// Reads the saved culture name from the registry; a non-empty value sets UICulture_Name
        /// and the matching Code, so "ja-JP" gives LangCode "ja" and "zh-Hant" gives "zh". An
        /// unknown name sets the culture but leaves LangCode unchanged, and any exception leaves
        /// both as they were.
        /// </summary>
        public void LoadChangeLanuage()
        {
            try {
                var cultureName = RegistryHelper.GetValue<string>("maunChangeLanguage", "",
                AppInfo.Current.AppRegPath);
                if (!string.IsNullOrEmpty(cultureName))
                {
                    LanguageHelper.UICulture_Name = cultureName;
                    var languages = GetLaunageChangeLocationData();
                    foreach (var item in languages)
                    {
                        if (item.Language == cultureName)
                        {
                            LanguageHelper.LangCode = item.Code;
                            break;
                        }
                    }
                }
            } catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Two entries share Code "zh", so a lookup by Language gives one code but a lookup by code
        /// is ambiguous; a new list is built on every call.
        /// </summary>
        public List<ArchiveLanguage> GetLaunageChangeLocationData()
        {
            return new List<ArchiveLanguage>()
            {
                new ArchiveLanguage() { Code = "ar", Language ="ar-SA" },
                new ArchiveLanguage() { Code = "bn", Language ="bn-BD" },
                new ArchiveLanguage() { Code= "de", Language ="de-DE" },
                new ArchiveLanguage() { Code = "en", Language ="en-US" },
                new ArchiveLanguage() { Code = "es", Language ="es-ES" },
                new ArchiveLanguage() { Code = "fr", Language ="fr-FR" },
                new ArchiveLanguage() { Code = "hi", Language ="hi-IN" },
                new ArchiveLanguage() { Code = "id", Language ="id-ID" },
                new ArchiveLanguage() { Code = "it", Language ="it-IT" },
                new ArchiveLanguage() { Code = "ja", Language ="ja-JP" },
                new ArchiveLanguage() { Code = "ko", Language ="ko-KR" },
                new ArchiveLanguage() { Code = "pt", Language ="pt-PT" },
                new ArchiveLanguage() { Code = "ru", Language ="ru-RU" },
                new ArchiveLanguage() { Code = "th", Language ="th-TH" },
                new ArchiveLanguage() { Code = "tr", Language ="tr-TR" },
                new ArchiveLanguage() { Code = "vi", Language ="vi-VN" },
                new ArchiveLanguage() { Code = "zh", Language="zh-CN" },
                new ArchiveLanguage() { Code = "zh", Language="zh-Hant" }//繁中
            };
        }

        private void ShowTrayIcon()
        {
            // Uses the icon of the running executable, and the menu texts come from
            // LanguageHelper, so the language must be loaded before this runs, as OnStartup does.
            notifyIcon = new NotifyIcon
            {
                Text = AppManager.Current.AppName,
                Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath),
                ContextMenu = new ContextMenu(),
                Visible = true
            };

            var showMenuItem = new MenuItem(LanguageHelper.GetValue("Key327"));
            var exitMenuItem = new MenuItem(LanguageHelper.GetValue("Key312"));

            notifyIcon.ContextMenu.MenuItems.AddRange(new[]
            {
                showMenuItem,
                exitMenuItem
            });

            notifyIcon.MouseDoubleClick += (sender, e) => ShowHomeView();
            showMenuItem.Click += (sender, e) => ShowHomeView();
            // Exit stops the helper process first, then Shutdown leads to OnExit, which releases
            // the mutex and reports usage.
            exitMenuItem.Click += (sender, e) =>
            {
                if (_frmFeedbackOpend)
                    return;
                KillVoiceChangerDown();
                Application.Current.Shutdown();
            };
        }

        /// <summary>
        /// 杀掉变声器辅助监听进程
        /// </summary>
        public static void KillVoiceChangerDown()
        {
            try
            {
                var pathTempExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VoiceChanger.Down.exe");
                if (File.Exists(pathTempExe))
                {
                    if (Process.GetProcessesByName("VoiceChanger.Down").Length != 0)
                    {
                        Process proc = Process.GetProcessesByName("VoiceChanger.Down").FirstOrDefault();
                        if (proc != null)
                        {
                            proc?.Kill();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return;
            }
        }
        /// <summary>
        /// If the window exists, it is made visible, activated and restored from minimized on the
        /// UI thread. Otherwise it is resolved and stored first, and the recursive call at the end
        /// then takes the first branch, so the recursion is one level deep; exceptions are ignored.
        /// </summary>
        public void ShowHomeView()
        {
            try
            {
                if (mainWindow != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Checked again on the UI thread before the window is touched.
                        if (mainWindow == null) return;
                        if (mainWindow.Visibility != Visibility.Visible)
                        {
                            mainWindow.Visibility = Visibility.Visible;
                        }
                        mainWindow?.Show();

                        mainWindow?.Activate();
                        mainWindow.WindowState = WindowState.Normal;
                    });
                }
                else
                {
                    mainWindow = Container.Resolve<NewMainView>();
                    Application.Current.MainWindow = mainWindow;
                    
                    // 如果是自动启动模式，需要手动初始化
                    if (_isAutoStart && !_autoStartInitialized && mainWindow.DataContext == null)
                    {
                        var viewModel = Container.Resolve<NewMainViewModel>();
                        mainWindow.DataContext = viewModel;
                        _autoStartInitialized = true;
                        
                        // 手动调用初始化
                        RegionManager.SetRegionManager(mainWindow, Container.Resolve<IRegionManager>());
                        RegionManager.UpdateRegions();
                        viewModel.AppInitialize();
                    }

                    ShowHomeView();
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// 创建隐藏的消息窗口，用于接收唤醒主窗口的消息
        /// </summary>
        private void CreateHiddenMessageWindow()
        {
            // Only autostart mode creates it, so a second launch can still bring up the app while
            // no main window exists.
            Dispatcher.Invoke(() =>
            {
                // A 1×1 popup tool window that receives messages without showing a visible window.
                var param = new HwndSourceParameters("HiddenMessageWindow")
                {
                    PositionX = 0,
                    PositionY = 0,
                    Width = 1,
                    Height = 1,
                    WindowStyle = unchecked((int)0x80000000), // WS_POPUP
                    ExtendedWindowStyle = 0x00000080 // WS_EX_TOOLWINDOW
                };

                _hiddenMessageWindow = new HwndSource(param);
                _hiddenMessageWindow.AddHook(WndProc);
            });
        }

        /// <summary>
        /// Answers WM_SHOWME, which a second instance broadcasts, by showing the home view; every
        /// message returns zero.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == NativeMethods.WM_SHOWME)
            {
                // 在UI线程中执行ShowHomeView
                Dispatcher.Invoke(() => ShowHomeView());
                handled = true;
            }

            return IntPtr.Zero;
        }

        #region 应用程序生命周期

        protected override async void OnStartup(StartupEventArgs e)
        {
            try
            {
                // An autostart argument counts only on the Official platform; on others the app
                // shuts down before the mutex and base startup, so no shell, tray icon or hotkeys
                // are set up and no process is left behind.
                if (e.Args.Length != 0 && e.Args[0].Trim().Equals("autostart", StringComparison.OrdinalIgnoreCase))
                {
                    if (_appConfigProvider.Platform == PublishPlatform.Official)
                    {
                        _isAutoStart = true;
                    }
                    else
                    {
                        Application.Current.Shutdown();
                        return;
                    }
                }

                // Owning the named mutex marks this process as the first copy; createdNew false
                // means another process holds it.
                mutex = new Mutex(true, "VoiceChanger.Shell.exe", out bool createdNew);
                if (!createdNew)
                {
                    // 广播唤醒已运行的实例 (HWND_BROADCAST)
                    NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.WM_SHOWME, IntPtr.Zero, IntPtr.Zero);
                    Application.Current.Shutdown();
                    return;
                }

                // An extra runtime check runs for one publish platform only.
                if (_appConfigProvider.Platform == PublishPlatform.Lenovo)
                {
                    InitWebViewInstall.JudgmentIsInstallWeb2Runtime();
                }

                // A helper process left over from an earlier run is stopped before anything
                // starts.
                KillVoiceChangerDown();
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
                // The language is restored before SettingService copies it and before the tray
                // menu texts are read.
                AppInfo.Current.LoadChangeLanuage();
                SettingService.Instance.LangCode = LanguageHelper.LangCode;
                SettingService.Instance.Language = LanguageHelper.UICulture_Name;
                TorlavexInitializer.StartupInit(_appConfigProvider);
                // Runs Prism's container setup, CreateShell and OnInitialized, so _isAutoStart
                // must already be set at this point.
                base.OnStartup(e);

                var services = new ServiceCollection();
                // The factory returns the shared Instance, so these subscriptions sit on the same
                // object OnExit unsubscribes from and disposes.
                services.AddSingleton<GlobalKeyboardHookService>(_ => GlobalKeyboardHookService.Instance);
                var serviceProvider = services.BuildServiceProvider();
                var keyboardHookService = serviceProvider.GetRequiredService<GlobalKeyboardHookService>();
                keyboardHookService.HotkeyPressed += OnHotkeyPressed;
                keyboardHookService.HotkeyDuplicateDetected += OnHotkeyDuplicateDetected;

                if (ShortcutHelper.IsRunningAsUwp())
                {
                    // A missing flag leaves desktopLinkCreated false; the flag is then stored as
                    // true, so later starts pass true.
                    AppManager.Current.DataManager.LocalStore.TryGet<bool>("desktop_lnk", out bool desktopLinkCreated);
                    ShortcutHelper.CreateUwpDesktopShortcut(desktopLinkCreated);
                    AppManager.Current.DataManager.LocalStore.Set<bool>("desktop_lnk", true);
                }

                ShowTrayIcon();
                // These handlers are attached only after base startup, so earlier failures reach
                // the catch below instead.
                DispatcherUnhandledException += App_DispatcherUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            }
            catch (Exception ex)
            {
                // Any failure in start-up, including one inside base.OnStartup, ends here with a
                // message box.
                MessageBox.Show(ex.Message, "应用程序错误", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// 慢加载操作
        /// </summary>
        protected override void OnInitialized()
        {
            // Autostart mode: no splash; set-up runs in the background, all errors are ignored,
            // and base.OnInitialized is called at once.
            if (_isAutoStart)
            {
                // 自动启动模式：静默初始化核心服务
                CreateHiddenMessageWindow();
                
                // 异步初始化核心服务（不阻塞）
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await TorlavexInitializer.MainWindowLoadedAsync();
                        // The download client is set up before the language, config, picture,
                        // model and music downloads that follow.
                        Down.OssExeDownloadManager.Instance.InitializeClient(VoiceOssHelp.Endpoint, "YOUR_OSS_ACCESS_KEY_ID", VoiceOssHelp.BucketName);

                        await DownLaodHelp.DownLangConfig();
                        await ConfigDownHelp.DownConfigInit();

                        // ConverItem is filled by DownConfigInit, so pictures are cached only
                        // after that call.
                        if (ConfigDownHelp.ConverItem.Count > 0)
                        {
                            try { Task.Run(() => { VoiceOssHelp.DownloadPicToCacheAsync(ConfigDownHelp.ConverItem); }); } catch { }
                        }
                        // These downloads are started without waiting, so the remote config load
                        // goes on alongside them.
                        try { Task.Run(() => { ConfigDownHelp.DownSystemOnnx("local_dmVjLTc2OC.zip"); }); } catch { }
                        try { Task.Run(() => { VoiceOssHelp.DownLoadControlMusic(); }); } catch { }

                        await Container.Resolve<IRemoteConfigurationService>()
                            .LoadConfigAsync(_remoteConfigUrl);

                        // 预加载设备和GPU
                        await Task.Run(() =>
                        {
                            var deviceService = Container.Resolve<IDeviceService>();
                            deviceService.InputDevices();
                            deviceService.OutputDevices();
                            deviceService.PreLoadGraphics();
                            deviceService.PreGetNvidiaGpuIndex();
                        });
                    }
                    catch
                    {
                    }
                });

                
                base.OnInitialized();
                return;
            }
            // Normal mode: the splash runs on the UI thread while initTask does the work on the
            // thread pool.
            var startWindow = new AppStartView();
            startWindow.Show();

            // 后台线程执行核心初始化
            var initTask = Task.Run(async () =>
            {
                // Moves the bar from 0 to 30 over about 31 × 50 ms, roughly 1.5 s; Invoke is
                // synchronous, so each lambda reads i before the loop moves on.
                for (int i = 0; i <= 30; i++)
                {
                    await Task.Delay(50);
                    startWindow.Dispatcher.Invoke(() => startWindow.SetProgressBarValue(i));
                }

                await TorlavexInitializer.MainWindowLoadedAsync();
                Down.OssExeDownloadManager.Instance.InitializeClient(VoiceOssHelp.Endpoint, "YOUR_OSS_ACCESS_KEY_ID", VoiceOssHelp.BucketName);
                await DownLaodHelp.DownLangConfig();
                await ConfigDownHelp.DownConfigInit();
                // Progress then goes to 40, waits one second and goes to 50, whatever the
                // downloads returned.
                startWindow.Dispatcher.Invoke(() => startWindow.SetProgressBarValue(40));
                await Task.Delay(1000);
                startWindow.Dispatcher.Invoke(() => startWindow.SetProgressBarValue(50));
                if (ConfigDownHelp.ConverItem.Count > 0)
                {
                    try
                    {
                        Task.Run(() => { VoiceOssHelp.DownloadPicToCacheAsync(ConfigDownHelp.ConverItem); });
                    }
                    catch (Exception ex)
                    {
                    }
                }

                try
                {
                    Task.Run(() => { ConfigDownHelp.DownSystemOnnx("local_dmVjLTc2OC.zip"); });
                }
                catch (Exception ex)
                {
                }

                try
                {
                    Task.Run(() => { VoiceOssHelp.DownLoadControlMusic(); });
                }
                catch (Exception ex)
                {
                }

                await Container.Resolve<IRemoteConfigurationService>()
                    .LoadConfigAsync(_remoteConfigUrl);

                // 预加载设备和GPU
                await Task.Run(() =>
                {
                    var deviceService = Container.Resolve<IDeviceService>();
                    deviceService.InputDevices();
                    deviceService.OutputDevices();
                    deviceService.PreLoadGraphics();
                    deviceService.PreGetNvidiaGpuIndex();
                });
                
                // The bar stops at 90, and after one more second the task ends and the
                // continuation closes the splash.
                startWindow.Dispatcher.Invoke(() => startWindow.SetProgressBarValue(90));
                // 添加1秒延迟
                await Task.Delay(1000);
            });



            // 处理UI更新
            initTask.ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    MessageBox.Show($"初始化异常：{t.Exception.Message}", "错误", MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }

                // 切换主窗口
                Current.Dispatcher.Invoke(() =>
                {
                    startWindow.Close();
                    // Only a main window whose view model implements IAppInitializeService gets
                    // AppInitialize, before the window is shown.
                    if (Current.MainWindow?.DataContext is IAppInitializeService viewModel)
                    {
                        viewModel.AppInitialize();
                    }

                    // Prism's base OnInitialized shows the main window only now, after the splash
                    // has closed.
                    base.OnInitialized();
                });
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void InitializeCoreServices()
        {
        }
        /// <summary>
        /// The mutex is released first, and the field is set to null in every case so it is never
        /// released twice; errors while releasing are ignored.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (mutex != null)
            {
                try
                {
                    mutex.ReleaseMutex();
                    mutex.Close();
                }
                catch (Exception ex)
                {
                }
                finally
                {
                    mutex = null;
                }
            }
            _steamPlatformService?.Dispose();
            AppSettings.Instance.Save();
            // The returned task is not awaited, so exit goes on straight away.
            Container?.Resolve<VoiceChanger.Shell.Manage.VoiceChangerManager>()?.StopAsync();
            CustomEventParams customEventParams = new CustomEventParams();
			// Usage time in seconds from GlobalTimer is sent as the "duration" field of a
			// "use_details" event.
			customEventParams["duration"] = VoiceChanger.Core.GlobalTimer.Instance.GetElapsedSeconds();
			AnalysisReport.AnalysisReportHelper.SendCustomDic("use_details", customEventParams);

            // Unsubscribes from the shared Instance before disposing it, since the handlers were
            // attached to that object in OnStartup.
            GlobalKeyboardHookService.Instance.HotkeyPressed -= OnHotkeyPressed;
            GlobalKeyboardHookService.Instance.HotkeyDuplicateDetected -= OnHotkeyDuplicateDetected;
            // 释放键盘钩子资源
            GlobalKeyboardHookService.Instance.Dispose();
            notifyIcon?.Dispose();
            base.OnExit(e);
        }
        #endregion

        #region 异常处理
        // 添加全局异常捕获
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                StringBuilder exStr = new StringBuilder();
                if (e.IsTerminating)
                {
                    exStr.Append($"程序发生致命错误，将终止，请联系运营商！\n");
                }

                exStr.Append($"捕获未处理异常：");
                // Both branches wrap the built text in a new Exception; the type check only picks
                // ToString or plain appending.
                if (e.ExceptionObject is Exception ex)
                {
                    exStr.Append(e.ExceptionObject.ToString());
                    Exception exception = new Exception(exStr.ToString());
                    AppManager.Current.Analysis.SendExceptionEvent(exception);
                }
                else
                {
                    exStr.Append(e.ExceptionObject);
                    Exception exception = new Exception(exStr.ToString());
                    AppManager.Current.Analysis.SendExceptionEvent(exception);
                }
            }
            catch
            {
                // 防止日志写入异常导致进一步崩溃
            }
        }

        // 添加任务异常捕获
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                // 标记异常已被观察，防止进程被终止
                e.SetObserved();
                AppManager.Current.Analysis.SendExceptionEvent(e.Exception);
            }
            catch
            {
            }
        }
        
        // 添加WPF UI线程异常捕获
        private void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // 标记为已处理，防止导致应用程序终止
                e.Handled = true;
                AppManager.Current.Analysis.SendExceptionEvent(e.Exception);
            }
            catch
            {
                // 防止日志写入异常导致进一步崩溃
            }
        }
        #endregion
    }
}

/*
 * Drives the main window: it fills the language list and the navigation menus, navigates the two
 * Prism regions, and keeps login and membership flags in sync with account events. Startup runs
 * through AppInitialize, which builds the menus and opens the real-time view, and through the
 * Loaded command, which checks audio devices, starts the virtual sound card install, asks for the
 * core download, and may suggest GPU inference or the GPU add-on. Menu selection goes through
 * Navigate, which also decides whether the voice changer panel stays live or is stopped. Account
 * handlers marshal onto the UI thread and write the shared SettingService and AppInfo flags.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torlavex.AppBase;
using System.Windows.Shell;
using VoiceChanger.Common.Help;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Pay;
using Prism.Events;
using Prism.Regions;
using Prism.Services;
using Prism.Services.Dialogs;
using VoiceChanger.AnalysisReport;
using VoiceChanger.Common;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Primitives;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Pay.Tools;
using VoiceChanger.Shell.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Views;
using DialogParameters = Prism.Services.Dialogs.DialogParameters;
using MessageBox = HandyControl.Controls.MessageBox;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using VoiceChanger.Core.Events;
using Prism.Ioc;
using Torlavex.Models.App;
using System.Linq;
using Torlavex.Analysis.Models;
using VoiceChanger.Common.Helper;
using System.Windows;
using System.Windows.Threading;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class NewMainViewModel : NavigationViewModel, IAppInitializeService
    {
        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Public, so code holding this view model can reach the same region manager; every
        /// navigation here goes through the "MainContentRegion" and "VoiceChangerContentRegion"
        /// names.
        /// </summary>
        public readonly IRegionManager _regionManager;

        private readonly VoiceChangerManager _voiceChanger;

        readonly IDialogService _dialogService;
        readonly IDeviceService _deviceService;
        readonly IOnnxFileService _onnxFileService;
        readonly ISteamPlatformService _steamService;
        /// <summary>
        /// Returns one fixed image path whatever the account state.
        /// </summary>
        public string AccountTypeImageStr
        {
            get => "pack://application:,,,/VoiceChanger.Shell;component/Images/Vip/Microsoft.png";
        }
        /// <summary>
        /// Filled by CreatUI with culture names and their two-letter codes; the picker selection
        /// feeds SelectLanguageCode.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<ArchiveLanguage> _archiveLanguages;
        /// <summary>
        /// True when LanguageHelper.LangCode does not contain "zh"; set in both Loaded and
        /// AppInitialize.
        /// </summary>
        [ObservableProperty]
        private bool _internationality;
        [ObservableProperty]
        private string _uICulture_Name = System.Globalization.CultureInfo.CurrentUICulture.Name;
        [ObservableProperty]
        private string _langCode = System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        /// <summary>
        /// Holds a culture name such as "de-DE" or the "取消" entry, not a two-letter code, because
        /// ChangeLangu matches it against ArchiveLanguage.Language.
        /// </summary>
        [ObservableProperty]
        private string _selectLanguageCode;

        /// <summary>
        /// The generated setter calls this only when the value actually changes, so choosing the
        /// same language again does not rerun ChangeLangu.
        /// </summary>
        partial void OnSelectLanguageCodeChanged(string value)
        {
            ChangeLangu();
        }

        /// <summary>
        /// Master list of all menu entries; ToolbarMenus and SettingMenus are filtered views over
        /// the same item objects.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MenuItemViewModel> _originalMenus = new ObservableCollection<MenuItemViewModel>();

        [ObservableProperty]
        private ObservableCollection<MenuItemViewModel> _toolbarMenus = new ObservableCollection<MenuItemViewModel>();

        [ObservableProperty]
        private ObservableCollection<MenuItemViewModel> _settingMenus = new ObservableCollection<MenuItemViewModel>();
        [ObservableProperty]
        private bool _isLogin;
        /// <summary>
        /// Static, so it is shared by all instances; each constructor call replaces it with a new
        /// client and registers that client for device endpoint notifications.
        /// </summary>
        private static AudioDeviceNotificationClient _client;
        public NewMainViewModel(IEventAggregator eventAggregator,
            IRegionManager regionManager,
            VoiceChangerManager voiceChanger,
            IDialogService dialogService,
            IDeviceService deviceService,
            IOnnxFileService onnxFileService,
            ISteamPlatformService steamService)
        {
            _eventAggregator = eventAggregator;
            _regionManager = regionManager;
            _voiceChanger = voiceChanger;
            _dialogService = dialogService;
            _deviceService = deviceService;
            _onnxFileService = onnxFileService;
            _steamService = steamService;
            // The client receives the event aggregator, and it is registered with the device
            // enumerator before CreatUI runs.
            _client = new AudioDeviceNotificationClient(eventAggregator);
            Infrastructure.Manager.MMDeviceManager.Instance.DeviceEnumerator.RegisterEndpointNotificationCallback(_client);
            CreatUI();
        }

         /// <summary>
         /// Generates LoadedCommand. The body contains no await, so the whole startup sequence runs
         /// on the calling thread, and each dialog it opens holds that thread until it closes.
         /// </summary>
         [RelayCommand]
        public async Task Loaded()
        {
            //验证大陆还是国际：
            Internationality = !LanguageHelper.LangCode.Contains("zh");
            // Removing each handler before adding it keeps a single subscription even when both
            // Loaded and AppInitialize run.
            AppManager.Current.Account.UserChanged -= Account_UserChanged;
            AppManager.Current.Account.UserChanged += Account_UserChanged; //账号VIP状态发生变化
            AppManager.Current.Account.LoginStateChanged -= Account_LoginStateChanged;
            AppManager.Current.Account.LoginStateChanged += Account_LoginStateChanged; //账号登陆状态发生变化
            AppManager.Current.Payment.GoodsWindowClosed -= Payment_GoodsWindowClosed;
            AppManager.Current.Payment.GoodsWindowClosed += Payment_GoodsWindowClosed;
            // Tips stay hidden for the whole block of startup checks and are turned back on once
            // the install dialog has been handled.
            MsgHelper.HideTips = true;
            // An empty registry value means no launch has been recorded yet. The current time is
            // stored and the run is flagged as a first install, which later stops ShowHomeVipTrip
            // from offering membership.
            var firstLaunchTime = RegistryHelper.GetValue<string>(UserAccountHelper.FirstLaunchTime, null, "");
            if (string.IsNullOrEmpty(firstLaunchTime))
            {
                RegistryHelper.SetValue(UserAccountHelper.FirstLaunchTime, DateTime.Now.ToString());

                AppInfo.Current.IsFirstInstall = true;
            }
            // True means the devices check passed and no device dialog is needed. The same value
            // goes into IsShowDeviceToast, which ShowHomeVipTrip requires to be true.
            var isNoShowDevice = _deviceService.CheckDeviceAvailable();
            UserAccountHelper.IsShowDeviceToast = isNoShowDevice;
            MainWindowLoadedAsync();
            if (!isNoShowDevice)
            {
                // Either button clears IsShowDeviceToast, but only OK persists the device choice
                // through AppSettings.Save.
                _dialogService.ShowDialog(nameof(DevicePresetView), callback: r =>
                {
                    if (r.Result != ButtonResult.OK)
                    {
                        UserAccountHelper.IsShowDeviceToast = false;
                        return;
                    }
                    UserAccountHelper.IsShowDeviceToast = false;

                    AppSettings.Instance.Save();
                });
                // Runs after the device dialog has closed, so the real-time view reloads its
                // device list with whatever the user picked.
                AfterDeviceToRefresh();
                ShowHomeVipTrip();
            }
            // Device detection is turned off after this first check, whatever its result.
            AppSettings.Instance.DeviceSettings.DeviceDetection = false;

            InitFloatWindow();
            // Each missing component adds its own flag to one parameter set, so one
            // InstallCoreView dialog covers both the sound card and the model download.
            var needInstallDialog = false;
            var parameters = new DialogParameters();
            if (!_deviceService.VerifyVirtualSoundCard())
            {
                try
                {
                    needInstallDialog = true;
                    parameters.Add("virtualCard", true);
                    var customEventData = new CustomEventParams
                    {
                        ["state"] = "start"
                    };
                    // A "start" event is reported before the install begins; the outcome is
                    // reported from the background task.
                    AnalysisReportHelper.SendCustomDic("virtualSoundInstall", customEventData);
                    // The install runs on the thread pool and is not awaited. The catch below
                    // covers only exceptions thrown while setting up and queuing it, not failures
                    // inside the task.
                    Task.Run(() =>
                    {
                        // The install result is turned into a text state through
                        // GetInstallDescription before it is reported under the same event name.
                        var result = _deviceService.InstallVirtualSoundCard();
                        var resultEventData = new CustomEventParams
                        {
                            ["state"] = _deviceService.GetInstallDescription(result)
                        };
                        AnalysisReportHelper.SendCustomDic("virtualSoundInstall", resultEventData);
                    });
                }
                catch (Exception ex)
                {
                    var customEventData = new CustomEventParams
                    {
                        ["state"] = "error",
                        ["info"] = ex.Message
                    };
                    AnalysisReportHelper.SendCustomDic("virtualSoundInstall", customEventData);
                }
            }

            //检测完成虚拟声卡安装减速动画
            _eventAggregator.GetEvent<VirtualCardInstallComplateEvent>().Publish();
            //验证vec762模型状态，放到最后资源下载
            if (!_onnxFileService.CheckDownloadVec762Onnx())
            {
                // The install dialog is also needed when the vec762 model has not been downloaded;
                // "vecDownload" tells the dialog to include it.
                needInstallDialog = true;
                parameters.Add("vecDownload", true);
            }

            //显示主界面后之后判断是否需要下载核心资源
            if (needInstallDialog)
            {

                // Opened with an empty callback, so the dialog result is ignored here.
                _dialogService.ShowDialog(nameof(InstallCoreView), parameters, x =>
                {
                });
            }
            MsgHelper.HideTips = false;

            //DLC检测提醒
            if (_deviceService.HasNvidiaGpu())
            {
                //rtx30系列以上显卡检测
                AppManager.Current.DataManager.LocalStore.TryGet<bool>("hasReminderSetup", out bool hasReminderSetup);
                // Shown only when an NVIDIA GPU is present, CUDA is installed and this reminder
                // has not been given before. OK switches AI inference to GPU, and the stored flag
                // is set whatever the answer, so the prompt appears only once.
                if (!hasReminderSetup && _steamService.CheckCudaInstalled())
                {
                    var tipsParameters = new DialogParameters
                    {
                        { "Key_Title", "Key_TitleTips" },
                        { "Key_Message", "Key_HasGpuAndDlcTips" },
                        { "Key_Confirm","Key_HasGpuAndDlcConfirmTips" }
                    };
                    _dialogService.ShowDialog(nameof(MessageTipsView), tipsParameters, x =>
                    {
                        if (x.Result != ButtonResult.OK)
                        {
                            return;
                        }
                        AppSettings.Instance.DeviceSettings.AiInferType = AiInferType.CUDA;
                    });
                    //保存是否已经提醒使用GPU提示过
                    AppManager.Current.DataManager.LocalStore.TrySet<bool>("hasReminderSetup", true);
                }


                //rtx30系列以上显卡检测
                AppManager.Current.DataManager.LocalStore.TryGet<bool>("hasReminderNoDlc", out bool hasReminderNoDlc);
                // The opposite case: a GPU without CUDA. OK opens the add-on page through
                // _steamService, and a separate stored key limits this prompt to one showing as
                // well.
                if (!hasReminderNoDlc && !_steamService.CheckCudaInstalled())
                {
                    var tipsParameters = new DialogParameters
                    {
                        { "Key_Title", "Key_TitleTips" },
                        { "Key_Message", "Key_HasGpuNoDlcTips" },
                        { "Key_Confirm","Key_HasGpuNoDlcConfirmTips" }
                    };
                    _dialogService.ShowDialog(nameof(MessageTipsView), tipsParameters, x =>
                    {
                        if (x.Result != ButtonResult.OK)
                        {
                            return;
                        }

                        _steamService.OpenSteamDlcView();
                    });
                    //保存是否已经提醒使用GPU提示过
                    AppManager.Current.DataManager.LocalStore.TrySet<bool>("hasReminderNoDlc", true);
                }
            }
        }
        #region 账号相关
        /// <summary>
        /// Generates UserLoginCommand. An existing session opens the user window and otherwise
        /// login starts; neither call is awaited.
        /// </summary>
        [RelayCommand]
        public async Task UserLogin(FrameworkElement parameter)
        {
            var name = AppManager.Current.Account.User.Name;

            if (AppManager.Current.Account.IsLogin)
            {
                AppManager.Current.Account.ShowUserWindow();
            }
            else
            {
                AppManager.Current.Account.LoginAsync();
            }
        }

        /// <summary>
        /// The four agreement addresses are written into the shared LegalInfo before the about
        /// window is opened for the current account.
        /// </summary>
        [RelayCommand]
        private void OpenAboutUs()
        {
            AppManager.Current.LegalInfo.UserAgreementUrl =
            "https://policy.example/moreapps/privacy_policy/app/protocol_windows_cn.html";
            AppManager.Current.LegalInfo.PrivacyPolicyUrl =
                //隐私政策
            "https://policy.example/moreapps/privacy_policy/app/policy_windows_cn.html";
            AppManager.Current.LegalInfo.VipAgreementUrl =
                //会员协议
            "https://policy.example/moreapps/privacy_policy/app/subscription_instructions_windows.html";
            AppManager.Current.LegalInfo.PromotionAgreementUrl =
                //优惠券协议
            "https://policy.example/moreapps/privacy_policy/app/coupon_rules_windows.html";

            AboutEx.OpenAboutWindowV2(AppManager.Current.Account);
        }

        /// <summary>
        /// Generates OpenVipCommand. Either an account login or a device login counts as logged in;
        /// without one, login starts instead of the VIP page.
        /// </summary>
        [RelayCommand]
        public void OpenVip()
        {
            LogHelper.Info("OpenVip 被调用");
            if (!AccountOrDeviceManage.Instance.IsAccountOrDeviceLogin())
            {
                LogHelper.Info("OpenVip: 未登录，调用登录");
                LoginHelper.Login();
            }
            else
            {
                LogHelper.Info("OpenVip: 已登录，显示VIP窗口");
                // The string arguments tag where the VIP page was opened from.
                UserAccountHelper.ShowVipView("vip_page", "direct", "home", "", null);
            }
        }

        #endregion
        #region 菜单界面:
        void InitializeMenu()
        {
            // CommandParameter holds the view name that Navigate passes to the region. Only this
            // first entry starts with IsActive set, and AppInitialize uses that to pick the
            // starting page.
            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item1"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_real-time vioce_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_real-time vioce@2x.png",
                CommandParameter = nameof(RealTimeVoiceChangeView),
                Group = "Toolbar",
                IsActive=true,
            });
            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item2"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_Soundboard_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_Soundboard@2x.png",
                CommandParameter = nameof(SoundLibraryView),
                Group = "Toolbar"
            });

            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item3"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_racord_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_racord@2x.png",
                CommandParameter = nameof(RecordingVoiceChangeView),
                Group = "Toolbar"
            });
            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item4"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_file_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_file@2x.png",
                CommandParameter = nameof(FileVoiceChangeView),
                Group = "Toolbar"
            });

            // Entries in the "Settings" group go to SettingMenus; the first four go to
            // ToolbarMenus.
            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item5"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_user guide_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_user guide@2x.png",
                CommandParameter = nameof(UserGuideView),
                Group = "Settings"
            });
            OriginalMenus.Add(new MenuItemViewModel
            {
                Title = LanguageHelper.GetValue("Main_item6"),
                Icon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_setting_default@2x.png",
                SeleIcon = "pack://application:,,,/VoiceChanger.Shell;component/Images/Home/ic_setting@2x.png",
                CommandParameter = nameof(SettingsView),
                Group = "Settings"
            });
            // The new collections hold the same item references as OriginalMenus, so an IsActive
            // change made through any one of them shows in all three.
            var toolbar = OriginalMenus.Where(x => x.Group == "Toolbar");
            ToolbarMenus = new ObservableCollection<MenuItemViewModel>(toolbar);

            var settings = OriginalMenus.Where(x => x.Group == "Settings");
            SettingMenus = new ObservableCollection<MenuItemViewModel>(settings);
        }
        //初始化UI 后执行，血的教训
        public void AppInitialize()
        {
            // Builds the menus before navigating, because the navigation callback looks up the
            // active item in OriginalMenus.
            InitializeMenu();
            //验证大陆还是国际：
            Internationality = !LanguageHelper.LangCode.Contains("zh");
            AppManager.Current.Account.UserChanged -= Account_UserChanged;
            AppManager.Current.Account.UserChanged += Account_UserChanged; //账号VIP状态发生变化
            AppManager.Current.Account.LoginStateChanged -= Account_LoginStateChanged;
            AppManager.Current.Account.LoginStateChanged += Account_LoginStateChanged; //账号登陆状态发生变化
            AppManager.Current.Payment.GoodsWindowClosed -= Payment_GoodsWindowClosed;
            AppManager.Current.Payment.GoodsWindowClosed += Payment_GoodsWindowClosed;

            // The region must already be registered by the window; AppInitialize depends on
            // running after the UI is created.
            var region = _regionManager.Regions["MainContentRegion"];

            //导航主界面：
            region.RequestNavigate(nameof(RealTimeVoiceChangeView), result =>
            {
                // Once the real-time view has loaded, Navigate runs with the active menu item.
                // That marks it active and fills the voice changer region as well.
                Navigate(OriginalMenus?.FirstOrDefault(i => i.IsActive));
            });

            // Starts automatic login in the background without waiting for it.
            MainWindowLoadedAsync();
        }

        /// <summary>
        /// Generates NavigateCommand, which the menu items bind to with themselves as the
        /// parameter.
        /// </summary>
        [RelayCommand]
        private void Navigate(MenuItemViewModel obj)
        {
            LogHelper.Info($"Navigate 被调用: {obj?.Title}, CommandParameter: {obj?.CommandParameter}");
            // Items without a target view are ignored, so nothing changes.
            if (obj == null || string.IsNullOrWhiteSpace(obj.CommandParameter))
                return;

            // The item is marked active before the region changes.
            SetMenuActive(obj, () => OriginalMenus.FirstOrDefault(x => x.IsActive));

            _regionManager.Regions["MainContentRegion"].RequestNavigate(obj.CommandParameter);

            // Only these two pages show the live voice changer panel.
            var realTimeChange = new string[]
            {
                nameof(RealTimeVoiceChangeView),
                nameof(SoundLibraryView) 
            };
            var isShowChange = realTimeChange.Contains(obj.CommandParameter);

            // For example, choosing SoundLibraryView loads VoiceChangerView and lets the float
            // helper run. Choosing SettingsView stops the voice changer without awaiting it, puts
            // EmptyView in the panel and stops the float helper.
            if (isShowChange)
            {
                _regionManager.RequestNavigate("VoiceChangerContentRegion", nameof(VoiceChangerView));
                FloatVoiceHelp.Current.IsStop = false;
            }
            else
            {
                _voiceChanger.StopAsync();
                _regionManager.RequestNavigate("VoiceChangerContentRegion", nameof(EmptyView));
                FloatVoiceHelp.Current.IsStop = true;
            }
        }

        /// <summary>
        /// Clears IsActive on every other item and sets it on the chosen one, leaving exactly one
        /// active entry. Identity is by reference. The function argument is not called.
        /// </summary>
        private void SetMenuActive(MenuItemViewModel menuItem, Func<MenuItemViewModel> beforeActivedItem)
        {
            if (menuItem == null)
                return;
            foreach (var item in OriginalMenus)
            {
                if (item != menuItem && item.IsActive)
                {
                    item.IsActive = false;
                }
            }
            menuItem.IsActive = true;
        }
        #endregion
        #region 创建UI界面
        /// <summary>
        /// 创建界面
        /// </summary>
        public void CreatUI()
        {
            // Each entry pairs a two-letter code with the culture name the picker shows. zh-CN and
            // zh-Hant share the code "zh". The "取消" entry with code "0" is the cancel choice that
            // ChangeLangu checks for.
            ArchiveLanguages = new ObservableCollection<ArchiveLanguage>()
            {
                new ArchiveLanguage() { Code = "ar", Language = "ar-SA" },
                new ArchiveLanguage() { Code = "bn", Language = "bn-BD" },
                new ArchiveLanguage() { Code = "de", Language = "de-DE" },
                new ArchiveLanguage() { Code = "en", Language = "en-US" },
                new ArchiveLanguage() { Code = "es", Language = "es-ES" },
                new ArchiveLanguage() { Code = "fr", Language = "fr-FR" },
                new ArchiveLanguage() { Code = "hi", Language = "hi-IN" },
                new ArchiveLanguage() { Code = "id", Language = "id-ID" },
                new ArchiveLanguage() { Code = "it", Language = "it-IT" },
                new ArchiveLanguage() { Code = "ja", Language = "ja-JP" },
                new ArchiveLanguage() { Code = "ko", Language = "ko-KR" },
                new ArchiveLanguage() { Code = "pt", Language = "pt-PT" },
                new ArchiveLanguage() { Code = "ru", Language = "ru-RU" },
                new ArchiveLanguage() { Code = "th", Language = "th-TH" },
                new ArchiveLanguage() { Code = "tr", Language = "tr-TR" },
                new ArchiveLanguage() { Code = "vi", Language = "vi-VN" },
                new ArchiveLanguage() { Code = "zh", Language = "zh-CN" },
                new ArchiveLanguage() { Code = "zh", Language = "zh-Hant" },
                new ArchiveLanguage() { Code = "0", Language = "取消" }
            };

            // The displayed culture and code are read back from LanguageHelper, so they reflect
            // any language already in effect.
            UICulture_Name = LanguageHelper.UICulture_Name;
            LangCode = LanguageHelper.LangCode;
        }
        public void ChangeLangu()
        {
            try
            {
                // A real selection sets both the culture name and the two-letter code in
                // LanguageHelper, then stores the choice in the registry. For example, "ja-JP"
                // gives code "ja".
                if (SelectLanguageCode != "取消")
                {
                    UICulture_Name = SelectLanguageCode;
                    //切换语言
                    LanguageHelper.UICulture_Name = SelectLanguageCode;
                    //切换语言
                    var LangCode = ArchiveLanguages.Where(lang => lang.Language == SelectLanguageCode).Select(lang => lang.Code).FirstOrDefault();
                    // The first entry with a matching culture name supplies the code; when none
                    // matches, the code becomes null.
                    LanguageHelper.LangCode = LangCode;
                    RegistryHelper.SetValue("maunChangeLanguage", SelectLanguageCode);
                }
                else
                {
                    // Choosing cancel leaves the current language unchanged and stores an empty
                    // value under the same registry key.
                    RegistryHelper.SetValue("maunChangeLanguage", "");
                }

            }
            catch (Exception ex)
            {

            }
        }

        #endregion

        public Task MainWindowLoadedAsync()
        {
            // LoginLoad is async void, so this task finishes when LoginLoad reaches its first
            // await, not when login completes.
            return Task.Run(async () =>
            {
                LoginLoad();
            });
        }

        private async void LoginLoad()
        {
            try
            {
                // Tries automatic login from the cache or by device. Any exception is swallowed,
                // so failure leaves the logged-out state as it was.
                await Torlavex.AppBase.Account.EvritraDeviceEx.TryAutoLoginWithCacheOrEvritraDeviceAsync(Torlavex.AppBase.AppManager.Current.Account);
            }
            catch (Exception ex)
            {
            }
        }


        public void TestVipChanage()
        {
            var delayTimer = new System.Windows.Threading.DispatcherTimer();
            delayTimer.Interval = TimeSpan.FromMilliseconds(60000);
            delayTimer.Tick += (sender, e) =>
            {
                delayTimer.Stop();
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    AppManager.Current.Account.User.IsVip = true;
                    SettingService.Instance.IsVip = AppManager.Current.Account.User.IsVip;
                }));
            };
            delayTimer.Start();
        }

        private void Account_UserChanged(object sender, EventArgs e)
        {
            try
            {
                // Invoke runs the update synchronously on the UI thread. When there is no
                // Application the update is skipped.
                Application.Current?.Dispatcher.Invoke(() =>
                {
                    SettingService.Instance.IsVip = AppManager.Current.Account.User.IsVip;
                    //会员是独享，必须先保证账号的会员状态生效，没有会员再检测设备会员
                    if (SettingService.Instance.IsVip)
                    {
                        // Account membership wins, and the device check is skipped.
                        AppInfo.Current.IsShowVipWindow = false;
                        return;
                    }
                    //使用设备id查询是否为会员
                    if (DeviceUserHelp.Instance.IsDeviceUserVip())
                    {
                        // Without account membership, device membership can still turn on VIP and
                        // hide the VIP window.
                        SettingService.Instance.IsVip = true;
                        AppInfo.Current.IsShowVipWindow = false;
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }

        private void Account_LoginStateChanged(object sender, EventArgs e)
        {
            try
            {
                // Queued on the UI thread without waiting. On that one platform a device login
                // also counts as logged in; elsewhere only the account login state counts.
                Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (AppInfo.Current.Platform == PublishPlatform.AntiqueSelfServiceMachine)
                    {
                        IsLogin = AccountOrDeviceManage.Instance.IsAccountOrDeviceLogin();
                    }
                    else
                    {
                        IsLogin = AppManager.Current.Account.IsLogin;
                    }
                })); 
            }
            catch (Exception ex)
            {
            }
        }

        public void LoadMicrosoftStoreProduct()
        {
            try
            {
                // Both loaders only queue LoadProducct on the thread pool; the surrounding try
                // covers the queuing, not the work.
                Task.Run(() =>
                {
                    LoadProducct();
                });
            }
            catch
            {
            }
        }
        public void LoadNormalProducts()
        {
            try
            {
                Task.Run(() =>
                {
                    LoadProducct();
                });
            }
            catch
            {
            }
        }

        public async Task LoadProducct()
        {
            try
            {
                LogHelper.Info($"[开机自启验证] LoadProducct 方法被调用, Platform={AppInfo.Current.Platform}, PriceGroupName={AppInfo.Current.PriceGroupName}");
            }
            catch (Exception ex)
            {
                LogHelper.Info($"[开机自启验证] LoadProducct 异常: {ex.Message}");
            }
        }
        public void ShowHomeVipTrip()
        {
            // Offers membership only when every condition holds: not a first install, a non-empty
            // purchase list, the home offer not yet used, the devices check passed, and the user
            // not already VIP.
            if (!AppInfo.Current.IsFirstInstall
                && PayHelp.GoodsPurchaseList != null
                && PayHelp.GoodsPurchaseList.Count > 0
                && UserAccountHelper.IsCanShowHomeVip
                && UserAccountHelper.IsShowDeviceToast
                && !AppManager.Current.Account.User.IsVip)
            {
                // Cleared first, so this offer happens once per flag value.
                UserAccountHelper.IsCanShowHomeVip = false;
                // The flag is raised and then cleared in the same UI-thread action, so it is left
                // false afterwards.
                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                {
                    AppInfo.Current.IsShowVipWindow = true;
                    AppInfo.Current.IsShowVipWindow = false;
                }));
            }
        }
        private void Payment_GoodsWindowClosed(object sender, GoodsWindowClosedEventArgs e)
        {
        }

        #region 变声home页面
        public void InitFloatWindow()
        {
            // Works only when VoiceChangerView is among the active views of the voice changer
            // region; otherwise the float window is not set up.
            var region = _regionManager.Regions["VoiceChangerContentRegion"];

            var VoiceChangerContentControl = region.ActiveViews.FirstOrDefault(v => v is VoiceChangerView) as VoiceChangerView;
            if (VoiceChangerContentControl != null)
            {
                var viewModel = VoiceChangerContentControl.DataContext as VoiceChangerViewModel;
                UserAccountHelper.InitFloatWindow(_eventAggregator, viewModel, _voiceChanger, _regionManager);
            }
        }
        #endregion

        #region DeviceToast
        /// <summary>
        /// 设备切换，提示刷新设备列表
        /// </summary>
        public void AfterDeviceToRefresh()
        {
            var region = _regionManager.Regions["MainContentRegion"];
            // Only the first active view of the main region is checked, and the list reloads only
            // when that view is the real-time page.
            var current = region.ActiveViews.FirstOrDefault();
            if (current is RealTimeVoiceChangeView RealTimeVoiceChangeView)
            {
                var viewModel = RealTimeVoiceChangeView.DataContext as RealTimeVoiceChangeViewModel;
                viewModel.LoadNextPage();
            }
        }

        /// <summary>
        /// 设备Toast
        /// </summary>
        public void ShowChoseDeviceToastAsync()
        {
            // Shows the tips dialog only when no output device ID has been chosen.
            if (AppSettings.Instance.DeviceSettings.OutputDevice?.MMDeviceID == null)
            {
                _dialogService.ShowDialog(nameof(DeviceSettingTipsView), r => DeviceSettingTipsCallback(r));
            }
        }

        private void DeviceSettingTipsCallback(IDialogResult result)
        {
            // Any result other than OK ends the chain; OK opens the device preset dialog.
            if (result.Result != ButtonResult.OK)
            {
                return;
            }
            _dialogService.ShowDialog(nameof(DevicePresetView));
        }

        #endregion

    }
}

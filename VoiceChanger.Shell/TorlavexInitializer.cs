/*
 * Wires up the Torlavex app base at startup. It registers the account, data and payment managers,
 * builds the app config from the provider, then picks login and payment methods by the provider's
 * publish platform. StartupInit also registers the VIP purchase window and a close handler that
 * opens a retention offer on non-Lenovo builds when no payment was made. MainWindowLoadedAsync is
 * a separate step that starts analytics off the calling thread.
 */
using System;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.Common;
using Torlavex.Models.App;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Data;
using Torlavex.AppBase.Pay;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Core.Models;
using VoiceChanger.Pay.ViewModel;
using VoiceChanger.Pay.View;

namespace VoiceChanger.Shell;
public class TorlavexInitializer
{


    /// <summary>
    /// 初始化
    /// </summary>
    public async static void StartupInit(IAppConfigProvider appConfigProvider)
    {

        AppManager.Current.EnabledDevLogs();
        TorlavexDev.Logger.Info($"程序启动", "OnStartup");
        // Registration is nested. The account manager is registered into the Ioc container first,
        // its return value feeds the data manager registration, and that result feeds the payment
        // manager registration.
        AppIocEx.RegisterPaymentManager<PaymentManager>(
            AppIocEx.RegisterDataManager<DataManager>(
        AppIocEx.RegisterAccountManager<AccountManager>(
            AppManager.Current.Ioc)));




        // App identity comes entirely from the provider; the WonderfulApiKey value becomes the
        // Torlavex API key.
        AppInfo appInfo = new AppInfo
        {
            AppIcon = appConfigProvider.AppIconUri,
            AppName = appConfigProvider.AppName,
            Version = appConfigProvider.Version,
            Package = appConfigProvider.Package,
            Platform = appConfigProvider.Platform,
            TorlavexApiKey = appConfigProvider.WonderfulApiKey,

        };

        // CompanyEntity is left at the enum's default value; only the A/B test download URL is
        // taken from the provider.
        AppConfig appConfig = new AppConfig
        {
            CompanyInfo = new CompanyInfo
            {
                CompanyEntity = default(CompanyEntityType),
            },
            AppInfo = appInfo,
            ABTestConfig = new ABTestConfig
            {
                DownloadUrl = appConfigProvider.ABTestDownloadUrl,
            }
        };
        AppManager.Current.SetAppConfig(appConfig);

        RegisterLoginType(appConfigProvider);
        RegisterPayType(appConfigProvider);

        // Registers the classic VIP purchase view as the goods window, subscribes the close
        // handler, and turns on automatic QR-code payment state querying, in that order.
        AppManager.Current.Payment.RegisterGoodsWindow<ClassicVipPurchaseView, ClassicVipPurchaseViewModel>();
        AppManager.Current.Payment.GoodsWindowClosed += Payment_GoodsWindowClosed;
        AppManager.Current.Payment.AutoQueryQrcodePayState();

        //默认关闭支付相关的分析
        Torlavex.AppBase.Common.PayAnalysisEx.DisabledClientPayAnalysis(AppManager.Current);
    }

    /// <summary>
    /// Vip购买窗口关闭
    /// </summary>
    private static void Payment_GoodsWindowClosed(object? sender, GoodsWindowClosedEventArgs e)
    {
        // Reacts only when the classic purchase window closed without a successful payment; a
        // successful purchase or any other goods window is ignored.
        if (!e.PaySuccess && e.Window.GetType() == typeof(ClassicVipPurchaseView))
        {
            // Lenovo builds never get the retention window. Other platforms open it over the main
            // window, with a mask on that owner and a page-source tag naming this trigger.
            if (AppManager.Current.AppInfo.Platform != Torlavex.Models.App.PublishPlatform.Lenovo)
            {
                Torlavex.AppBase.AppManager.Current.Payment.OpenCustomGoodsWindow<Pay.View.VipRetainView, Pay.ViewModel.VipRetainViewModel>(
                 System.Windows.Application.Current.MainWindow,
                     new Torlavex.AppBase.Common.GoodsWindowSettings
                     {
                         PageSource = "主VIP关闭",
                     IsMaskOverlayVisibleOnOwnerWindow = true,
                     });
            }
        }
    }

    /// <summary>
    /// 注册支付方式
    /// </summary>
    /// <param name="appConfigProvider"></param>
    private static void RegisterPayType(IAppConfigProvider appConfigProvider)
    {
        IAppPayConfigProvider config = appConfigProvider.AsPayConfig();

        // Lenovo gets Lenovo QR payment built from the store config. Official and None register no
        // payment method here. Every other platform gets WeChat and Alipay QR payment using the
        // app IDs from the pay config.
        switch (appConfigProvider.Platform)
        {
            case Torlavex.Models.App.PublishPlatform.Lenovo:
              
              
                var storeConfig = appConfigProvider.AsStoreConfig();
                AppManager.Current.Payment.RegisterLenovoQrcodePayV1(new LenovoPayConfig
                {
                    AppId = storeConfig.LenovoAppId,
                    MchId = storeConfig.LenovoMchId,
                    Key = storeConfig.LenovoPrivateKey,
                });

                break;
            case Torlavex.Models.App.PublishPlatform.Official:

                break;
            case Torlavex.Models.App.PublishPlatform.None:

                break;
            default:
                AppManager.Current.Payment.RegisterWxQrcodePay(new WxQrcodePayConfig { AppId = config.WxAppId });
                AppManager.Current.Payment.RegisterAliQrcodePay(new AliQrcodePayConfig { AppId = config.AliAppId });
                break;
        }

    }

    /// <summary>
    /// 注册登录方式
    /// </summary>
    /// <param name="appConfigProvider"></param>
    private static void RegisterLoginType(IAppConfigProvider appConfigProvider)
    {
        IAppPayConfigProvider config = appConfigProvider.AsPayConfig();
        // The Use... call in each case decides which registered account is active. For Official
        // and the default case a Torlavex device account is also registered, but its VIP info is
        // switched off.
        switch (appConfigProvider.Platform)
        {
            case Torlavex.Models.App.PublishPlatform.Lenovo:
                //注册联想账户
                var lenovoConfig = appConfigProvider.AsStoreConfig();
                // Both Lenovo account types get the same AppId, MchId and private key and are
                // registered only when a store config exists; UseLenovoAccount is still called
                // either way.
                if (lenovoConfig is not null)
                {
                    AppManager.Current.Account.RegisterLenovoAccount(options =>
                    {
                        options.ApiConfig = new LenovoConfig
                        {
                            AppId = lenovoConfig.LenovoAppId,
                            MchId = lenovoConfig.LenovoMchId,
                            PrivateKey = lenovoConfig.LenovoPrivateKey,
                        };

                    });
                    AppManager.Current.Account.RegisterLenovoDeviceAccount(options =>
                    {
                        options.ApiConfig = new LenovoConfig
                        {
                            AppId = lenovoConfig.LenovoAppId,
                            MchId = lenovoConfig.LenovoMchId,
                            PrivateKey = lenovoConfig.LenovoPrivateKey,
                        };
                    });
                }
             
                 AppManager.Current.Account.UseLenovoAccount();
                break;
            case Torlavex.Models.App.PublishPlatform.Official:
                AppManager.Current.Account.RegisterWxOfficialAccount(options =>
                {
                    options.Config = new WxOfficialQrcodeLoginConfig();
                });
                AppManager.Current.Account.RegisterTorlavexDeviceAccount();
                AppManager.Current.Account.UseWxOfficialAccount();
                AppManager.Current.Account.EnableUsingTorlavexDeviceVipInfo(false);
                break;
            case Torlavex.Models.App.PublishPlatform.None:
                break;
            default:
                AppManager.Current.Account.RegisterWxAliAccount();
                AppManager.Current.Account.RegisterTorlavexDeviceAccount();
                AppManager.Current.Account.UseWxAliAccount();
                AppManager.Current.Account.EnableUsingTorlavexDeviceVipInfo(false);
                break;
        }
    }

    /// <summary>
    /// Task.Run with an async lambda returns a task that finishes only after InitAnalysisAsync
    /// completes, so awaiting it waits for analytics init while that work runs off the caller's
    /// thread.
    /// </summary>
    public static async Task MainWindowLoadedAsync()
    {

        await Task.Run(async () =>
        {
            AnalysisInitConfig analysisConfig = SEMHelp.SemLocationManage.Current.GetLocationDateModel();
            await AppManager.Current.InitAnalysisAsync();

        });


    }


}

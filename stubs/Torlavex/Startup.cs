// Stand-in for the maker's framework (Torlavex.AppBase, .Data, .Account, .Pay, .Analysis, Torlavex.Models.App):
// the start-up members the voice changer's TorlavexInitializer and App call. Registrations are kept, the
// app config sets the app identity, LocalStore really stores values in a local JSON file, analysis writes to
// the trace log. The sign-in and pay kinds registered here call the maker's servers, so they refuse.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Data;
using Torlavex.AppBase.Data.Stores;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public AppIoc Ioc { get; } = new AppIoc();

        public DataManager DataManager { get; } = new DataManager();

        public AppConfig AppConfig { get; private set; }

        public void EnabledDevLogs() { }

        public void SetAppConfig(AppConfig config)
        {
            AppConfig = config;
            AppInfo = config.AppInfo;
        }

        public Task InitAnalysisAsync()
        {
            Trace.WriteLine($"[Analysis] init {AppInfo?.AppName} {AppInfo?.Version}");
            return Task.CompletedTask;
        }
    }

    /// <summary>The framework's service registry: one instance per service type.</summary>
    public partial class AppIoc
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public AppIoc Register<TService>(TService instance)
        {
            lock (_services) _services[typeof(TService)] = instance;
            return this;
        }

        public TService Get<TService>()
        {
            lock (_services) return _services.TryGetValue(typeof(TService), out var s) ? (TService)s : default;
        }
    }

    public static partial class AppIocEx
    {
        public static AppIoc RegisterAccountManager<T>(AppIoc ioc) where T : IAccountManager, new() => ioc.Register<IAccountManager>(new T());
        public static AppIoc RegisterDataManager<T>(AppIoc ioc) where T : DataManager, new() => ioc.Register<DataManager>(new T());
        public static AppIoc RegisterPaymentManager<T>(AppIoc ioc) where T : IPaymentManager, new() => ioc.Register<IPaymentManager>(new T());
    }
}

namespace Torlavex.AppBase.Data
{
    public partial class DataManager
    {
        public LocalStore LocalStore { get; } = new LocalStore();
    }
}

namespace Torlavex.AppBase.Data.Stores
{
    /// <summary>Values kept by key in a JSON file under the roaming app-data folder.</summary>
    public partial class LocalStore
    {
        private readonly object _sync = new object();

        public string FilePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Torlavex", "localstore.json");

        private JObject Load() => File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();

        public JToken Get(string key)
        {
            lock (_sync) return Load()[key];
        }

        public void Set(string key, JToken value)
        {
            lock (_sync)
            {
                var all = Load();
                all[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.WriteAllText(FilePath, all.ToString(Formatting.None));
            }
        }
    }
}

namespace Torlavex.AppBase.Data.Extensions
{
    public static partial class LocalStoreEx
    {
        public static bool TryGet<T>(this LocalStore store, string key, out T value)
        {
            var token = store.Get(key);
            value = token == null ? default : token.ToObject<T>();
            return token != null;
        }

        public static void Set<T>(this LocalStore store, string key, T value) => store.Set(key, value == null ? JValue.CreateNull() : JToken.FromObject(value));
    }
}

namespace Torlavex.Common
{
    public partial class AppInfo
    {
        public string AppIcon { get; set; }
    }

    public static partial class TorlavexDev
    {
        public static partial class Logger
        {
            public static void Info(string message, string tag) => Trace.WriteLine($"INFO {tag}: {message}");
        }
    }
}

namespace Torlavex.Models.App
{
    public enum CompanyEntityType
    {
        Default,
    }

    public partial class CompanyInfo
    {
        public CompanyEntityType CompanyEntity { get; set; }
    }

    public partial class ABTestConfig
    {
        public string DownloadUrl { get; set; }
    }

    public partial class AppConfig
    {
        public CompanyInfo CompanyInfo { get; set; }
        public Torlavex.Common.AppInfo AppInfo { get; set; }
        public ABTestConfig ABTestConfig { get; set; }
    }

    /// <summary>Where the install came from, handed to the analysis.</summary>
    public partial class AnalysisInitConfig
    {
        public string Channel { get; set; }
    }
}

namespace Torlavex.Analysis
{
    public partial class AnalysisManager
    {
        public void SendExceptionEvent(Exception ex) => Trace.WriteLine($"[Analysis] exception {ex}");
    }
}

namespace Torlavex.AppBase.Account
{
    public partial class LenovoConfig
    {
        public string AppId { get; set; }
        public string MchId { get; set; }
        public string PrivateKey { get; set; }
    }

    public partial class LenovoAccountOptions
    {
        public LenovoConfig ApiConfig { get; set; }
    }

    public partial class WxOfficialQrcodeLoginConfig
    {
    }

    public partial class WxOfficialAccountOptions
    {
        public WxOfficialQrcodeLoginConfig Config { get; set; }
    }

    /// <summary>A sign-in kind of the maker's servers: not reachable here, so signing in is refused.</summary>
    public partial class ServerAccount : IAccount
    {
        public ServerAccount(string name, object config = null) { Name = name; Config = config; }
        public string Name { get; }
        public object Config { get; }
        public bool KeepLogin => false;
        public Task<User> LoginAsync(Window parentWindow = null) => throw new LoginException($"{Name}: the sign-in server is not reachable");
        public Task LogoutAsync() => Task.CompletedTask;
        public Task<User> UpdateUserAsync(User user) => Task.FromResult(user);
    }

    public static partial class AccountManagerRegisterEx
    {
        private static void Register(IAccountManager m, string name, object config = null) => m.RegisterAccount(name, new ServerAccount(name, config));

        public static void RegisterLenovoAccount(this IAccountManager m, Action<LenovoAccountOptions> init) => Register(m, "Lenovo", Options(init));
        public static void RegisterLenovoDeviceAccount(this IAccountManager m, Action<LenovoAccountOptions> init) => Register(m, "LenovoDevice", Options(init));
        public static void RegisterWxOfficialAccount(this IAccountManager m, Action<WxOfficialAccountOptions> init) => Register(m, "WxOfficial", Options(init));
        public static void RegisterTorlavexDeviceAccount(this IAccountManager m) => Register(m, "TorlavexDevice");
        public static void RegisterWxAliAccount(this IAccountManager m) => Register(m, "WxAli");
        public static void UseLenovoAccount(this IAccountManager m) => m.SetCurrentAccount("Lenovo");
        public static void UseWxOfficialAccount(this IAccountManager m) => m.SetCurrentAccount("WxOfficial");
        public static void UseWxAliAccount(this IAccountManager m) => m.SetCurrentAccount("WxAli");
        public static void EnableUsingTorlavexDeviceVipInfo(this IAccountManager m, bool enabled) { }

        private static T Options<T>(Action<T> init) where T : new()
        {
            var options = new T();
            init?.Invoke(options);
            return options;
        }
    }
}

namespace Torlavex.AppBase.Common
{
    public partial class GoodsWindowSettings
    {
        public string PageSource { get; set; }
        public bool IsMaskOverlayVisibleOnOwnerWindow { get; set; }
    }

    public static partial class PayAnalysisEx
    {
        public static void DisabledClientPayAnalysis(AppManager app) { }
    }
}

namespace Torlavex.AppBase.Pay
{
    public partial class WxQrcodePayConfig
    {
        public string AppId { get; set; }
    }

    public partial class AliQrcodePayConfig
    {
        public string AppId { get; set; }
    }

    public partial class LenovoPayConfig
    {
        public string AppId { get; set; }
        public string MchId { get; set; }
        public string Key { get; set; }
    }

    public partial class GoodsWindowClosedEventArgs : EventArgs
    {
        private readonly object _window; // object: Mono loads this type without WPF
        public GoodsWindowClosedEventArgs(Window window, bool paySuccess) { _window = window; PaySuccess = paySuccess; }
        public Window Window => (Window)_window;
        public bool PaySuccess { get; }
    }

    /// <summary>A QR pay kind of the maker's pay server: not reachable here, so no order is made and nothing is paid.</summary>
    public partial class ServerQrcodePay : IQrcodePay
    {
        public ServerQrcodePay(object config) => Config = config;
        public object Config { get; }
        public Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods) => throw new PaymentException("the pay server is not reachable");
        public Task<PayState> QueryPayStateAsync(QrcodeModel model) => Task.FromResult(PayState.Waiting);
    }

    public static partial class PaymentManagerRegisterEx
    {
        public static void RegisterWxQrcodePay(this IPaymentManager m, WxQrcodePayConfig config) => m.RegisterQrcodePay(PayType.cn_wechat, new ServerQrcodePay(config));
        public static void RegisterAliQrcodePay(this IPaymentManager m, AliQrcodePayConfig config) => m.RegisterQrcodePay(PayType.cn_alipay, new ServerQrcodePay(config));
        public static void RegisterLenovoQrcodePayV1(this IPaymentManager m, LenovoPayConfig config) { }
    }

    public partial interface IPaymentManager
    {
        event EventHandler<GoodsWindowClosedEventArgs> GoodsWindowClosed;
        void AutoQueryQrcodePayState();
    }

    public partial class PaymentManager
    {
        private Func<object> _goodsView; // object: Mono loads this type without WPF
        private Func<GoodsWindowVm> _goodsViewModel;

        public event EventHandler<GoodsWindowClosedEventArgs> GoodsWindowClosed;

        public void AutoQueryQrcodePayState() { }

        internal void SetGoodsWindow(Func<object> view, Func<GoodsWindowVm> viewModel) { _goodsView = view; _goodsViewModel = viewModel; }

        internal bool? OpenGoodsWindow(object owner, GoodsWindowSettings settings) =>
            _goodsView == null ? null : Open(_goodsView(), _goodsViewModel(), owner, settings);

        internal bool? Open(object view, GoodsWindowVm viewModel, object owner, GoodsWindowSettings settings)
        {
            var window = (Window)view;
            viewModel.Source = settings?.PageSource;
            viewModel.Window = window;
            if (owner is Window o && o.IsVisible) window.Owner = o;
            window.Closed += (s, e) => GoodsWindowClosed?.Invoke(this, new GoodsWindowClosedEventArgs(window, false));
            return window.ShowDialog();
        }
    }
}

namespace Torlavex.AppBase
{
    /// <summary>The goods-window members that name WPF types, kept out of PaymentManager so that it loads under Mono.</summary>
    public static partial class PaymentManagerGoodsWindowEx
    {
        public static void RegisterGoodsWindow<TView, TViewModel>(this IPaymentManager m) where TView : Window, new() where TViewModel : GoodsWindowVm, new() =>
            ((PaymentManager)m).SetGoodsWindow(() => new TView(), () => new TViewModel());

        /// <summary>Shows the registered goods window modally; null when none is registered.</summary>
        public static bool? OpenGoodsWindow(this IPaymentManager m, Window owner = null, GoodsWindowSettings settings = null) =>
            ((PaymentManager)m).OpenGoodsWindow(owner, settings);

        /// <summary>Shows the given goods window modally; true when it closed with a true result.</summary>
        public static bool OpenCustomGoodsWindow<TView, TViewModel>(this IPaymentManager m, Window owner, GoodsWindowSettings settings) where TView : Window, new() where TViewModel : GoodsWindowVm, new() =>
            ((PaymentManager)m).Open(new TView(), new TViewModel(), owner, settings) == true;
    }
}

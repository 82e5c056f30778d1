// Stand-in for the maker's framework (Torlavex.UI.Mvvm, Torlavex.AppBase.Pay, Torlavex.Analysis): the view-model
// base of the membership screens (goods, pay type, QR-code order), the billing stand-in's goods lookup and QR
// orders, and analysis events written to the trace log. The goods come from Catalogue below: the billing
// stand-in's own small goods list, in place of the maker's goods server. A QR order needs a signed-in user and a
// registered QR pay kind; nothing is ever marked paid. Members that carry WPF types stay non-virtual and keep
// object fields, so the view-model logic also loads where PresentationFramework cannot (tests under Mono).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Torlavex.Analysis;
using Torlavex.Analysis.Models;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;

namespace Torlavex.UI.Mvvm
{
    public abstract partial class UIVm : INotifyPropertyChanged
    {
        private readonly Dictionary<Delegate, ICommand> _commands = new Dictionary<Delegate, ICommand>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True inside the XAML designer (read by reflection, so it also answers where WPF is absent).</summary>
        public static bool IsInDesignMode => Type.GetType("System.ComponentModel.DesignerProperties, PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")
            ?.GetField("IsInDesignModeProperty")?.GetValue(null) is DependencyProperty p && (bool)p.GetMetadata(typeof(DependencyObject)).DefaultValue;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetValue<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected ICommand EnsureCommand(Action execute) => Ensure(execute, _ => execute());

        protected ICommand EnsureCommand<T>(Action<T> execute) => Ensure(execute, p => execute(p is T t ? t : default));

        private ICommand Ensure(Delegate key, Action<object> execute)
        {
            if (!_commands.TryGetValue(key, out var command)) _commands[key] = command = new Command(execute);
            return command;
        }

        private sealed class Command : ICommand
        {
            private readonly Action<object> _execute;
            public Command(Action<object> execute) => _execute = execute;
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _execute(parameter);
        }
    }
}

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public AnalysisManager Analysis { get; } = new AnalysisManager();
    }
}

namespace Torlavex.Analysis
{
    public partial class AnalysisManager
    {
        public void SendEvent(CustomEventData data) =>
            Trace.WriteLine($"[Analysis] {data.EventName} {string.Join(", ", (data.Params ?? new CustomEventParams()).Select(x => $"{x.Key}={x.Value}"))}");
    }
}

namespace Torlavex.Analysis.Models
{
    public partial class CustomEventParams : Dictionary<string, object> { }

    public partial class CustomEventData
    {
        public string EventName { get; set; }
        public CustomEventParams Params { get; set; }
    }
}

namespace Torlavex.Models.App
{
    public partial class GoodsInfo
    {
        public string Name { get; set; }
        public decimal OrgPrice { get; set; }
        public string Desc1 { get; set; }
        public string Desc2 { get; set; }
        public bool Recommended { get; set; }
    }

    public partial class OrderInfo
    {
        public string GoodsId { get; set; }
        public PayType PayType { get; set; }
        public decimal Price { get; set; }
        public GoodsType GoodsType { get; set; }
        public int BuyCount { get; set; }
        public string FunctionId { get; set; }
        public string Source { get; set; }
    }

    public partial class QrcodeModel
    {
        private object _qrcodeImage;
        public ImageSource QrcodeImage { get => (ImageSource)_qrcodeImage; set => _qrcodeImage = value; }
    }
}

namespace Torlavex.AppBase.Pay
{
    public partial class PayTypeInfo
    {
        public PayType PayType { get; set; }
        public bool IsQrcode { get; set; }
    }

    public partial interface IPaymentManager
    {
        PayTypeInfo[] GetAllPayTypes();

        Task<GoodsInfo[]> GetGoodsByIdsAsync(params string[] ids);

        /// <summary>parentWindow is a Window; typed object so the manager loads without WPF.</summary>
        Task<QrcodeModel> CreateQrcodeOrderAsync(OrderInfo orderInfo, object parentWindow = null);
    }

    public partial class PaymentManager
    {
        /// <summary>The billing stand-in's goods list (id, name, price, VIP type).</summary>
        private static readonly (string Id, string Name, decimal Price, VipType VipType)[] Catalogue =
        {
            ("vc_vip_month", "月度会员", 30m, VipType.VIP_MONTH_HAPPY),
            ("vc_vip_quarter", "季度会员", 58m, VipType.VIP_NORMAL2M),
            ("vc_vip_year", "年度会员", 198m, VipType.VIP_NORMAL12M),
            ("vc_vip_forever", "永久会员", 98m, VipType.VIP_YEAR_HAPPY),
        };

        public PayTypeInfo[] GetAllPayTypes() =>
            _qrcodePays.Keys.Select(x => new PayTypeInfo { PayType = x, IsQrcode = true })
                .Concat(_customPagePays.Keys.Select(x => new PayTypeInfo { PayType = x })).ToArray();

        /// <summary>Fresh copies of the listed goods in the order asked (unknown ids left out); no ids: all goods.</summary>
        public Task<GoodsInfo[]> GetGoodsByIdsAsync(params string[] ids) => Task.FromResult(
            (ids == null || ids.Length == 0 ? Catalogue : ids.SelectMany(id => Catalogue.Where(x => x.Id == id)))
            .Select(x => new GoodsInfo { Id = x.Id, OrgName = x.Name, Price = x.Price, GoodsType = GoodsType.Vip, BuyCount = 1, VipType = x.VipType })
            .ToArray());

        /// <summary>Hands the order to the registered QR pay kind of its pay type; refuses when nobody is signed in.</summary>
        public async Task<QrcodeModel> CreateQrcodeOrderAsync(OrderInfo orderInfo, object parentWindow = null)
        {
            if (!AppManager.Current.Account.IsLogin) throw new PaymentException("not logged in");
            if (!_qrcodePays.TryGetValue(orderInfo.PayType, out var pay)) throw new PaymentException($"no QR pay for {orderInfo.PayType}");
            var goods = (await GetGoodsByIdsAsync(orderInfo.GoodsId)).FirstOrDefault() ?? throw new PaymentException($"unknown goods {orderInfo.GoodsId}");
            return await pay.CreateOrderAsync(orderInfo, goods);
        }
    }

    public abstract partial class GoodsBase : UIVm
    {
        public abstract string WindowName { get; }
    }

    /// <summary>
    /// Goods window view model: loads goods and pay types, and makes a QR-code order for the selected goods
    /// whenever the goods or the pay type change. LoadedAsync/Unloaded follow the window set in Window.
    /// </summary>
    public abstract partial class GoodsWindowVm : GoodsBase
    {
        private object _window, _qrcodeImage;
        private GoodsInfo _selectedGoods;
        private PayTypeInfo _selectedPayTypeInfo;
        private bool _isGoodsLoading, _isQrcodeLoading, _qrcodeError;

        public ObservableCollection<GoodsInfo> GoodsCollection { get; } = new ObservableCollection<GoodsInfo>();

        /// <summary>The goods window; setting it ties LoadedAsync and Unloaded to its Loaded and Closed.</summary>
        public Window Window
        {
            get => (Window)_window;
            set
            {
                _window = value;
                if (value == null) return;
                value.DataContext = this;
                value.Loaded += async (s, e) => await LoadedAsync();
                value.Closed += (s, e) => Unloaded();
            }
        }

        /// <summary>Page source the window was opened from (analysis).</summary>
        public string Source { get; set; }

        public virtual GoodsInfo SelectedGoods
        {
            get => _selectedGoods;
            set { if (SetValue(ref _selectedGoods, value)) _ = LoadQrcodeAsync(); }
        }

        public PayTypeInfo SelectedPayTypeInfo
        {
            get => _selectedPayTypeInfo;
            set
            {
                if (!SetValue(ref _selectedPayTypeInfo, value)) return;
                OnPropertyChanged(nameof(IsQrcodePayMode));
                _ = LoadQrcodeAsync();
            }
        }

        public bool IsQrcodePayMode => GetPayTypeInfo()?.IsQrcode == true;

        public bool IsGoodsLoading { get => _isGoodsLoading; set => SetValue(ref _isGoodsLoading, value); }

        public bool IsQrcodeLoading { get => _isQrcodeLoading; set => SetValue(ref _isQrcodeLoading, value); }

        public bool QrcodeError { get => _qrcodeError; set => SetValue(ref _qrcodeError, value); }

        public ImageSource QrcodeImage { get => (ImageSource)_qrcodeImage; set => SetValue(ref _qrcodeImage, value); }

        public virtual Task LoadedAsync() => LoadGoodsAsync();

        public virtual void Unloaded() { }

        protected virtual void ChangeGoodsInfo(ref GoodsInfo[] goodsArray) { }

        /// <summary>Loads every goods of the app, selecting the first pay type and goods.</summary>
        protected virtual async Task LoadGoodsAsync()
        {
            if (UIVm.IsInDesignMode) return;
            IsGoodsLoading = true;
            try
            {
                ShowDemoGoods();
                var goodsArray = await AppManager.Current.Payment.GetGoodsByIdsAsync();
                ChangeGoodsInfo(ref goodsArray);
                GoodsCollection.Clear();
                foreach (var item in goodsArray) GoodsCollection.Add(item);
                SelectedPayTypeInfo = AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault();
                SelectedGoods = GoodsCollection.FirstOrDefault();
            }
            catch
            {
                ShowDemoGoods();
            }
            IsGoodsLoading = false;
        }

        protected virtual async Task LoadQrcodeAsync()
        {
            if (!AppManager.Current.Account.IsLogin || !IsQrcodePayMode || string.IsNullOrWhiteSpace(SelectedGoods?.Id)) return;
            IsQrcodeLoading = true;
            QrcodeError = false;
            try
            {
                await CreateQrcodeAsync();
            }
            catch
            {
                QrcodeError = true;
            }
            IsQrcodeLoading = false;
        }

        private async Task CreateQrcodeAsync()
        {
            QrcodeImage = null;
            var goods = SelectedGoods;
            var order = await AppManager.Current.Payment.CreateQrcodeOrderAsync(new OrderInfo
            {
                GoodsId = goods.Id, PayType = GetPayTypeInfo().PayType, Price = goods.Price, GoodsType = goods.GoodsType,
                BuyCount = goods.BuyCount, FunctionId = goods.FunctionId, Source = Source
            }, Window);
            QrcodeImage = order.QrcodeImage;
        }

        /// <summary>Blank placeholder goods shown while loading or after a failure.</summary>
        protected void ShowDemoGoods()
        {
            GoodsCollection.Clear();
            for (var i = 0; i < 3; i++) GoodsCollection.Add(new GoodsInfo { Name = "--" });
        }

        protected PayTypeInfo GetPayTypeInfo() => SelectedPayTypeInfo ?? AppManager.Current.Payment.GetAllPayTypes().FirstOrDefault();
    }
}

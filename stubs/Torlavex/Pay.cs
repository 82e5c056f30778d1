// Stand-in for the maker's framework (Torlavex.AppBase.Pay, Torlavex.Models.App): the payment manager, the pay
// kinds it registers and the goods/order models. Billing stand-in: it keeps what is registered and marks nothing paid.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public IPaymentManager Payment { get; } = new PaymentManager();
    }
}

namespace Torlavex.AppBase.Pay
{
    public abstract partial class PayBase
    {
        public abstract string GroupName { get; }
        public abstract string PayIcon { get; }
        public abstract string PayName { get; }
        public abstract Color? BrandColor { get; }

        public virtual void Loaded() { }

        public virtual void Unloaded() { }
    }

    public partial interface IQrcodePay
    {
        Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods);

        Task<PayState> QueryPayStateAsync(QrcodeModel model);
    }

    public partial interface ICustomPagePay
    {
        string GroupName { get; }
        string PayIcon { get; }
        string PayName { get; }
        Color? BrandColor { get; }

        event EventHandler<CustomPagePayEventArgs> PayEvent;

        Task<GoodsInfo[]> GetGoodsByIdsAsync(params string[] ids);

        void Loaded();

        void Unloaded();

        bool OpenPage(Window parentWindow = null);

        Task<PayState> QueryPayStateAsync(PayType payType, string outTradeNo);
    }

    public partial class CustomPagePayEventArgs : EventArgs
    {
        public CustomPagePayEventArgs(PayState payState) => PayState = payState;

        public PayState PayState { get; }
    }

    public partial interface IPaymentManager
    {
        void RegisterQrcodePay(PayType payType, IQrcodePay pay);

        void RegisterGoodsWindow(PayType payType);

        void RegisterCustomPagePay(PayType payType, ICustomPagePay pay);
    }

    public partial class PaymentManager : IPaymentManager
    {
        private readonly Dictionary<PayType, IQrcodePay> _qrcodePays = new Dictionary<PayType, IQrcodePay>();
        private readonly Dictionary<PayType, ICustomPagePay> _customPagePays = new Dictionary<PayType, ICustomPagePay>();
        private readonly HashSet<PayType> _goodsWindowPayTypes = new HashSet<PayType>();

        public void RegisterQrcodePay(PayType payType, IQrcodePay pay) => _qrcodePays[payType] = pay;

        public void RegisterGoodsWindow(PayType payType) => _goodsWindowPayTypes.Add(payType);

        public void RegisterCustomPagePay(PayType payType, ICustomPagePay pay) => _customPagePays[payType] = pay;
    }

    public partial class PaymentException : Exception
    {
        public PaymentException(string message) : base(message) { }
    }
}

namespace Torlavex.Models.App
{
    public enum PayType
    {
        cn_wechat,
        cn_alipay,
        Qh360Pay,
        Qh360UnionVipPay,
    }

    public enum PayState
    {
        Waiting,
        Success,
        Failed,
    }

    public enum GoodsType
    {
        Vip,
        Subscribe,
        CustomFunction,
    }

    public enum VipType
    {
        VIP_MONTH_HAPPY,
        VIP_NORMAL2M,
        VIP_NORMAL12M,
        VIP_YEAR_HAPPY,
    }

    public static partial class VipTypeEx
    {
        public static int GetDays(this VipType vipType) => vipType switch
        {
            VipType.VIP_MONTH_HAPPY => 30,
            VipType.VIP_NORMAL2M => 60,
            _ => 365,
        };
    }

    public partial class GoodsInfo
    {
        public string Id { get; set; }
        public string OrgName { get; set; }
        public decimal Price { get; set; }
        public GoodsType GoodsType { get; set; }
        public int BuyCount { get; set; }
        public string FunctionId { get; set; }
        public VipType VipType { get; set; }
    }

    public partial class OrderInfo
    {
        /// <summary>Extra parameters of the pay kind, e.g. the 360 deduction settings.</summary>
        public object DeductionParams { get; set; }
    }

    public partial class QrcodeModel
    {
        public string OutTradeNo { get; set; }
        public string Qrcode { get; set; }
        public PayType PayType { get; set; }
        public object Tag { get; set; }
    }
}

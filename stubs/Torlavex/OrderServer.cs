// Stand-in for the maker's framework (Torlavex.Server, Torlavex.AppBase.Common): the order server the 360 QR-code
// payment (Torlavex.AppBase) reports to. Billing stand-in: it accepts the order records it is sent and answers every order unpaid.
using System;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.Server.Models;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public ServerAppConfig ServerAppConfig { get; set; }
    }
}

namespace Torlavex.Common
{
    public partial class AppInfo
    {
        /// <summary>Unix milliseconds.</summary>
        public long FirstInstall { get; set; }
        /// <summary>Unix milliseconds.</summary>
        public long LastUpdate { get; set; }
        public string Version { get; set; }
    }
}

namespace Torlavex.AppBase.Common
{
    public static partial class PayAnalysisEx
    {
        /// <summary>The maker's analysis fields of an order are not known here; nothing is added.</summary>
        public static void InitPayAnalysisParams(AppManager app, Qh360OrderParams orderParams) { }
    }
}

namespace Torlavex.Server
{
    public static partial class ServerApiHelper
    {
        public static Task<ServerResult> UploadQh360OrderAsync(Qh360OrderParams orderParams, ServerAppConfig config)
        {
            return Task.FromResult(new ServerResult { IsOk = true, SourceContent = "" });
        }

        public static Task<OrderStateResult> QueryOrderStateAsync(QueryOrderStateParams stateParams, ServerAppConfig config)
        {
            return Task.FromResult(new OrderStateResult { IsOk = true, SourceContent = "", PayState = PayState.Waiting });
        }
    }
}

namespace Torlavex.Server.Models
{
    public partial class ServerResult
    {
        public bool IsOk { get; set; }
        public string SourceContent { get; set; }
    }

    public partial class OrderStateResult : ServerResult
    {
        public PayState PayState { get; set; }
    }

    public partial class Qh360OrderParams
    {
        public string AppVer { get; set; }
        public string Body { get; set; }
        public string OutTradeNo { get; set; }
        public decimal Price { get; set; }
        public string PurchasingType { get; set; }
        public string Subject { get; set; }
        public string UserId { get; set; }
        public int BuyCount { get; set; }
        public string FunctionId { get; set; }
        public string Prices { get; set; }
        public VipType VipType { get; set; }
        public string Type { get; set; }
        public int TrialDays { get; set; }
        /// <summary>The 360 SDK's deduction type (Qh360DeductionType), which this library does not reference.</summary>
        public Enum DeductionPeriodType { get; set; }
        public int DeductionPeriod { get; set; }
        public int DeductionAmount { get; set; }
        public string FirstDeductionTime { get; set; }
    }

    public partial class QueryOrderStateParams
    {
        public OrderDataSource DataSource { get; set; }
        public string OutTradeNo { get; set; }
    }

    public enum OrderDataSource
    {
        Qh360SDK,
    }
}

/*
 * Creates QR-code orders for goods and reports their payment status. CreateOrderAsync first checks
 * login and configuration, then builds one order number. It uploads an order record with that
 * number to the app's server and only then asks the SDK for a QR-code order, retrying the SDK
 * call. Status is later read from the server by the same order number. Init must supply the
 * configuration before Loaded, which initialises the SDK with it.
 */
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models;
using Torlavex.Server;
using Torlavex.Server.Models;
using System;
using System.Threading.Tasks;

namespace Torlavex.AppBase.Pay
{
    class Qh360Pay : PayBase, IQrcodePay
    {

        /// <summary>
        /// Set by Init at registration; CreateOrderAsync refuses to run while it is null, and
        /// Loaded reads its fields.
        /// </summary>
        private Qh360PayConfig _config;
        public override string GroupName => "L_Pay_360";

        public override string PayIcon => "";

        public override string PayName => "L_Pay_360";

        public override System.Windows.Media.Color? BrandColor => null;

        /// <summary>
        /// Supplies the four-digit random suffix of each order number.
        /// </summary>
        private Random _random = new Random();
        public override void Loaded()
        {

            // AppId and Qid come from the configuration passed to Init, so Init has to run before
            // this.
            Qh360SdkHelper.InitAsync(new Qh360SdkEnv
            {
                AppId = _config.AppId,
                Qid = _config.Qid
            });


        }
        public override void Unloaded()
        {

            Qh360SdkHelper.Uninit();

        }
        public void Init(Qh360PayConfig config)
        {
            _config = config;
        }

        public async Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods)
        {

            try
            {
                // Login is needed because the account's LoginId is the user id on both the server
                // record and the SDK order.
                if (!AppManager.Current.Account.IsLogin)
                {
                    throw new PaymentException("not login");
                }
                if (_config == null)
                {
                    throw new PaymentException("not found qh360pay config");
                }
                // The number is 17 digits of local time (yyyyMMddHHmmssfff) plus a random value
                // from 1000 to 9999, 21 characters in all. The same value goes to the server and
                // the SDK so that status queries match.
                var outTradeNo = $"{DateTime.Now:yyyyMMddHHmmssfff}{_random.Next(1000, 10000)}";

                // FirstInstall and LastUpdate are Unix milliseconds; both are turned into local
                // time and joined into Body as two timestamps with a hyphen between them.
                var firstInstallTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.FirstInstall).LocalDateTime;
                var lastUpdateTime = DateTimeOffset.FromUnixTimeMilliseconds(AppManager.Current.AppInfo.LastUpdate).LocalDateTime;

                ///////360上传支持记录
                var qh360OrderParams = new Qh360OrderParams
                {
                    AppVer = AppManager.Current.AppInfo.Version,
                    Body = $"{firstInstallTime:yyyy-MM-dd HH:mm:ss}-{lastUpdateTime:yyyy-MM-dd HH:mm:ss}",
                    OutTradeNo = outTradeNo,
                    Price = goods.Price,
                    PurchasingType = goods.GoodsType.ToString().ToLower(),
                    Subject = $"{goods.OrgName}-{AppManager.Current.AppInfo.Platform.GetPaymentSuffix()}",
                    UserId = AppManager.Current.Account.User.LoginId
                };
                // Custom-function goods carry count, function id and price text; every other goods
                // type carries a VIP type instead.
                if (goods.GoodsType == GoodsType.CustomFunction)
                {
                    qh360OrderParams.BuyCount = goods.BuyCount;
                    qh360OrderParams.FunctionId = goods.FunctionId;
                    qh360OrderParams.Prices = goods.Price.ToString();
                }
                else
                {
                    qh360OrderParams.VipType = goods.VipType;
                }


                PayAnalysisEx.InitPayAnalysisParams(AppManager.Current, qh360OrderParams);
                // Subscription fields are filled only for subscription goods whose order supplies
                // Qh360DeductionParams; otherwise the record stays a one-off order. TrialDays is
                // the day count of the VIP type set above.
                if (goods.GoodsType == GoodsType.Subscribe)
                {
                    if (orderInfo.DeductionParams is Qh360DeductionParams deduction)
                    {
                        qh360OrderParams.Type = "subscribe";
                        qh360OrderParams.TrialDays = qh360OrderParams.VipType.GetDays();
                        qh360OrderParams.DeductionPeriodType = deduction.DeductionType;
                        qh360OrderParams.DeductionPeriod = (int)deduction.DeductionPeriod;
                        qh360OrderParams.DeductionAmount = (int)deduction.DeductionAmount;
                        qh360OrderParams.FirstDeductionTime = deduction.FirstDeductionTime;
                    }
                }
                // The server record must succeed before any SDK order exists; a failed upload
                // throws with the server's raw response text.
                var resQh360Order = await ServerApiHelper.UploadQh360OrderAsync(qh360OrderParams, AppManager.Current.ServerAppConfig);
                if (!resQh360Order.IsOk)
                    throw new PaymentException(resQh360Order.SourceContent);
                /////////创建订单
                var request = new Qh360SdkOrderRequest
                {
                    Amount = Convert.ToUInt32(goods.Price * 100), //单位分
                    OrderCreateTime = DateTimeOffset.Now.ToUnixTimeSeconds(),
                    OrderId = outTradeNo,
                    ProductId = goods.Id,
                    UserId = AppManager.Current.Account.User.LoginId,   //必须传递当前应用登录后的用户ID

                    ProductDescription = goods.OrgName
                };
                // The SDK request gets the same deduction settings, with period and amount kept
                // unsigned instead of cast to int. Amount above is the price in cents, so a price
                // of 19.9 becomes 1990.
                if (goods.GoodsType == GoodsType.Subscribe)
                {
                    if (orderInfo.DeductionParams is Qh360DeductionParams deduction)
                    {
                        request.DeductionOnOff = true;
                        request.DeductionType = deduction.DeductionType;
                        request.DeductionPeriod = deduction.DeductionPeriod;
                        request.DeductionAmount = deduction.DeductionAmount;
                        request.FirstDeductionTime = deduction.FirstDeductionTime;
                    }
                }

                // Up to three SDK attempts: a nonzero Errno waits 2000 ms after the first attempt
                // and 4000 ms after the second, and a third failure throws with the code and
                // message.
                for (int i = 1; i <= 3; i++)
                {
                    var response = await Qh360SdkHelper.CreateQrcodeOrderAsync(request);
                    if (response.Errno != 0)
                    {
                        if (i >= 3)
                        {
                            throw new PaymentException($"360 Pay Error: {response.Errno}, {response.Msg}");
                        }
                        else
                        {
                            await Task.Delay(2000 * i);
                        }
                    }
                    else
                    {
                        // Tag keeps the whole SDK response alongside the QR code text.
                        return new QrcodeModel
                        {
                            OutTradeNo = outTradeNo,
                            Qrcode = response.Qrcode,
                            PayType = PayType.Qh360Pay,
                            Tag = response
                        };
                    }
                }
                throw new PaymentException("360 Pay Error: Timeout");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Status comes from the app's server, not the SDK, looked up by the order number that
        /// CreateOrderAsync generated.
        /// </summary>
        public async Task<PayState> QueryPayStateAsync(QrcodeModel model)
        {
            var result = await ServerApiHelper.QueryOrderStateAsync(new QueryOrderStateParams
            {
                DataSource = OrderDataSource.Qh360SDK,
                OutTradeNo = model.OutTradeNo
            }, AppManager.Current.ServerAppConfig);
            return result.PayState;
        }
    }
}

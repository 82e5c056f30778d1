/*
 * Offers a membership checkout page as a custom-page payment. OpenPage shows the vendor checkout
 * window on a background task and returns at once. The outcome arrives later through the SDK's
 * PayResultReceived event, which is subscribed in Loaded. The handler then asks the SDK whether
 * the function is now available and raises PayEvent. Goods lookup returns null and pay-state
 * queries return Waiting, so results reach the caller only through PayEvent.
 */
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Pay;
using Torlavex.Common;
using Torlavex.Models.App;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models.UnionVip;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Torlavex.AppBase.Qh360Pay
{
    class Qh360UnionVipPay : ICustomPagePay
    {
        public string GroupName => "L_Pay_360";

        public string PayIcon => "";

        public string PayName => "L_Pay_360";

        public Color? BrandColor => Colors.Green;

        public event EventHandler<CustomPagePayEventArgs> PayEvent;

        public Task<GoodsInfo[]> GetGoodsByIdsAsync(params string[] ids)
        {
            return Task.FromResult<GoodsInfo[]>(null);
        }

        public void Loaded()
        {
            //360加入VIP支付结果回调
            Qh360UnionVipSdkHelper.PayResultReceived -= PayResultReceived;
            // Removing the handler before adding it leaves exactly one subscription even if Loaded
            // runs more than once, so one result raises PayEvent only once.
            Qh360UnionVipSdkHelper.PayResultReceived += PayResultReceived;

        }
        private async void PayResultReceived(object sender, Qh360UnionVipRpcMessage e)
        {

            try
            {
                // The event payload is not read; success is decided by querying availability
                // again.
                var resAvailabilityState = await Qh360UnionVipSdkHelper.GetFunctionAvailabilityAsync();
                // Only an availability of 1 counts as bought; a null response, null result or any
                // other value raises Failed.
                if (resAvailabilityState?.Result?.Availability == 1)
                {
                    //购买成功
                    this.PayEvent(this, new CustomPagePayEventArgs(PayState.Success));
                }
                else
                {
                    this.PayEvent(this, new CustomPagePayEventArgs(PayState.Failed));
                }
            }
            catch (Exception ex)
            {
                // Query errors are only logged and PayEvent is not raised, so the page receives no
                // result for that event.
                TorlavexDev.Logger.Warn($"查询360支付结果失败{ex},请检查AppId是否开通鉴权");
            }
        }

        public bool OpenPage(Window parentWindow = null)
        {
            try
            {
                // The owner handle is read on the calling thread before the work moves to the
                // thread pool; without a parent window, IntPtr.Zero is passed.
                IntPtr windowHandle = parentWindow == null ? IntPtr.Zero : new WindowInteropHelper(parentWindow).Handle;

                // The task is queued without waiting, so OpenPage reports true as soon as it is
                // queued and any error while showing the checkout is only logged.
                Task.Run(async () =>
                {

                    try
                    {
                        var showPayWindowResult = await Qh360UnionVipSdkHelper.ShowPayWindowAsync("Torlavex", windowHandle, true);
                        var showPayWindowResultCode = showPayWindowResult.Result.Code;
                    }
                    catch (Exception ex)
                    {
                        TorlavexDev.Logger.Warn(ex, "异步打开收银台失败" + ex.Message);
                    }

                });
                return true;

            }
            catch (Exception)
            {
                return false;
            }
        }

        public Task<PayState> QueryPayStateAsync(PayType payType, string outTradeNo)
        {
            return Task.FromResult(PayState.Waiting);
        }

        public void Unloaded()
        {

            // Releases the SDK helper when the page is unloaded; Loaded subscribes to it again
            // when needed.
            Qh360UnionVipSdkHelper.Uninit();
        }

    }
}

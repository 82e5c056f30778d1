using System;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using VoiceChanger.Pay.ViewModel;
using Xunit;

namespace VoiceChanger.Tests.Pay
{
    public class PayScreensTests
    {
        /// <summary>A QR pay kind as the program registers them; the maker's order server refuses every order.</summary>
        private class RefusingQrcodePay : IQrcodePay
        {
            public Task<QrcodeModel> CreateOrderAsync(OrderInfo orderInfo, GoodsInfo goods) => throw new PaymentException("refused");
            public Task<PayState> QueryPayStateAsync(QrcodeModel model) => Task.FromResult(PayState.Waiting);
        }

        /// <summary>The purchase window's QR order reads its WPF window, which can't load here; the goods logic is what runs.</summary>
        private class PurchaseVm : ClassicVipPurchaseViewModel
        {
            protected override Task LoadQrcodeAsync() => Task.CompletedTask;
        }

        static PayScreensTests()
        {
            var payment = AppManager.Current.Payment;
            foreach (var payType in new[] { PayType.cn_wechat, PayType.cn_alipay })
                if (!payment.GetAllPayTypes().Any(x => x.PayType == payType)) payment.RegisterQrcodePay(payType, new RefusingQrcodePay());
        }

        [Fact]
        public async Task PurchaseWindowLoadsGoodsFromPaymentAndReshapesThem()
        {
            var vm = new PurchaseVm();
            await vm.LoadedAsync();
            vm.Unloaded();

            Assert.False(vm.IsGoodsLoading);
            Assert.Equal(new[] { "永久会员", "年度会员", "季度会员", "月度会员" }, vm.GoodsCollection.Select(x => x.Name));
            var forever = vm.GoodsCollection[0];
            Assert.Equal((598m, true, "立减500", "折合: ￥0.01元/天"), (forever.OrgPrice, forever.Recommended, forever.Desc2, forever.Desc1));
            Assert.Equal("折合：￥1.00 元/天", vm.GoodsCollection[3].Desc1);
            Assert.False(vm.GoodsCollection[3].Recommended);
            Assert.Same(forever, vm.SelectedGoods);
            var first = AppManager.Current.Payment.GetAllPayTypes()[0].PayType;
            Assert.Equal(first, vm.SelectedPayTypeInfo.PayType);
            Assert.Equal((first == PayType.cn_wechat, first == PayType.cn_alipay), (vm.IsWechatPay, vm.IsAliPay));
            Assert.Equal(4, vm.AskLists.Count);
        }

        [Fact]
        public async Task PurchaseOfferCountsDownFromTenMinutesUntilUnloaded()
        {
            var vm = new PurchaseVm();
            await vm.LoadedAsync();
            // Polls for the countdown's first pass after load, for at most 10 s.
            for (var end = DateTime.Now.AddSeconds(10); (vm.Minute, vm.Second) != ("09", "59") && DateTime.Now < end;)
                await Task.Delay(10);
            Assert.InRange(vm.CountDownTimeSpan, TimeSpan.FromMinutes(9.9), TimeSpan.FromMinutes(10));
            Assert.Equal(("09", "59"), (vm.Minute, vm.Second));

            vm.Unloaded();
            // A pass under way may still write once; polls, for at most 10 s, until the time holds still over 200 ms.
            TimeSpan stopped;
            var until = DateTime.Now.AddSeconds(10);
            do { stopped = vm.CountDownTimeSpan; await Task.Delay(200); } while (stopped != vm.CountDownTimeSpan && DateTime.Now < until);
            Assert.Equal(stopped, vm.CountDownTimeSpan);
        }
    }
}

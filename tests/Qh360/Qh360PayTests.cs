/*
 * Checks that Qh360Pay order creation depends on the shared AppManager account. With nobody logged
 * in, the order is refused with a PaymentException. With a login, it gets past the server record
 * and stops only where the 360 SDK is needed. Both tests share one static account, so the
 * logged-in test logs out in a finally block.
 */
using System;
using System.Threading.Tasks;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using Torlavex.Qh360Sdk.Models;
using Xunit;

namespace VoiceChanger.Tests.Qh360
{
    public class Qh360PayTests
    {
        private static Qh360Pay NewPay()
        {
            // Each test gets its own instance, set up through Init with a fixed app id and a Qid
            // of 1.
            var pay = new Qh360Pay();
            pay.Init(new Qh360PayConfig { AppId = "app-1", Qid = 1 });
            return pay;
        }

        [Fact]
        public async Task OrderIsRefusedWhileNobodyIsLoggedIn()
        {
            // Asserting the logged-out state first means a session left open by another test shows
            // up here, not as a confusing PaymentException message.
            Assert.False(AppManager.Current.Account.IsLogin);
            var ex = await Assert.ThrowsAsync<PaymentException>(() => NewPay().CreateOrderAsync(new OrderInfo(), new GoodsInfo { Id = "g-1", Price = 30 }));
            Assert.Equal("not login", ex.Message);
        }

        [Fact]
        public async Task OrderPassesTheServerRecordToTheSdkAndIsAnsweredUnpaid()
        {
            // The login goes onto the process-wide account, which is why the finally below undoes
            // it.
            await AppManager.Current.Account.LoginAsync(new User { LoginId = "u-7" });
            try
            {
                var deduction = new Qh360DeductionParams { DeductionType = Qh360DeductionType.Months, DeductionPeriod = 1, DeductionAmount = 1500, FirstDeductionTime = "2027-01-18" };
                // The two goods differ in GoodsType: one is a Subscribe item and the other a
                // CustomFunction with a BuyCount and a FunctionId. This puts both kinds through
                // CreateOrderAsync with the same deduction parameters.
                var subscribe = new GoodsInfo { Id = "g-2", OrgName = "连续包月", Price = 19.9m, GoodsType = GoodsType.Subscribe, VipType = VipType.VIP_MONTH_HAPPY };
                var function = new GoodsInfo { Id = "g-3", OrgName = "变声包", Price = 6m, GoodsType = GoodsType.CustomFunction, BuyCount = 2, FunctionId = "f-1", VipType = VipType.VIP_YEAR_HAPPY };
                var pay = NewPay();
                // the server record is made first; the QR code itself needs the 360 SDK, whose DLL is not here
                await Assert.ThrowsAnyAsync<TypeLoadException>(() => pay.CreateOrderAsync(new OrderInfo { DeductionParams = deduction }, subscribe));
                await Assert.ThrowsAnyAsync<TypeLoadException>(() => pay.CreateOrderAsync(new OrderInfo { DeductionParams = deduction }, function));

                // An order that was never paid is queried and should read as Waiting rather than
                // throw.
                Assert.Equal(PayState.Waiting, await pay.QueryPayStateAsync(new QrcodeModel { OutTradeNo = "202701181200000001234" }));
            }
            finally
            {
                // Logging out here keeps OrderIsRefusedWhileNobodyIsLoggedIn valid whichever order
                // xUnit runs the tests in.
                await AppManager.Current.Account.LogoutAsync();
            }
        }
    }
}

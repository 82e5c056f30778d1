/*
 * Checks the app's account helper against the framework's sign-in state. With nobody signed in,
 * every question answers false. Signing in a plain user turns login true, and then a user flagged
 * as VIP turns VIP true, while permanent VIP stays false.
 */
using Torlavex.AppBase;
using Torlavex.Models.App;
using VoiceChanger.Common.Help;
using Xunit;

namespace VoiceChanger.Tests.Common
{
    public class AccountTests
    {
        private static readonly AccountOrDeviceManage Manage = AccountOrDeviceManage.Instance;

        [Fact]
        public void NobodySignedInIsNeitherLoggedInNorVip()
        {
            Assert.False(AppManager.Current.Account.IsLogin);
            Assert.False(Manage.IsAccountOrDeviceLogin());
            Assert.False(Manage.IsAccountOrDeviceVip());
            Assert.False(Manage.IsAccountPermanentVip());
        }

        [Fact]
        public void VipAndPermanentVipAreSeparateQuestions()
        {
            var account = AppManager.Current.Account;
            // Signing out in finally puts the shared account back to nobody signed in, which the
            // other test of this class asserts.
            try
            {
                account.LoginAsync(new User()).Wait();
                Assert.True(Manage.IsAccountOrDeviceLogin());
                Assert.False(Manage.IsAccountOrDeviceVip());
                account.LoginAsync(new User { IsVip = true }).Wait();
                Assert.True(Manage.IsAccountOrDeviceVip());
                Assert.False(Manage.IsAccountPermanentVip());
            }
            finally { account.LogoutAsync().Wait(); }
        }
    }
}

/*
 * Connects the 360 union VIP SDK helper to the app's account system. Init subscribes to the
 * helper's login-status event and starts the SDK. LoginAsync and LogoutAsync only forward to the
 * helper. The event handler is what actually logs a built User into AppManager.Current.Account, or
 * logs it out. GetUserInfoAsync builds that User from the SDK's profile, avatar, membership list
 * and function-availability check, and the refresh path and extension methods reuse it.
 */
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Hepers;
using static Torlavex.Common.TorlavexDev;
using Torlavex.Models.App;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models.UnionVip;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.AppBase.Qh360Account
{
    public class Qh360UnionVipAccount : IAccount
    {
        public Qh360UnionVipConfig SdkConfig { get; set; }
        public bool KeepLogin => false;

        /// <summary>
        /// SdkConfig must be set before this runs. Unsubscribing before subscribing stops a
        /// repeated Init from attaching the handler twice. If init returns false or throws, the
        /// handler is detached again and the exception is rethrown, so a failed start leaves no
        /// listener behind.
        /// </summary>
        public void Init()
        {
            Qh360UnionVipSdkHelper.LoginStatusChanged -= LoginStatusChanged;
            Qh360UnionVipSdkHelper.LoginStatusChanged += LoginStatusChanged;
            try
            {
                if (!Qh360UnionVipSdkHelper.Init(SdkConfig.Qid, SdkConfig.AppId))
                {
                    throw new LoginException($"360 sdk init error {Qh360UnionVipSdkHelper.LastResultCode}");
                }
            }
            catch
            {
                Qh360UnionVipSdkHelper.LoginStatusChanged -= LoginStatusChanged;
                throw;
            }
        }

        /// <summary>
        /// As an async void event handler, its failures cannot reach the SDK caller, so every
        /// exception is only logged as a warning. A logged-in status logs the freshly fetched user
        /// into the app account. A logged-out status logs the app out only when the app currently
        /// reports being logged in.
        /// </summary>
        private async void LoginStatusChanged(object sender, LoginStatusChangedEventArgs e)
        {
            try
            {
                if (e.IsLoggedIn)
                {
                    var user = await GetUserInfoAsync();
                    await AppManager.Current.Account.LoginAsync(user);
                }
                else
                {
                    if (AppManager.Current.Account.IsLogin)
                    {
                        await AppManager.Current.Account.LogoutAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"{ex}", nameof(LoginStatusChanged));
            }
        }

        /// <summary>
        /// Always returns null. The signed-in user reaches the app later, through
        /// LoginStatusChanged, when the SDK reports the login.
        /// </summary>
        public async Task<User> LoginAsync(Window parentWindow = null)
        {
            await Qh360UnionVipSdkHelper.LoginAsync();
            return null;
        }

        public async Task LogoutAsync()
        {
            await Qh360UnionVipSdkHelper.LogoutAsync();
        }

        /// <summary>
        /// Ignores the passed user and rebuilds it from a fresh SDK query.
        /// </summary>
        public async Task<User> UpdateUserAsync(User user)
        {
            return await GetUserInfoAsync();
        }

        internal async Task<User> GetUserInfoAsync()
        {
            var resp = await Qh360UnionVipSdkHelper.GetUserInfoAsync();
            // An empty or whitespace account id counts as failure, and the response's error code
            // and message go into the LoginException.
            if (string.IsNullOrWhiteSpace(resp?.Result?.Account?.Id))
            {
                throw new LoginException($"360 sdk get user info error {resp?.Error?.Code} {resp?.Error?.Message}");
            }
            var loginId = resp.Result.Account.Id;
            var name = resp.Result.Account.Name;
            var headImgUrl = resp.Result.Account.Portrait;

            try
            {
                // Replaces the portrait URL with the downloaded image as base64. If the download
                // fails, the warning is logged and Avatar keeps the URL itself.
                headImgUrl = ImageHelper.DownloadImageToBase64(headImgUrl).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Warn($"360用户头像下载失败：{ex}", nameof(GetUserInfoAsync));
            }

            // Only the first membership entry with VipType 32768 supplies the expiry. If there is
            // none, um is null and VipExpiredTime stays null.
            var um = resp.Result.Member.FirstOrDefault(m => m.VipType == 32768);

            var isVip = false;
            // IsVip comes from the availability check, not from the membership list. It is true
            // only when Availability equals 1, and stays false when the call throws or any level
            // of the response is null.
            try
            {
                var faResp = await Qh360UnionVipSdkHelper.GetFunctionAvailabilityAsync();
                isVip = faResp?.Result?.Availability == 1;
            }
            catch (Exception ex)
            {
                Logger.Warn($"360鉴权接口超时，可能是appId没有授权 {ex}", nameof(GetUserInfoAsync));
            }

            // An empty or null Expiration gives a null expiry. Otherwise DateTime.Parse reads it
            // with the current culture, and a parse exception propagates out of this method.
            var expireTime = um?.Expiration;
            User user = new User()
            {
                LoginId = loginId,
                AccountType = AccountType.Qh360UnionVip,
                AccountTypeName = AccountType.Qh360UnionVip.ToString(),
                Name = name,
                Avatar = headImgUrl,
                IsVip =  isVip,
                VipExpiredTime = (!string.IsNullOrEmpty(expireTime) ? DateTime.Parse(expireTime) : (DateTime?)null)
            };
            return user;
        }
    }
}

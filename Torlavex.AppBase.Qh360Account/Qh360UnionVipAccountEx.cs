/*
 * Extension methods on IAccountManager that add the 360 union VIP account to the app. Registration
 * builds and initialises a Qh360UnionVipAccount from caller-filled options and stores it under the
 * AccountType.Qh360UnionVip name. The select, lookup and silent-login methods reuse that name as
 * the key. The user-card methods forward straight to the SDK helper, with its third argument fixed
 * to true.
 */
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Hepers;
using static Torlavex.Common.TorlavexDev;
using Torlavex.Models.App;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models.UnionVip;
using System;
using System.Threading.Tasks;

namespace Torlavex.AppBase.Qh360Account
{
    public class Qh360UnionVipOption
    {
        public string AppId { get; set; }
        public long Qid { get; set; }
    }

    public static class Qh360UnionVipAccountEx
    {
        /// <summary>
        /// With a null initFunc, the option keeps its defaults (null AppId, Qid 0), and these are
        /// passed through unchanged. Init runs before RegisterAccount, so if the SDK fails to start
        /// the exception propagates and nothing is registered.
        /// </summary>
        public static void RegisterQh360UnionVipAccount<TAccount>(this IAccountManager accountManager, InitFunction<Qh360UnionVipOption> initFunc = null) where TAccount : IAccount
        {
            Qh360UnionVipOption option = new Qh360UnionVipOption();
            initFunc?.Invoke(option);
            var account = new Qh360UnionVipAccount()
            {
                SdkConfig = new Qh360UnionVipConfig()
                {
                    AppId = option.AppId,
                    Qid = option.Qid
                }
            };
            account.Init();

            accountManager.RegisterAccount(AccountType.Qh360UnionVip.ToString(), account);
        }

        /// <summary>
        /// Selects the account by the same name the registration used, so it relies on
        /// RegisterQh360UnionVipAccount having run first.
        /// </summary>
        public static void UseQh360UnionVipAccount(this IAccountManager accountManager)
        {
            accountManager.SetCurrentAccount(AccountType.Qh360UnionVip.ToString());
        }

        /// <summary>
        /// The login button passes position in screen coordinates. parentWindow and anchorPos
        /// default to zero and null.
        /// </summary>
        public static void ShowUserCardPopup(this IAccountManager accountManager, Qh360UnionVipRect position, nint parentWindow = default, int? anchorPos = default)
        {
            Qh360UnionVipSdkHelper.ShowUserCard(position, parentWindow, true, anchorPos);
        }

        public static async Task ShowUserCardPopupAsync(this IAccountManager accountManager, Qh360UnionVipRect position, nint parentWindow = default, int? anchorPos = default)
        {
            await Qh360UnionVipSdkHelper.ShowUserCardAsync(position, parentWindow, true, anchorPos);
        }

        /// <summary>
        /// Tries a silent login from an existing SDK session. Any exception is logged at debug
        /// level and reported as false, so callers only learn whether it worked. This includes the
        /// case where no Qh360UnionVipAccount is registered under the name.
        /// </summary>
        public static async Task<bool> TryLoginWith360UnionVipAsync(this IAccountManager accountManager)
        {
            try
            {
                var user = await (accountManager.GetAccount(AccountType.Qh360UnionVip.ToString()) as Qh360UnionVipAccount)?.GetUserInfoAsync();
                if (user != null)
                {
                    // The result is whatever the app account's LoginAsync reports.
                    return await AppManager.Current.Account.LoginAsync(user);
                }
                return false;
            }
            catch (Exception ex)
            {
                Logger.Debug($"TryLoginWith360UnionVipAsync:{ex}", nameof(TryLoginWith360UnionVipAsync));
                return false;
            }
        }
    }
}

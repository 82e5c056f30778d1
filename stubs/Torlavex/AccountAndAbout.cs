// Stand-in for the maker's framework (Torlavex.AppBase): the account and about-window members the Shell
// view models call, and LocalStore's TryGet/TrySet. Sign-in stand-in: automatic login finds no cached user or device, so nobody is logged in.
using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase.Account;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public LegalInfo LegalInfo { get; } = new LegalInfo();
    }

    public static partial class AccountManagerEx
    {
        public static async Task<bool> TryLogoutAsync(IAccountManager account)
        {
            await account.LogoutAsync();
            return true;
        }
    }

    public static partial class AboutEx
    {
        /// <summary>The framework's about window: here a message box with the app and its agreement addresses.</summary>
        public static void OpenAboutWindowV2(IAccountManager account)
        {
            var legal = AppManager.Current.LegalInfo;
            MessageBox.Show(string.Join(Environment.NewLine, AppManager.Current.AppName, legal.UserAgreementUrl,
                legal.PrivacyPolicyUrl, legal.VipAgreementUrl, legal.PromotionAgreementUrl));
        }
    }
}

namespace Torlavex.AppBase.Account
{
    public partial interface IAccountManager
    {
        event EventHandler UserChanged;

        event EventHandler LoginStateChanged;

        /// <summary>Opens the sign-in of the current account; parentWindow is the owner Window.</summary>
        Task<bool> LoginAsync(object parentWindow = null);

        /// <summary>The framework's window of the signed-in user; the stand-in has none.</summary>
        void ShowUserWindow();
    }

    public partial class AccountManager
    {
        public event EventHandler UserChanged;

        public event EventHandler LoginStateChanged;

        public Task<bool> LoginAsync(object parentWindow = null) => TryLoginAsync(parentWindow);

        public void ShowUserWindow()
        {
        }
    }

    public static partial class EvritraDeviceEx
    {
        /// <summary>No login cache and no device account here: nobody is logged in.</summary>
        public static Task<bool> TryAutoLoginWithCacheOrEvritraDeviceAsync(IAccountManager account) => Task.FromResult(false);
    }
}

namespace Torlavex.Models.App
{
    public partial class LegalInfo
    {
        public string UserAgreementUrl { get; set; }
        public string PrivacyPolicyUrl { get; set; }
        public string VipAgreementUrl { get; set; }
        public string PromotionAgreementUrl { get; set; }
    }
}

namespace Torlavex.AppBase.Data.Stores
{
    using Torlavex.AppBase.Data.Extensions;

    public partial class LocalStore
    {
        public bool TryGet<T>(string key, out T value) => LocalStoreEx.TryGet(this, key, out value);

        public bool TrySet<T>(string key, T value)
        {
            LocalStoreEx.Set(this, key, value);
            return true;
        }
    }
}

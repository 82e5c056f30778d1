// Stand-in for the maker's framework (Torlavex.AppBase): the account manager and the pieces the 360 union-VIP
// account (Torlavex.AppBase.Qh360Account) calls. Sign-in stand-in: nobody is logged in until an account provider hands a user
// to LoginAsync(User); registered accounts are kept by name.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Torlavex.AppBase.Account;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public IAccountManager Account { get; } = new AccountManager();
    }

    public delegate void InitFunction<T>(T option);
}

namespace Torlavex.AppBase.Account
{
    public partial interface IAccount
    {
        bool KeepLogin { get; }

        Task<User> LoginAsync(Window parentWindow = null);

        Task LogoutAsync();

        Task<User> UpdateUserAsync(User user);
    }

    public partial interface IAccountManager
    {
        bool IsLogin { get; }

        User User { get; }

        Task<bool> LoginAsync(User user);

        Task LogoutAsync();

        /// <summary>parentWindow is the owner Window; typed object so the manager also loads where WPF is absent.</summary>
        Task<bool> TryLoginAsync(object parentWindow = null);

        void RegisterAccount(string name, IAccount account);

        void SetCurrentAccount(string name);

        IAccount GetAccount(string name);
    }

    public partial class AccountManager : IAccountManager
    {
        private readonly Dictionary<string, IAccount> _accounts = new Dictionary<string, IAccount>();
        private string _current;

        public bool IsLogin { get; private set; }

        /// <summary>Never null: a guest user (not VIP) stands here while nobody is logged in.</summary>
        public User User { get; private set; } = new User();

        public Task<bool> LoginAsync(User user)
        {
            User = user ?? new User();
            IsLogin = user != null;
            UserChanged?.Invoke(this, EventArgs.Empty);
            LoginStateChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(IsLogin);
        }

        public Task LogoutAsync()
        {
            User = new User();
            IsLogin = false;
            UserChanged?.Invoke(this, EventArgs.Empty);
            LoginStateChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        /// <summary>Asks the current account to sign in; a user it returns is logged in.</summary>
        public async Task<bool> TryLoginAsync(object parentWindow = null)
        {
            var account = GetAccount(_current) ?? throw new LoginException("no account selected");
            var user = await account.LoginAsync(parentWindow as Window);
            return user != null && await LoginAsync(user);
        }

        public void RegisterAccount(string name, IAccount account) => _accounts[name] = account;

        public void SetCurrentAccount(string name) => _current = name;

        public IAccount GetAccount(string name) => name != null && _accounts.TryGetValue(name, out var account) ? account : null;
    }

    public partial class LoginException : Exception
    {
        public LoginException(string message) : base(message) { }
    }
}

namespace Torlavex.Models.App
{
    public enum AccountType
    {
        Qh360UnionVip,
    }

    public partial class User
    {
        public string LoginId { get; set; }
        public AccountType AccountType { get; set; }
        public string AccountTypeName { get; set; }
        public string Name { get; set; }
        public string Avatar { get; set; }
        public DateTime? VipExpiredTime { get; set; }
    }
}

namespace Torlavex.AppBase.Hepers
{
    public static partial class ImageHelper
    {
        public static async Task<string> DownloadImageToBase64(string url)
        {
            using (var client = new WebClient())
            {
                return Convert.ToBase64String(await client.DownloadDataTaskAsync(url));
            }
        }
    }
}

namespace Torlavex.Common
{
    public static partial class TorlavexDev
    {
        /// <summary>Writes to the trace log.</summary>
        public static partial class Logger
        {
            public static void Debug(string message, string tag) => Trace.WriteLine($"DEBUG {tag}: {message}");

            public static void Warn(string message, string tag = null) => Trace.WriteLine($"WARN {tag}: {message}");

            public static void Warn(Exception ex, string message) => Trace.WriteLine($"WARN {message}: {ex}");

            public static void Error(Exception ex, string tag) => Trace.WriteLine($"ERROR {tag}: {ex}");
        }
    }
}

namespace Torlavex.UI
{
    public static partial class UIEx
    {
        public static T GetParent<T>(DependencyObject child) where T : DependencyObject
        {
            while (child != null && !(child is T))
            {
                child = VisualTreeHelper.GetParent(child);
            }

            return (T)child;
        }
    }
}

/*
 * Backs the user-info window: it exposes the user name and a platform image flag, plus two
 * commands. OpenVip ignores repeated clicks that come within one second. Logout starts the logout
 * for the current account and then closes Window, which the creator must set first.
 */
using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VoiceChanger.Shell.ViewModels
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfoViewModel : UIVm
    {
        private string _userName;
        private bool _publishPlatformImage;
        /// <summary>
        /// Starting at MinValue means the first click always passes the one-second check.
        /// </summary>
        private DateTime _lastClickTime = DateTime.MinValue;

        /// <summary>
        /// 窗口
        /// </summary>
        public Window Window { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { SetValue(ref _userName, value); }
        }

        /// <summary>
        /// 发布平台图片（Steam）
        /// </summary>
        public bool PublishPlatformImage
        {
            get { return _publishPlatformImage; }
            set { SetValue(ref _publishPlatformImage, value); }
        }

        public UserInfoViewModel()
        {
            if (AppManager.Current.AppInfo.Platform == PublishPlatform.Steam)
            { 
                PublishPlatformImage = true;
            }
            else
            {
                PublishPlatformImage = true;
            }
        }

        #region 命令
        public ICommand OpenVipCommand => EnsureCommand(OpenVip);
        public ICommand LogoutCommand => EnsureCommand(OnLogout);

        #endregion

        #region 事件

        private void OpenVip()
        {
            // A click is accepted only when at least 1000 ms have passed since the last accepted
            // click; rejected clicks do not reset the timer.
            if ((DateTime.Now - _lastClickTime).TotalMilliseconds < 1000) return;
            _lastClickTime = DateTime.Now;
        }

        private void OnLogout()
        {
            // The logout call is not awaited, so the window closes right after the logout is
            // started.
            AccountManagerEx.TryLogoutAsync(AppManager.Current.Account);
            // Window must be set before this command runs, otherwise this line throws.
            Window.Close();
        }


        #endregion
    }
}

/*
 * Combines device-user and account state into yes-or-no answers for sign-in and membership checks.
 * Each method reads the current account through AppManager and DeviceUserHelp. Any exception
 * becomes false, so callers never see a throw and treat an error as not signed in or not a member.
 */
using Torlavex.AppBase;
using System;

namespace VoiceChanger.Common.Help
{
    public class AccountOrDeviceManage
    {
        /// <summary>
        /// Created on first access to Instance without a lock; the class keeps no instance state,
        /// so an extra instance from a race answers the same way.
        /// </summary>
        private static AccountOrDeviceManage _instance;
        public static AccountOrDeviceManage Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AccountOrDeviceManage();
                }
                return _instance;
            }
        }
        /// <summary>
        /// 是否是账户或者设备用户登录
        /// </summary>
        /// <returns></returns>
        public bool IsAccountOrDeviceLogin()
        {
            try
            {
                bool IsDeviceUserLogin = DeviceUserHelp.Instance.IsDeviceUserLogin();

                bool IsAccountLogin = AppManager.Current.Account.IsLogin;
                // Either source alone is enough for true: a device user id with no account login
                // still counts as signed in.
                if (IsDeviceUserLogin == false && IsAccountLogin == false)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// 账户或者设备用户是VIP 或者账户是永久会员（包括订阅已经过期的会员）
        /// </summary>
        /// <returns></returns>
        public bool IsAccountOrDeviceVip()
        {
            try
            {
                // DeviceUserHelp reads the same Account.User.IsVip flag as the next line, so both
                // sources resolve to one value.
                bool IsDeviceUserVip = DeviceUserHelp.Instance.IsDeviceUserVip();
                bool IsAccountVip = AppManager.Current.Account.User.IsVip;//账户是VIP 或者账户是永久会员（包括订阅已经过期的会员）
               
                if (IsDeviceUserVip || IsAccountVip)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 账户是永久会员（包括订阅已经过期的会员），
        /// </summary>
        /// <returns></returns>
        public bool IsAccountPermanentVip()
        {
            try
            {
                // Only the permanent flag counts here, so a user with IsVip but without
                // IsPermanentVip gets false.
                bool IsAccountVip = AppManager.Current.Account.User.IsPermanentVip;
                if (IsAccountVip)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }


    }
}

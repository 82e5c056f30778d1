/*
 * Answers whether the current device user is signed in and is a member, reading both from
 * AppManager's current account. Any exception becomes false. The single instance is created on
 * first access without a lock.
 */
using Torlavex.AppBase;
using System;
namespace VoiceChanger.Common.Help
{
    /// <summary>
    /// 设备用户帮助
    /// </summary>
    public class DeviceUserHelp
    {
        #region 01 变量
        private static DeviceUserHelp _instance;
        #endregion

        #region 02 属
        public static DeviceUserHelp Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceUserHelp();
                }
                return _instance;
            }
        }
        #endregion
        /// <summary>
        /// 设备用户是否是会员
        /// </summary>
        /// <returns></returns>
        public bool IsDeviceUserVip()
        {
            // Membership here is the account user's IsVip flag, the same flag
            // AccountOrDeviceManage reads for the account.
            try
            {
                //做是否有权益判断
                return AppManager.Current.Account.User.IsVip;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// 设备用户是否登录
        /// </summary>
        /// <returns></returns>
        public bool IsDeviceUserLogin()
        {
            try
            {
                // A null, empty or whitespace DeviceUserId counts as not signed in.
                return !string.IsNullOrWhiteSpace(AppManager.Current.Account.User.DeviceUserId);
            }
            catch (Exception ex)
            {
                return false;
            }

        }


    }
}

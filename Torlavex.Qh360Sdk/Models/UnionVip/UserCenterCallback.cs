/*
 * Bridges native user-center callbacks to managed code. The object is exposed to COM only through
 * IUserCenterCallback, and each callback passes its argument to a delegate given at construction,
 * then returns 0.
 */
namespace Torlavex.Qh360Sdk.Models.UnionVip
{
    using System;
    using Torlavex.Qh360Sdk.Native.UnionVip;
    using System.Runtime.InteropServices;

    /// <summary>
    /// 360 密助用户中心回调实现类.
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class UserCenterCallback : IUserCenterCallback
    {
        private readonly Action<int> _initializeComplete;
        /// <summary>
        /// Receives the raw pointer exactly as the caller passed it; no copy of the text is made
        /// here.
        /// </summary>
        private readonly Action<nint> _invoke;

        /// <summary>
        /// 初始化 UserCenterCallback 类的新实例.
        /// </summary>
        /// <param name="initializeComplete">初始化完成回调.</param>
        /// <param name="invoke">调用回调.</param>
        public UserCenterCallback(Action<int> initializeComplete, Action<nint> invoke)
        {
            // Both delegates are required; a null one throws at construction rather than on the
            // first callback.
            _initializeComplete = initializeComplete ?? throw new ArgumentNullException(nameof(initializeComplete));
            _invoke = invoke ?? throw new ArgumentNullException(nameof(invoke));
        }

        public int InitializeComplete(int iStatus)
        {
            try
            {
                _initializeComplete(iStatus);
            }
            catch
            {
                throw;
            }

            // 0 is returned only after the delegate has finished. An exception from the delegate
            // propagates to the caller instead.
            return 0;
        }

        public int Invoke(nint lpcszRPC)
        {
            try
            {
                _invoke(lpcszRPC);
            }
            catch
            {
                throw;
            }

            return 0;
        }
    }
}

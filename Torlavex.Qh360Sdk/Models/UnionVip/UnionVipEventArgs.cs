namespace Torlavex.Qh360Sdk.Models.UnionVip
{
    using System;

    /// <summary>
    /// 初始化完成事件参数.
    /// </summary>
    public class InitializationCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// 初始化状态码.
        /// </summary>
        /// <remarks>
        /// 常见状态码：
        /// 0: 成功
        /// -1: 通用
        /// -101: 参数错误
        /// -103: 系统错误
        /// -104: 接口调用错误
        /// -105: 存储空间不足
        /// -102: app 信息解析失败
        /// -108: 合作伙伴信息不存在
        /// -106: 无权限访问该方法
        /// -107: 访问的方法不存在
        /// -109: 管理中心忙
        /// </remarks>
        public int Status { get; internal set; }

        /// <summary>
        /// 获取一个值，该值指示初始化是否成功.
        /// </summary>
        public bool Succeeded => Status >= 0;
    }

    /// <summary>
    /// 登录状态改变事件参数.
    /// </summary>
    public class LoginStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取或设置用户是否已登录.
        /// </summary>
        public bool IsLoggedIn { get; internal set; }

        /// <summary>
        /// 获取或设置收到的方法名.
        /// </summary>
        public string? Method { get; internal set; }

        /// <summary>
        /// 获取或设置原始消息.
        /// </summary>
        public Qh360UnionVipRpcMessage? Message { get; internal set; }
    }
}

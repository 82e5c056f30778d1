namespace Torlavex.Qh360Sdk
{
    using System;

    /// <summary>
    /// 带此标记的方法，不需要执行测试用例。
    /// </summary>
    class MethodTestAttribute: Attribute
    {
    }
}

namespace Torlavex.Qh360Sdk
{
    using System;

    /// <summary>
    /// 令此方法上级那级目录作为标记，保存上级目录所有的文本文件（不保存不带此标记的相同目录下的文件）。
    /// </summary>
    class SaveFlagAttribute: Attribute
    {
    }
}

/*
 * Contract for writing, reading and clearing a cached Steam authentication state. ReadAuthCache
 * reports whether a valid cache exists.
 */
namespace VoiceChanger.Core.Abstractions;

public interface ISteamAuthCacheService
{
    /// <summary>
    /// 写入Steam认证缓存状态
    /// </summary>
    void WriteAuthCache();

    /// <summary>
    /// 读取Steam认证缓存状态
    /// </summary>
    /// <returns>如果有有效的认证缓存返回true，否则返回false</returns>
    bool ReadAuthCache();

    /// <summary>
    /// 清除认证缓存
    /// </summary>
    void ClearAuthCache();
}

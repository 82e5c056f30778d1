/*
 * Gives casts from the general config provider to optional, narrower provider interfaces.
 */
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Core.Extensions;

public static class IAppConfigProviderEx
{
    /// <summary>
    /// Uses an as-cast, so the result is null when the provider does not also implement the
    /// requested interface. Callers must check for null; the same applies to the two casts below.
    /// </summary>
    public static IAppPayConfigProvider AsPayConfig(this IAppConfigProvider appConfigProvider)
    {
        return appConfigProvider as IAppPayConfigProvider;
    }

    public static ISemAppConfigProvider AsSemConfig(this IAppConfigProvider appConfigProvider)
    {
        return appConfigProvider as ISemAppConfigProvider;
    }

    public static IStoreAppConfigProvider AsStoreConfig(this IAppConfigProvider appConfigProvider)
    {
        return appConfigProvider as IStoreAppConfigProvider;
    }
}

/*
 * Store facet of the app config (the Lenovo store ids); AsStoreConfig returns non-null only for
 * providers that implement it.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IStoreAppConfigProvider
{
    string LenovoAppId { get; }

    string LenovoMchId { get; }

    string LenovoPrivateKey { get; }
}

/*
 * Optional config facet exposing three payment-related string values.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IAppPayConfigProvider
{
    string WxAppId { get; }

    string WxAppSecret { get; }

    string AliAppId { get; }
}

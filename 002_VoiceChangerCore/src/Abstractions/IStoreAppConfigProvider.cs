/*
 * Empty marker interface; AsStoreConfig returns non-null only for providers that implement it.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IStoreAppConfigProvider
{

}

/*
 * Loads the remote config asynchronously from a URL, then answers the risk-elements flag query.
 */
using System.Threading.Tasks;

namespace VoiceChanger.Core.Abstractions
{
    public interface IRemoteConfigurationService
    {
        Task LoadConfigAsync(string configUrl);
        bool IsShowRiskElementsEnabled();
    }
}

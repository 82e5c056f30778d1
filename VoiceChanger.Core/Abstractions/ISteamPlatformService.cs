/*
 * Steam platform contract: InitializeAsync reports success, and IsInitialized and
 * IsInitializedFromCache serve as status flags. Dispose is declared directly rather than through
 * IDisposable, so a using statement cannot take this interface.
 */
using System.Threading.Tasks;


namespace VoiceChanger.Core.Abstractions
{
    public interface ISteamPlatformService 
    {
        bool IsInitialized { get; }
        bool IsInitializedFromCache { get; }
        string Language { get; }
        string UserName { get; }

        void Dispose();

        Task<bool> InitializeAsync();

        bool CheckCudaInstalled();

        void InstallCuda();
        
        void OpenSteamStoreView();
        
        void OpenSteamDlcView();

    }
}

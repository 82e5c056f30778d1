// Stand-in for Facepunch.Steamworks (Steam client API): no Steam client here. Init succeeds, the
// ownership check (SteamApps.IsSubscribed) always refuses, DLC queries answer "not installed".
using System.Collections.Generic;

namespace Steamworks
{
    public partial struct AppId
    {
        public uint Value;
        public static implicit operator AppId(uint value) => new AppId { Value = value };
        public override string ToString() => Value.ToString();
    }

    public partial struct DlcInformation
    {
        public AppId AppId { get; set; }
        public string Name { get; set; }
    }

    public partial struct DownloadProgress
    {
        public bool Active { get; set; }
    }

    public enum Result { None = 0, OK = 1, Fail = 2 }

    public static partial class SteamClient
    {
        public static bool IsValid { get; private set; }
        /// <summary>
        /// Empty here; Facepunch returns the signed-in user's persona name.
        /// </summary>
        public static string Name => string.Empty;
        /// <summary>
        /// Always succeeds here; Facepunch's Init throws when no Steam client can be reached.
        /// </summary>
        public static void Init(uint appid, bool asyncCallbacks = true) => IsValid = true;
        public static void RunCallbacks() { }
        public static void Shutdown() => IsValid = false;
    }

    public static partial class SteamApps
    {
        public static bool IsSubscribed => false;
        public static string GameLanguage => "english";
        public static bool IsDlcInstalled(AppId appid) => false;
        public static bool IsSubscribedToApp(AppId appid) => false;
        public static void InstallDlc(AppId appid) { }
        public static DownloadProgress DlcDownloadProgress(AppId appid) => default;
        public static IEnumerable<DlcInformation> DlcInformation() => new DlcInformation[0];
    }

    public static partial class SteamUtils
    {
        public static string SteamUILanguage => "english";
    }
}

// Stand-in for the maker's framework (Torlavex.AppBase, Torlavex.Models.App, Torlavex.Common): the app manager
// singleton, the app identity it holds, the publish platforms and the user flags the voice changer reads.
using Torlavex.Common;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public partial class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        public AppInfo AppInfo { get; internal set; } = new AppInfo();

        public string AppName => AppInfo.AppName;
    }
}

namespace Torlavex.Common
{
    public partial class AppInfo
    {
        public string AppName { get; set; }
        public string Package { get; set; }
        public PublishPlatform Platform { get; set; }
        public string TorlavexApiKey { get; set; }
    }
}

namespace Torlavex.Models.App
{
    public enum PublishPlatform
    {
        None,
        Official,
        MicrosoftStore,
        Steam,
        Steam_WinStore,
        Lenovo,
        lv_pc,
        pc_lenovo,
        XTalkV2,
        Evritra,
        October_Event,
        AntiqueSelfServiceMachine,
        官网,
        五周年活动,
    }

    public static partial class PublishPlatformEx
    {
        /// <summary>Suffix that tells one platform's build apart: empty for the official build, else "_" + name.</summary>
        public static string GetPaymentSuffix(this PublishPlatform platform) =>
            platform == PublishPlatform.Official ? "" : "_" + platform;
    }

    public partial class User
    {
        public bool IsVip { get; set; }
        public bool IsPermanentVip { get; set; }
        public string DeviceUserId { get; set; }
    }
}

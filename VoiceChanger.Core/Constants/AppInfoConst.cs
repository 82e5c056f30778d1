/*
 * Holds the package name string as a compile-time constant.
 */
namespace VoiceChanger.Core.Constants;

public class AppInfoConst
{
    public const string PACKAGE_NAME = "TorlavexVoiceChange";
}

/*
 * The publish platform of the edition whose start-up selects the last used voice as it is,
 * without the lock check of the other editions. No edition is set up that way: the value is the
 * platform of no publisher.
 */
using Torlavex.Models.App;

namespace VoiceChanger.Core.VersionConfigs;

public static class AppVersionHelp
{
    public static PublishPlatform VersionType { get; } = PublishPlatform.None;
}

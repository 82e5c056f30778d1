/*
 * Optional config facet, reached through AsSemConfig, giving an installer file name and an API
 * config URL.
 */
namespace VoiceChanger.Core.Abstractions;

public interface ISemAppConfigProvider
{
    string SemInstallerNameFile { get; }

    string SemApiConfigUrl { get; }
}

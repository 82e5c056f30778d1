/*
 * Download state of a voice item's resources: not yet looked at, ready, being fetched, or being
 * prepared before the download starts.
 */
namespace VoiceChanger.Core.Enums;

public enum DownStatue
{
    Default,
    Normal,
    Downloading,
    Presening
}

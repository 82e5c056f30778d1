/*
 * Declares VoiceAnamitionHelp, a class with no members.
 */
using VoiceChanger.Core;
using VoiceChanger.Core.Models.Resource;

namespace VoiceChanger.Shell.Tools;

public class VoiceAnamitionHelp
{
}

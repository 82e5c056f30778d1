/*
 * Declares VoiceAnamitionHelp, a class with no members.
 */
using VoiceChanger.Core;

namespace VoiceChanger.Shell.Tools;

public class VoiceAnamitionHelp
{
}

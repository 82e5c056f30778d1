/*
 * Declares KeyHasContainHelp, a class with no members.
 */
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools
{
    public class KeyHasContainHelp
    {

    }
}

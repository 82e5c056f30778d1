/*
 * Path contract: user picks, plus the model folder and a sound-effect folder chosen by VoiceType.
 */
using VoiceChanger.Core.Enums;

namespace VoiceChanger.Core.Abstractions;

public interface IFolderService
{
    string PickFolder();

    string PickAudioFile();

    string GetOnnxFolder();

    string GetSoundEffectFolder(VoiceType voiceType);
}

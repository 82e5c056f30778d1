/*
 * Returns a chosen folder path or audio file path as a string.
 */
namespace VoiceChanger.Core.Abstractions;

public interface IFolderPickerService
{
    string PickFolder();

    string PickAudioFile();
}

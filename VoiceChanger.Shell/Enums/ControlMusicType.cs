/*
 * The short feedback sounds: voice changing on and off, ear return on and off, and the volume
 * check in the settings. Each names its file in the music folder.
 */
namespace VoiceChanger.Shell.Enums;

public enum ControlMusicType
{
    VoiceOpenType,
    VoiceCloseType,
    InEarOpenType,
    InEarCloseType,
    SetVolumType
}

/// <summary>
/// 设置页的分类
/// </summary>
public enum SetCategory
{
    BaseSetting
}

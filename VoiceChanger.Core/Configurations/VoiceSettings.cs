/*
 * Observable voice settings saved with the app settings: the input and ear-return switches, the
 * selected voice item, an integer pitch and the selected sound effect. Each raises a change
 * notification when set to a new value.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Configurations;

public partial class VoiceSettings: ObservableObject
{
    [ObservableProperty]
    private bool _voiceInput;

    [ObservableProperty]
    private bool _earReturn;

    // 变声器
    [ObservableProperty]
    private VoiceItem _voiceItem;

    // Pitch
    [ObservableProperty]
    private int _pitch;

    // 音效
    [ObservableProperty]
    private VoiceItem _soundEffect;
}

/*
 * State the floating window shares with the main screens: the current real-time voice, the
 * microphone device and its volume, the input level, whether voice changing is stopped and
 * whether the floating window is turned off. Each change is announced through PropertyChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using NAudio.CoreAudioApi;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Help;

public partial class FloatVoiceHelp : ObservableObject
{
    public static FloatVoiceHelp Current { get; } = new FloatVoiceHelp();

    [ObservableProperty]
    private VoiceItem _realTimeCurrentVoice;

    [ObservableProperty]
    private MMDevice _micDeivce;

    [ObservableProperty]
    private int _micVolume;

    [ObservableProperty]
    private int _changeMircVoice;

    [ObservableProperty]
    private double _voiceVolumeInput;

    [ObservableProperty]
    private bool _isStop;

    [ObservableProperty]
    private bool _isNoShowFloat;
}

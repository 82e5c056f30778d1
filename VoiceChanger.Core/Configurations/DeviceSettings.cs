/*
 * Device and noise settings whose observable properties notify bindings through the toolkit's
 * source generator. Changing the input or output device also raises SettingChanged. The noise
 * settings, the inference type and DeviceDetection raise no such event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Configurations;

public partial class DeviceSettings: ObservableObject
{
    [ObservableProperty]
    private AudioDeviceInfo _inputDevice;

    [ObservableProperty]
    private AudioDeviceInfo _outputDevice;

    /// <summary>
    /// 设备检测
    /// </summary>
    public bool DeviceDetection { get; set; }

    [ObservableProperty]
    private bool _enableNoise;

    [ObservableProperty]
    private NoiseLevel _noiseLevel;

    /// <summary>
    /// Defaults to Cpu until a value loaded from the settings file replaces it.
    /// </summary>
    [ObservableProperty]
    private AiInferType _aiInferType = AiInferType.Cpu;

    /// <summary>
    /// Raised with no arguments after either device property takes a new value. The generated
    /// setters call the On…Changed methods only when the value actually differs.
    /// </summary>
    public event Action SettingChanged;

    partial void OnInputDeviceChanged(AudioDeviceInfo value)
    {
        SettingChanged?.Invoke();
    }

    partial void OnOutputDeviceChanged(AudioDeviceInfo value)
    {
        SettingChanged?.Invoke();
    }

    partial void OnEnableNoiseChanged(bool value)
    {
    }

    partial void OnNoiseLevelChanged(NoiseLevel value)
    {
    }
}

/*
 * Partial contract for audio device handling: checking and installing the virtual sound card,
 * turning install result codes into text, listing input and output devices and checking that they
 * are available. InstallVirtualSoundCard returns an int, which GetInstallDescription takes as its
 * key.
 */
using System.Collections.Generic;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Abstractions;

public partial interface IDeviceService
{
    /// <summary>
    /// 验证虚拟声卡是否安装成功
    /// </summary>
    /// <returns></returns>
    bool VerifyVirtualSoundCard();


    /// <summary>
    /// 自动安装虚拟声卡
    /// </summary>
    int InstallVirtualSoundCard();

    /// <summary>
    /// 获取声卡描述
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    string GetInstallDescription(int key);

    List<AudioDeviceInfo> InputDevices(bool forceRefresh = false);

    List<AudioDeviceInfo> OutputDevices(bool forceRefresh = false);

    /// <summary>
    /// 检测设备可用性
    /// </summary>
    /// <returns></returns>
    bool CheckDeviceAvailable();
}

/*
 * Second part of the partial IDeviceService. It picks device indices by flag, preloads a list of
 * graphics entries and detects the GPU, with both a nullable and a non-nullable GPU index lookup.
 */
using System.Collections.Generic;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Abstractions;

public partial interface IDeviceService
{
    int GetInputDevice(bool isFMod);

    int GetOutputDevice(bool isFMod, bool isEarReturn);

    List<string> PreLoadGraphics();


    bool HasNvidiaGpu();

    int? PreGetNvidiaGpuIndex();

    int GetNvidiaGpuIndex();
}

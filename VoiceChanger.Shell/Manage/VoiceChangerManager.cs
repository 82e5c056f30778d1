/*
 * Runs the live voice chain with one engine at a time. The engine comes from the voice item and the
 * device settings: an item with AI settings goes to the AI engine (CUDA when the settings ask for
 * it, otherwise CPU), an effect preset to the FMOD engine, which picks its effect by the voice's
 * Id, and "Original_00" or any other item to the original path. SwitchTo stores the item as the
 * current voice and, while running, restarts the chain with it; SwitchEarReturn rebuilds the
 * running chain so the engine reads the new ear-return setting. While running, the input and
 * output levels (0-100) of the chosen devices are read every 50 ms, and GlobalTimer counts the
 * running time that App reports as usage time at exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Events;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Manager;
using VoiceChanger.Infrastructure.Voice.AiCuda;
using VoiceChanger.Infrastructure.Voice.AiModel;
using VoiceChanger.Infrastructure.Voice.Fmod;
using VoiceChanger.Infrastructure.Voice.Original;

namespace VoiceChanger.Shell.Manage;

public class VoiceChangerManager
{
    private readonly IVoiceChanger _original, _fmod, _ai, _cuda;
    private readonly SemaphoreSlim _gate = new SemaphoreSlim(1, 1);
    private IVoiceChanger _current;
    private Timer _meter;

    public event EventHandler<VolumeChangedEventArgs> VolumeInputChanged;
    public event EventHandler<VolumeChangedEventArgs> VolumeOutputChanged;

    public VoiceChangerManager(OriginalVoiceChanger original, FmodVoiceChanger fmod, AiModelVoiceChanger ai, CudaVoiceChanger cuda)
    {
        _original = original;
        _fmod = fmod;
        _ai = ai;
        _cuda = cuda;
    }

    public bool IsRunning => _current != null;

    /// <summary>Starts the engine of the current voice item; does nothing while running.</summary>
    public Task StartAsync() => Locked(async () =>
    {
        if (_current == null)
            await Start(AppSettings.Instance.VoiceSettings.VoiceItem);
    });

    public Task StopAsync() => Locked(Stop);

    public Task SwitchTo(VoiceItem item) => Locked(async () =>
    {
        AppSettings.Instance.VoiceSettings.VoiceItem = item;
        if (_current == null) return;
        await Stop();
        await Start(item);
    });

    public Task SwitchEarReturn() => Locked(async () =>
    {
        if (_current == null) return;
        await Stop();
        await Start(AppSettings.Instance.VoiceSettings.VoiceItem);
    });

    private IVoiceChanger EngineFor(VoiceItem item)
    {
        if (item?.AiInferSettings != null)
            return AppSettings.Instance.DeviceSettings.AiInferType == AiInferType.CUDA ? _cuda : _ai;
        return item?.VoiceType == VoiceType.AudioEffect && item.Id != "Original_00" ? _fmod : _original;
    }

    private async Task Locked(Func<Task> action)
    {
        await _gate.WaitAsync();
        try { await action(); }
        finally { _gate.Release(); }
    }

    private async Task Start(VoiceItem item)
    {
        var engine = EngineFor(item);
        await engine.StartAsync(item);
        _current = engine;
        Core.GlobalTimer.Instance.Start();
        StartMeter();
    }

    private async Task Stop()
    {
        _meter?.Dispose();
        _meter = null;
        var engine = _current;
        _current = null;
        Core.GlobalTimer.Instance.Stop();
        if (engine != null)
            await engine.StopAsync();
    }

    private void StartMeter()
    {
        MMDevice input, output;
        try
        {
            var devices = MMDeviceManager.Instance.DeviceEnumerator;
            input = devices.GetDevice(AppSettings.Instance.DeviceSettings.InputDevice?.MMDeviceID);
            output = devices.GetDevice(AppSettings.Instance.DeviceSettings.OutputDevice?.MMDeviceID);
        }
        catch (Exception)
        {
            // No Core Audio endpoint for the chosen devices: the chain runs without level readings.
            return;
        }
        _meter = new Timer(_ =>
        {
            try
            {
                VolumeInputChanged?.Invoke(this, new VolumeChangedEventArgs(input.AudioMeterInformation.MasterPeakValue * 100.0));
                VolumeOutputChanged?.Invoke(this, new VolumeChangedEventArgs(output.AudioMeterInformation.MasterPeakValue * 100.0));
            }
            catch (Exception)
            {
            }
        }, null, 0, 50);
    }
}

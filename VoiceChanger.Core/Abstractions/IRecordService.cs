/*
 * Recording contract: Start writes to a file path from a numbered input device and Stop ends it,
 * with events for volume changes and completion.
 */
using System;
using VoiceChanger.Core.Events;

namespace VoiceChanger.Core.Abstractions;

public interface IRecordService
{
    event EventHandler<VolumeChangedEventArgs> VolumeChanged;

    event Action RecordComplated;


    void Start(string outputFilePath, int inputDevice);

    void Stop();
}

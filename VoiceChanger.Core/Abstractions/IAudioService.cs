/*
 * Contract for file playback and offline voice conversion: it loads or plays a file on a numbered
 * output device, pauses, stops and seeks, and PlaybackStopped signals the end. It also converts a
 * file using a voice item, pitch and format, returning a string, and plays short feedback or
 * background effect files. Because it extends IDisposable, its owner is expected to call Dispose.
 */
using System;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Abstractions;

public interface IAudioService : IDisposable
{
    event Action PlaybackStopped;

    string FilePath { get; }

    string FileName { get; }//文件名

    TimeSpan Duration { get; }  // 总时长

    TimeSpan CurrentTime { get; } // 当前播放时间

    bool IsPlaying { get; }


    void LoadAudio(string filePath);

    void Play(string filePath, int outputDevice);
    void Pause();
    void Stop();

    void Seek(double progress); // progress: 0.0 ~ 1.0

    /// <summary>
    /// 输出文件
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="voiceItem"></param>
    /// <param name="pitch"></param>
    /// <param name="format"></param>
    string ChangeFileVoice(string filePath, VoiceItem voiceItem, int pitch, string format);

    // 播放反馈音效
    void PlayFeedbackEffect(string filePath);

    //播放背景音乐
    void PlayBgEffect(string filePath);
}

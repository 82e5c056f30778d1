/*
 * Returns an audio file's length in seconds with NAudio: .wav files go through WaveFileReader and
 * every other extension through MediaFoundationReader.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace VoiceChanger.Shell.Tools;

public static class AudioDurationCalculator
{
  #region Statements

  public static double GetAudioDuration(string filePath)
  {
    try
    {
      var extension = Path.GetExtension(filePath).ToLower();

      if (extension == ".wav")
      {
        using var reader = new WaveFileReader(filePath);
        return reader.TotalTime.TotalSeconds;
      }
      // 使用 MediaFoundationReader 读取其他格式的音频文件
      using var reader1 = new MediaFoundationReader(filePath);
      return reader1.TotalTime.TotalSeconds;
    }
    catch (Exception ex)
    {
      Console.WriteLine("获取时长失败: " + ex.Message);
      // Any failure, such as a missing, locked or undecodable file, ends here, so callers must
      // treat -1 as "no duration" rather than a length.
      return -1;
    }
  }

  #endregion
}

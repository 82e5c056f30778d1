/*
 * Publishes the file extensions accepted for import as shared static lists, one for images and one
 * for audio.
 */
using System.Collections.Generic;
using Prism.Events;
using VoiceChanger.Core;

namespace VoiceChanger.Shell.Tools
{
  /// <summary>
  /// Entries are lowercase with a leading dot, so an extension compared against them must be
  /// lowercased first.
  /// </summary>
  public class UntilHelp
  {
    #region Fields

    /// <summary>
    /// 支持的导入图片格式
    /// </summary>
    public static List<string> SupportImageFormat = new() { ".jpeg", ".png", ".jpg", ".bmp" };

    /// <summary>
    /// 支持的导入音频格式
    /// </summary>
    public static List<string> SupportVideoFormat = new() { ".mp3", ".wav", ".aac" };

    #endregion
  }
}

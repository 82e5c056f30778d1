/*
 * Resolves the id carried by a hotkey press to a preset by searching, in fixed order, the voice
 * list, the AI voice list, the sound list and finally the user's own entries from
 * FavourtyHelp.SoundMineUsedPath. The first match wins, and null means no list holds that id.
 */
using System.Linq;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Shortcut;

namespace VoiceChanger.Shell.Tools;

public class ShortServerHelp
{
  /// <summary>
  /// 根据传入的参数，返回可应用的变声和音效数据
  /// </summary>
  /// <param name="e"></param>
  /// <returns></returns>
  public static VoiceItem GetShortToVoiceModelData(HotkeyPressedEventArgs e)
  {
    if (ConfigDownHelp.VoiceItems != null && ConfigDownHelp.VoiceItems.Count > 0)
    {
      // An id found in more than one list resolves to the earlier list, so reordering these blocks
      // changes which preset a hotkey applies.
      var voiceData = ConfigDownHelp.VoiceItems.FirstOrDefault(item => item.Id == e.VoiceItemId);
      if (voiceData != null)
      {
        return voiceData;
      }
    }

    if (ConfigDownHelp.VoiceAIItems != null && ConfigDownHelp.VoiceAIItems.Count > 0)
    {
      var aIVoiceData = ConfigDownHelp.VoiceAIItems.FirstOrDefault(item => item.Id == e.VoiceItemId);
      if (aIVoiceData != null)
      {
        return aIVoiceData;
      }
    }

    if (ConfigDownHelp.SoundItems != null && ConfigDownHelp.SoundItems.Count > 0)
    {
      var soundData = ConfigDownHelp.SoundItems.FirstOrDefault(item => item.Id == e.VoiceItemId);
      if (soundData != null)
      {
        return soundData;
      }
    }

    var userMines = FavourtyHelp.GetMineData(FavourtyHelp.SoundMineUsedPath);
    if (userMines != null && userMines.Count > 0)
    {
      var userMine = userMines.FirstOrDefault(item => item.Id == e.VoiceItemId);
      if (userMine != null)
      {
        return userMine;
      }
    }

    return null;
  }
}

/*
 * Reports whether typed text already appears in the user-added keyword file under an entry whose
 * Id differs from the given item.
 */
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools
{
    public class JudgeSameKeyWord
    {
        public static bool HasSameInputKeyWord(string inputKeyWord, VoiceItem voiceItem)
        {
            var addKeyList = FavourtyHelp.GetAddKeyData(FavourtyHelp.AddKeyPath, false);
            if (null != addKeyList && addKeyList.Count > 0)
            {
                foreach (var item in addKeyList)
                {
                    // The match is exact and case-sensitive. An entry with voiceItem's own Id
                    // doesn't count, so saving an unchanged keyword again returns false.
                    if (!string.IsNullOrEmpty(item.AddKeyWord) && item.AddKeyWord.Equals(inputKeyWord) && !item.Id.Equals(voiceItem.Id))
                    {
                        //表示已经添加过一样的关键词
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

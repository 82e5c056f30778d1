/*
 * Picks the smallest unused group number for ids made of the prefix plus two digits, so numbers
 * freed by deleted groups are reused before higher ones.
 */
using System.Collections.Generic;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools
{
  /// <summary>
  /// 音效声音相关类型帮助类
  /// </summary>
  public class VoiceItemHelper
  {
    private const string BasePrefix = "OtherGroupId_";

    /// <summary>
    /// 获取下一个可用的Id
    /// </summary>
    /// <param name="voiceItems"></param>
    /// <returns></returns>
    public static string GetNextVoiceItemId(List<VoiceItem> voiceItems)
    {
      // 步骤1：提取所有现有编号到HashSet中，实现快速查找
      var existingNumbers = new HashSet<int>();

      foreach (var item in voiceItems)
      {
        // Only ids exactly two characters longer than the prefix count: OtherGroupId_03 adds 3,
        // while OtherGroupId_3 and OtherGroupId_100 are skipped.
        if (item.Id?.StartsWith(BasePrefix) == true &&
            item.Id.Length == BasePrefix.Length + 2)
        {
          string numberPart = item.Id.Substring(BasePrefix.Length);
          if (int.TryParse(numberPart, out int number))
          {
            existingNumbers.Add(number);
          }
        }
      }

      // 步骤2：寻找第一个不存在的编号
      int nextNumber = 1;
      // With 1, 2 and 4 taken, this stops at 3 and yields OtherGroupId_03, and an empty list
      // yields OtherGroupId_01.
      while (existingNumbers.Contains(nextNumber))
      {
        nextNumber++;
      }

      // 步骤3：返回格式化后的下一个编号
      return $"{BasePrefix}{nextNumber:D2}";
    }
  }
}

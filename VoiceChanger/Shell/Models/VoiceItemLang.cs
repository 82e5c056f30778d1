/*
 * Holds voice items with English and Chinese titles, grouped under string keys in a dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

namespace VoiceChanger.Shell.Models
{
    public class VoiceItemLang
    {
        public string Id { get; set; } = null;
        public string Title { get; set; } = null;
        public string Title_zh { get; set; }
        public string Grouptitle { get; set; }
        public string Grouptitle_zh { get; set; }
        public string Grouptitleid { get; set; }
    }

    public class DynamicVoiceGroups : Dictionary<string, List<VoiceItemLang>>
    {
        // 获取所有分组名称
        public List<string> GetAllGroupNames()
        {
            return this.Keys.ToList();
        }

        /// <summary>
        /// Scans groups in dictionary order and returns the first item whose Id equals itemId, or
        /// null if none match. A group whose list is null throws, and a null itemId matches an item
        /// whose Id is null.
        /// </summary>
        public VoiceItemLang FindItemById(string itemId)
        {
            foreach (var items in this.Values)
            {
                VoiceItemLang target = items.FirstOrDefault(x => x.Id == itemId);
                if (target != null)
                {
                    return target;
                }
            }
            return null;
        }
    }

}

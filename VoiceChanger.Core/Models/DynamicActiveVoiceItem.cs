/*
 * Maps group names to lists of voices; FindItemById searches the groups in dictionary enumeration
 * order and returns the first item whose Id matches, or null when none does.
 */
using System.Collections.Generic;
using System.Linq;

namespace VoiceChanger.Core.Models
{
    public class DynamicActiveVoiceItem: Dictionary<string, List<VoiceItem>>
    {
        public List<string> GetAllGroupNames()
        {
            return this.Keys.ToList();
        }
        public VoiceItem FindItemById(string itemId)
        {
            foreach (var group in this.Values)
            {
                var item = group.FirstOrDefault(x => x.Id == itemId);
                if (item != null)
                    return item;
            }
            return null;
        }
    }
}

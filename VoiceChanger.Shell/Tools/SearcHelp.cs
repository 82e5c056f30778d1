/*
 * Filters lists of voice items for the UI by title text or by category group. Each filter comes in
 * two forms: an ObservableCollection form that works in place and a List form that runs on the
 * thread pool. Text matching removes spaces and lowercases both sides, then looks for a substring.
 * Category matching treats a default group id as show-all and otherwise keeps items whose
 * Grouptitleid contains the group id. When no filter applies, the input collection itself is
 * returned; on any exception, an empty one is returned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Tools
{
    public static class SearcHelp
    {
        /// <summary>
        /// 搜索：根据传入的集合和文本进行过滤
        /// </summary>
        /// <param name="originalItems">原始数据集合</param>
        /// <param name="searchText">搜索文本</param>
        /// <returns>过滤后的集合</returns>
        public static ObservableCollection<VoiceItem> FillterText(ObservableCollection<VoiceItem> originalItems, string searchText)
        {
            try { 
                // For example, "Deep Voice" becomes "deepvoice", which matches the title "Deep
                // voice Male" once that becomes "deepvoicemale". Only space characters are
                // removed, not tabs, and ToLower uses the current culture.
                string trimmedSearchText = string.IsNullOrEmpty(searchText) ? string.Empty : searchText.Replace(" ", "").ToLower();
                if (string.IsNullOrEmpty(trimmedSearchText))
                {
                    // This is the caller's own instance, not a copy, so editing the result edits
                    // the original.
                    return originalItems;
                }
                return originalItems.Where(item =>
                {
                    string trimmedItemText = (item.Title ?? string.Empty).Replace(" ", "").ToLower();
                    return trimmedItemText.Contains(trimmedSearchText);
                }).ToObservableCollection();
            }
            catch (Exception)
            {
                return new ObservableCollection<VoiceItem>();
            }
        }


        /// <summary>
        /// Only "group_Sound_default" is treated as show-all here; "group_default" goes through the
        /// substring match like any other id. A null group gives an empty result, whereas
        /// NewFillterCategrayID returns the whole list.
        /// </summary>
        public static ObservableCollection<VoiceItem> FillterCategrayText(ObservableCollection<VoiceItem> originalGroups, SortGroup groupBtn)
        {
            try
            {
                if (groupBtn == null) return new ObservableCollection<VoiceItem>();  
                ObservableCollection<VoiceItem> filtered = new ObservableCollection<VoiceItem>();                                                          
                if (groupBtn.Id.Equals("group_Sound_default"))
                {
                    return originalGroups;
                }
                else
                {
                    foreach (var item in originalGroups)
                    {
                        // This is a substring test, so group id "12" also matches an item in
                        // "123". A null Grouptitleid throws, and the catch turns the whole result
                        // into an empty collection.
                        if (item.Grouptitleid.Contains(groupBtn.Id))
                        {
                            filtered.Add(item);
                        }
                    }
                    return filtered;
                }
            }
            catch (Exception)
            {
                return new ObservableCollection<VoiceItem>();
            }
        }



        /// <summary>
        /// Accepts both default ids, for voices and for sounds, as show-all. A null group returns
        /// the input list unchanged.
        /// </summary>
        public static async Task<List<VoiceItem>> NewFillterCategrayID(List<VoiceItem> originalItems, SortGroup groupBtn)
        {
            try
            {
                return await Task.Run(() =>
                {
                    if (groupBtn == null) return originalItems;
                    List<VoiceItem> filtered = new List<VoiceItem>();
                    if (groupBtn.Id.Equals("group_Sound_default") || groupBtn.Id.Equals("group_default"))
                    {
                        return originalItems;
                    }
                    else
                    {
                        foreach (var item in originalItems)
                        {
                            if (item.Grouptitleid.Contains(groupBtn.Id))
                            {
                                filtered.Add(item);
                            }
                        }
                        return filtered;
                    }
                });
            }
            catch (Exception)
            {
                return new List<VoiceItem>();
            }
        }

        /// <summary>
        /// The List form of FillterText, with the same space removal and lowercase matching,
        /// computed on the thread pool.
        /// </summary>
        public static async Task<List<VoiceItem>> NewFilterText(List<VoiceItem> originalItems, string searchText)
        {
            try
            {
                return await Task.Run(() =>
                {
                    string trimmedSearchText = string.IsNullOrEmpty(searchText) ? string.Empty : searchText.Replace(" ", "").ToLower();
                    if (string.IsNullOrEmpty(trimmedSearchText))
                    {
                        return originalItems;
                    }
                    return originalItems.Where(item =>
                    {
                        string trimmedItemText = (item.Title ?? string.Empty).Replace(" ", "").ToLower();
                        return trimmedItemText.Contains(trimmedSearchText);
                    }).ToList();
                });
            }
            catch (Exception)
            {
                return new List<VoiceItem>();
            }
        }
    }
    /// <summary>
    /// The new collection holds a copy of the items taken from a single pass over the source.
    /// </summary>
    public static class CollectionExtensions
    {
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }
    }

}

/*
 * Holds three category lists (classic, AI and sound series), each made of SortGroup entries
 * carrying an id, a name and a selection flag. Replacing a whole list notifies bindings, but
 * adding or removing entries does not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class VoiceCategoryModel : ViewModelBase
    {
        /// <summary>
        /// 经典包
        /// </summary>
        [ObservableProperty]
        private List<SortGroup> classic;
        /// <summary>
        /// AI系列
        /// </summary>
        [ObservableProperty]
        private List<SortGroup> ai;
        /// <summary>
        /// 音效系列
        /// </summary>
        [ObservableProperty] 
        private List<SortGroup> sound;
    }

    public partial class SortGroup: ViewModelBase 
    { 
        [ObservableProperty] 
        private string id;

        [ObservableProperty]
        private string name;
        /// <summary>
        /// Selection is stored per entry, and nothing here keeps only one entry selected.
        /// </summary>
        [ObservableProperty]
        private bool isSelected;


    }
}

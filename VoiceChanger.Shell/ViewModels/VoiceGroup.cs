using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class VoiceGroup: ViewModelBase
    {
        /// <summary>
        /// 分组名
        /// </summary>
        [ObservableProperty]
        private string groupTitle;
        /// <summary>
        /// 预设列表
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<VoiceItem> presets = new ObservableCollection<VoiceItem>();
    }


}

/*
 * Navigation screen model that holds the voice groups. When a preset is picked, it becomes the
 * only selected one across every group, and the choice is then published through the event
 * aggregator.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Events;
using System.Collections.ObjectModel;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class VoiceListViewModel : NavigationViewModel
    {
        private readonly IEventAggregator _eventAggregator;

        [ObservableProperty]
        private ObservableCollection<VoiceGroup> _itemMenus = new();

        public VoiceListViewModel(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
   
        }




        [RelayCommand]
        private void WindowLoaded()
        {

        }
        [RelayCommand]
        private void SelectItem(VoiceItem selectedItem)
        {
            // A null pick returns early, so no selection changes and no event is raised.
            if (selectedItem == null) return;

            // 更新所有项的选中状态
            foreach (var group in ItemMenus)
            {
                foreach (var item in group.Presets)
                {
                    // Compared by reference, so only this exact instance stays selected and any
                    // earlier choice is cleared.
                    item.IsSelected = (item == selectedItem);
                }
            }

            // 发布事件
            _eventAggregator.UpdateVoiceChange(selectedItem);
        }
        
    }
}

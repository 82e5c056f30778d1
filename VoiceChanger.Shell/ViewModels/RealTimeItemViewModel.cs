/*
 * Bindable real-time effect entry. Only the selection flag raises change notifications; the name,
 * icon, group, keyword, id and free flag are plain properties meant to be set once.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using VoiceChanger.Core.Extensions;
using VoiceChanger.Core.Models;
using VoiceChanger.Core.Primitives;
using Prism.Events;

namespace VoiceChanger.Shell.ViewModels
{
    // RealTimeItemViewModel.cs
    public partial class RealTimeItemViewModel : ViewModelBase
    {
        /// <summary>
        /// The toolkit generates a notifying IsSelected property from this field.
        /// </summary>
        [ObservableProperty]
        private bool _isSelected;
        public string IconName { get; set; }
        public string Name { get; set; }
        public string AddKeyWord { get; set; }
        public string GroupName { get; set; }
        public string ID { get; set; }
        public bool IsFree { get; set; } = false;
    }
}

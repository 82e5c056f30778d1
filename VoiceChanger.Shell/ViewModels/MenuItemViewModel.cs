/*
 * Describes one side-menu entry. Only IsActive raises change notifications, so changes to the
 * other properties after binding do not reach the view; GuideType defaults to Select and Title to
 * null.
 */
using System.Net.Http;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using Torlavex.AppBase;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Primitives;
using VoiceChanger.GuiResources.Enum;
using VoiceChanger.Shell.ViewModels.Dialog;
using VoiceChanger.Shell.Views;
using VoiceChanger.Shell.Views.Dialog;

namespace VoiceChanger.Shell.ViewModels
{
    public partial class MenuItemViewModel : ViewModelBase
    {
        [ObservableProperty]
        private bool _isActive;
        public string Icon { get; set; }
        public string SeleIcon { get; set; }
        
        public string? Title { get; set; } = null;
        public string CommandParameter { get; set; }
        public string Group { get; set; }
        public GuideTypeEnum GuideType { get; set; } = GuideTypeEnum.Select;

    }
}

/*
 * The floating window of UserAccountHelper: created once from the voice changer panel, shown when
 * the main window is minimised or hidden, hidden again when it comes back. The user can turn it
 * off (ConsTrans.Regist_float_Show "1", as Settings and the panel's own buttons store it); a shortcut
 * key hides it whatever the setting.
 */
using Prism.Events;
using Prism.Regions;
using VoiceChanger.Common.Help;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.ViewModels;
using VoiceChanger.Shell.Views;

namespace VoiceChanger.Shell.Help;

public static partial class UserAccountHelper
{
    public static void InitFloatWindow(IEventAggregator eventAggregator, VoiceChangerViewModel viewModel, VoiceChangerManager voiceChanger, IRegionManager regionManager)
    {
        App.floatingView ??= new FloatingView(eventAggregator, viewModel, voiceChanger, regionManager);
    }

    public static void ShowFloatWindow()
    {
        if (App.floatingView == null || RegistryHelper.GetValue(ConsTrans.Regist_float_Show, "", "") == "1") return;
        App.floatingView.Show();
    }

    public static void HideFloatWindow(bool fromShortcutKey = false)
    {
        App.floatingView?.Hide();
    }
}

/*
 * App-wide view settings shared by the windows: the language chosen at start-up and whether the
 * user is a member, with change notification for bindings.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace VoiceChanger.Shell.Help;

public partial class SettingService : ObservableObject
{
    public static SettingService Instance { get; } = new SettingService();

    [ObservableProperty]
    private string _langCode;

    [ObservableProperty]
    private string _language;

    [ObservableProperty]
    private bool _isVip;
}

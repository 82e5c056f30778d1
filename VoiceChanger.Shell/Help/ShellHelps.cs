/*
 * Small shared pieces of the main screens: whether hotkeys may fire (off while a shortcut box is
 * being edited), the free-trial period of the free voices, the goods offered on the home screen,
 * sign-in, and the argument of the delete-hotkey command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Torlavex.AppBase;
using Torlavex.Models.App;
using VoiceChanger.Common.Helper;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Shell.Help;

public static class ShortManageHelp
{
    public static bool IsCanShort { get; set; } = true;
}

/// <summary>
/// 免费体验时长
/// </summary>
public static class ActiveHelpSet
{
    public static TimeSpan FreeActiveTimeSpan { get; } = TimeSpan.FromHours(24);

    public static double FreeActiveMinutes => FreeActiveTimeSpan.TotalMinutes;
}

public static class PayHelp
{
    /// <summary>Goods offered on the home screen; nothing is offered while it is null or empty.</summary>
    public static List<GoodsInfo> GoodsPurchaseList { get; set; }
}

public static class LoginHelper
{
    /// <summary>Asks the current sign-in kind to sign the user in; a refusal is shown to the user.</summary>
    public static async void Login()
    {
        try
        {
            await AppManager.Current.Account.TryLoginAsync(Application.Current?.MainWindow);
        }
        catch (Exception ex)
        {
            LogHelper.Error("LOGIN_FAILED", ex);
            MsgHelper.ShowError(ex.Message, false);
        }
    }
}

public class DeleteHotkeyArgs
{
    public VoiceItem VoiceItem { get; set; }

    /// <summary>The shortcut text box, which loses its focus once the hotkey is deleted.</summary>
    public object FocusDummy { get; set; }
}

/*
 * Account-side helpers of the main screens: the membership (VIP) window, the free-activation and
 * Microsoft Store trial times, the feedback sounds, the score prompt, the voice last handed to an
 * access check and the server-answer check. The floating-window members are in
 * UserAccountHelper.Float.cs. Membership itself is decided by the framework's account and
 * payment, never here.
 */
using System;
using System.IO;
using System.Windows;
using Prism.Ioc;
using Prism.Services.Dialogs;
using RestSharp;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Data.Extensions;
using Torlavex.AppBase.Pay;
using VoiceChanger.AnalysisReport;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Enums;
using VoiceChanger.Shell.Tools;

namespace VoiceChanger.Shell.Help;

public static partial class UserAccountHelper
{
    /// <summary>Registry value holding the time of the first launch.</summary>
    public static string FirstLaunchTime = "first_launch_time";

    /// <summary>The voice that last reached an access check (VIP or free trial).</summary>
    public static VoiceItem HandelVoiceItem { get; set; } = new VoiceItem();

    /// <summary>The home screen offers membership at most once per run.</summary>
    public static bool IsCanShowHomeVip { get; set; } = true;

    /// <summary>True when the start-up device check passed.</summary>
    public static bool IsShowDeviceToast { get; set; }

    /// <summary>
    /// Opens the registered membership window, reporting where it was opened from; itemId names the
    /// voice that asked for it.
    /// </summary>
    public static void ShowVipView(string eventName, string action, string page, string itemId, Window owner = null)
    {
        AnalysisReportHelper.SendPageEvent(eventName, action, page, itemId);
        Application.Current?.Dispatcher.Invoke(() =>
            AppManager.Current.Payment.OpenGoodsWindow(owner ?? Application.Current.MainWindow, new GoodsWindowSettings { PageSource = page }));
    }

    /// <summary>The start of the free activation: the first time it is asked for, stored in the registry.</summary>
    public static DateTime GetFreeActiveDateTime()
    {
        if (DateTime.TryParse(RegistryHelper.GetValue<string>(ConsTrans.Free_active_Name, null), out var start))
            return start;
        start = DateTime.Now;
        RegistryHelper.SetValue(ConsTrans.Free_active_Name, start.ToString("o"));
        return start;
    }

    /// <summary>The Microsoft Store trial counts as claimed once its start time is stored.</summary>
    public static bool IsMicrosoftTrialClaimed() => GetMicrosoftTrialStart() != null;

    public static TimeSpan GetMicrosoftTrialRemainingTime()
    {
        var start = GetMicrosoftTrialStart();
        if (start == null) return TimeSpan.Zero;
        var left = start.Value.Add(ActiveHelpSet.FreeActiveTimeSpan) - DateTime.Now;
        return left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }

    public static bool IsMicrosoftTrialInActivePeriod() => GetMicrosoftTrialRemainingTime() > TimeSpan.Zero;

    private static DateTime? GetMicrosoftTrialStart() =>
        DateTime.TryParse(RegistryHelper.GetValue<string>(ConsTrans.MicrosoftTrialClaimed, null), out var start) ? start : null;

    /// <summary>The downloaded control sound for type, or "" while it is missing.</summary>
    public static string FeedBackMusicPath(ControlMusicType type)
    {
        string path = VoiceOssHelp.ControlMusicPath(type);
        return File.Exists(path) ? path : "";
    }

    /// <summary>
    /// Asks for a score after voice changing stops: at most once a day, and never again once the
    /// feedback dialog has been answered.
    /// </summary>
    public static void IsShowScoreView()
    {
        var store = AppManager.Current.DataManager.LocalStore;
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        if (store.TryGet<bool>("hasFeedback", out var answered) && answered) return;
        if (RegistryHelper.GetValue<string>(ConsTrans.Regist_score_CurrentName, "") == today) return;
        RegistryHelper.SetValue(ConsTrans.Regist_score_CurrentName, today);
        Application.Current?.Dispatcher.Invoke(() =>
            ContainerLocator.Container.Resolve<IDialogService>().ShowDialog("UserFeedbackView"));
    }

    /// <summary>The request reached the server and its answer could be read.</summary>
    public static bool IsResultOK<T>(IRestResponse<T> response) => response != null && response.IsSuccessful && response.Data != null;
}

/*
 * Sends the app's usage events through the framework's analysis (AppManager.Current.Analysis):
 * page visits and actions, download and unpack steps, voice selection and free-form parameter
 * sets. A failing send is dropped, so reporting never breaks the job that reports.
 */
using System;
using Torlavex.AppBase;
using Torlavex.Analysis.Models;

namespace VoiceChanger.AnalysisReport
{
    public static class AnalysisReportHelper
    {
        public static void SendCustomDic(string eventName, CustomEventParams eventParams)
        {
            try
            {
                AppManager.Current.Analysis.SendEvent(new CustomEventData { EventName = eventName, Params = eventParams ?? new CustomEventParams() });
            }
            catch (Exception)
            {
            }
        }

        public static void SendCustomReport(string eventName) => SendCustomDic(eventName, new CustomEventParams());

        public static void SendPageEvent(string page, string action, string value, string id) =>
            SendCustomDic(page, new CustomEventParams { ["action"] = action, ["value"] = value, ["item_id"] = id });

        public static void ReportPageCustomEvent(string page, string action, string value, string state) =>
            SendCustomDic(page, new CustomEventParams { ["action"] = action, ["value"] = value, ["state"] = state });

        public static void SendDownFileCustomEvent(string eventName, string type, string state, string id) =>
            SendCustomDic(eventName, new CustomEventParams { ["type"] = type, ["state"] = state, ["item_id"] = id });

        public static void SendVoiceSelectEvent(string eventName, string type, string id, string state) =>
            SendCustomDic(eventName, new CustomEventParams { ["type"] = type, ["item_id"] = id, ["state"] = state });
    }
}

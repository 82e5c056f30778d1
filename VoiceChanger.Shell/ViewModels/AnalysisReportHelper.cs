/*
 * The same usage reports under the global AnalysisReport namespace, which the voice pages, the
 * questionnaire and the guide view import: each member hands on to
 * VoiceChanger.AnalysisReport.AnalysisReportHelper.
 */
using Torlavex.Analysis.Models;
using Report = VoiceChanger.AnalysisReport.AnalysisReportHelper;

namespace AnalysisReport
{
    public static class AnalysisReportHelper
    {
        public static void SendCustomDic(string eventName, CustomEventParams eventParams) => Report.SendCustomDic(eventName, eventParams);

        public static void SendPageEvent(string page, string action, string value = "", string id = "") => Report.SendPageEvent(page, action, value, id);

        public static void ReportPageCustomEvent(string page, string action, string value, string state) => Report.ReportPageCustomEvent(page, action, value, state);

        public static void SendDownFileCustomEvent(string eventName, string type, string state, string id) => Report.SendDownFileCustomEvent(eventName, type, state, id);

        public static void SendVoiceSelectEvent(string eventName, string type, string id, string state) => Report.SendVoiceSelectEvent(eventName, type, id, state);
    }
}

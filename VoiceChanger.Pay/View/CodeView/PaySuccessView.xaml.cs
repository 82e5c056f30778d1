/*
 * Hidden window that loads a tracking page reporting a finished purchase, then closes itself. The
 * constructor places it off-screen with no taskbar entry, shows it, and starts setting up its
 * WebView2. SendWebPaySuccess builds a query URL from the stored campaign fields, app package,
 * currency and price, navigates to it, and starts a countdown that disposes the WebView2 and
 * closes the window after 120 ticks. After each page load a script hides the scrollbars, and any
 * web message containing "finish" sends a YandexSendSucc analytics event.
 */
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Torlavex.AppBase;
using System;
using System.IO;
using Torlavex.Analysis.Models;
using ReportHelp = VoiceChanger.Pay.Tools.ReportHelp;
using System.Windows.Threading;

namespace VoiceChanger.Pay.View.CodeView
{
    /// <summary>
    /// PaySuccessView.xaml 的交互逻辑
    /// </summary>
    public partial class PaySuccessView : Window
    {
        /// <summary>
        /// Seconds left before closing. It drops by one per tick and is never reset, so a second
        /// SendWebPaySuccess continues from the remaining count instead of starting again at 120.
        /// </summary>
        private int _countdownSeconds = 120;
        private DispatcherTimer _countdownTimer;

        public PaySuccessView()
        {
            InitializeComponent();

            // Placing the window at -10000,-10000 with no frame or taskbar entry keeps it out of
            // sight, while Show still gives it a real window for the WebView2 to live in.
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = -10000;
            Top = -10000;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;

            Show();

            // Started without waiting. Its setup continues on the UI thread as each await
            // completes.
            HideWebViewScrollBarButKeepScrollAsync();
        }

        private bool SendSuccess;
        /// <summary>
        /// Navigates the hidden WebView2 to the tracking URL and starts or restarts the countdown
        /// timer. Unit is passed through as the currency value.
        /// </summary>
        public void SendWebPaySuccess(double price,string Unit,string OutTradeNo)
        {
            string url = GetLocationMsgLink(price,Unit, OutTradeNo);
            webView_success.Source = new Uri(url);

            StartCountdown();
        }

        private void StartCountdown()
        {
            // Any earlier timer is stopped before being replaced, so only one timer ticks at a
            // time.
            if (_countdownTimer != null)
            {
                _countdownTimer.Stop();
                _countdownTimer = null;
            }

            _countdownTimer = new DispatcherTimer();
            // With a one-second interval and a start value of 120, the window closes about two
            // minutes after the first call.
            _countdownTimer.Interval = TimeSpan.FromSeconds(1); // 每秒触发
            _countdownTimer.Tick += Countdown_Tick;
            _countdownTimer.Start();
        }

        private void Countdown_Tick(object sender, EventArgs e)
        {
            _countdownSeconds--;

            // The check uses <= rather than ==, so the count can never step past zero without
            // closing.
            if (_countdownSeconds <= 0)
            {
                _countdownTimer.Stop();
                // Unhooking the handler after stopping means a late tick cannot call CloseWindow a
                // second time.
                _countdownTimer.Tick -= Countdown_Tick;

                CloseWindow();
            }
        }

        private void CloseWindow()
        {
            try
            {
                // Releases the WebView2 control's browser resources before the window closes.
                // Exceptions from either step are ignored.
                this.webView_success?.Dispose(); // 释放 WebView2
                this.Close();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Builds the query in a fixed order: yclid, outTradeNo, groupid, keywordid and planid,
        /// each only when non-empty, then category, currency and money every time. For example,
        /// yclid "a1", OutTradeNo "T9", no other campaign fields, package P, Unit "USD" and price 5
        /// give baseUrl followed by
        /// "yclid=a1&amp;outTradeNo=T9&amp;category=P&amp;currency=USD&amp;money=5".
        /// </summary>
        public string GetLocationMsgLink(double price, string Unit, string OutTradeNo)
        {
            string url = string.Empty;
            string baseUrl = "https://www.sample-apps.example/yandexevent?";

            #region 判断Yandex链接
            if (!string.IsNullOrEmpty(ReportHelp.SemUserInfo.yclid))
            {
                url = baseUrl + "yclid=" + ReportHelp.SemUserInfo.yclid;

            }
            if (!string.IsNullOrEmpty(OutTradeNo))
            {
                url = url + "&outTradeNo=" + OutTradeNo;
            }


            if (!string.IsNullOrEmpty(ReportHelp.SemUserInfo.Groupid))
            {
                url = url + "&groupid=" + ReportHelp.SemUserInfo.Groupid;
            }
            if (!string.IsNullOrEmpty(ReportHelp.SemUserInfo.keywordid))
            {
                url = url + "&keywordid=" + ReportHelp.SemUserInfo.keywordid;
            }
            if (!string.IsNullOrEmpty(ReportHelp.SemUserInfo.Planid))
            {
                url = url + "&planid=" + ReportHelp.SemUserInfo.Planid;
            }

            // Package, unit and price are appended last, whichever campaign fields were present.
            url = string.Format("{0}&category={1}&currency={2}&money={3}",url,AppManager.Current.AppInfo.Package,Unit,price);
            #endregion

            return url;
        }

        /// <summary>
        /// 隐藏 Webview 自带的滚动条但保留滚动功能
        /// </summary>
        public async void HideWebViewScrollBarButKeepScrollAsync()
        {
            try
            {

                // Uses a data folder separate from the payment control's, so this page runs in its
                // own browser profile.
                string userDataFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "UniPrintPaySucc_WebView2Data");

                CoreWebView2Environment _env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
                // Binds the control to this environment. CoreWebView2 is only available, and its
                // events can only be attached, after this completes.
                await webView_success.EnsureCoreWebView2Async(_env);

                // Runs after every navigation. It injects a style that shrinks WebKit scrollbars
                // to zero and sets scrollbar-width to none while keeping overflow scrollable.
                webView_success.CoreWebView2.NavigationCompleted += async (s, e) =>
                {
                    string hideScrollbarScript = @"
            (function() {
                const style = document.createElement('style');
                style.type = 'text/css';
                style.innerHTML = `
                    /* Chrome, Edge, Safari */
                    ::-webkit-scrollbar {
                        width: 0px !important;
                        height: 0px !important;
                    }

                    /* Firefox */
                    html, body {
                        scrollbar-width: none !important;
                        -ms-overflow-style: none !important; /* IE 10+ */
                        overflow: scroll !important; /* 保留滚动能力 */
                    }
                `;
                document.head.appendChild(style);
            })();
        ";
                    await webView_success.CoreWebView2.ExecuteScriptAsync(hideScrollbarScript);
                };

                // Messages the page posts through window.chrome.webview.postMessage arrive in this
                // handler.
                webView_success.CoreWebView2.WebMessageReceived += WebView_WebMessageReceived;
            }
            catch (Exception ex)
            {

            }
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // WebMessageAsJson is the message's raw JSON text, so this is a plain substring
                // test: any message whose JSON contains "finish" anywhere sends the event.
                var message = e.WebMessageAsJson;
                if (message != null && message.Contains("finish"))
                {
                    // The event carries a single parameter, Location set to "success", under the
                    // name YandexSendSucc.
                    CustomEventParams eventParams = new CustomEventParams();
                    eventParams["Location"] = "success";

                    var analysisPixelParam = new CustomEventData
                    {
                        EventName = "YandexSendSucc",
                        Params = eventParams
                    };
                    // 发送事件到分析服务
                    AppManager.Current.Analysis.SendEvent(analysisPixelParam);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}

/*
 * Checks whether the WebView2 runtime is present and, if it is not, starts a background task that
 * tries to install it up to three times, waiting one second after each failed try. The caller
 * never waits for that task. Success or failure is reported only through Trace output, so no other
 * code learns from here whether the runtime became available.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using VoiceChanger.WebView;

namespace VoiceChanger.Pay
{
    public class InitWebViewInstall
    {
        /// <summary>
        /// Returns at once. The install loop runs on a thread-pool task that is held only in a
        /// local variable and is never awaited.
        /// </summary>
        public static void JudgmentIsInstallWeb2Runtime()
        {
            try
            {
                if (!VoiceChanger.WebView.WebView2RuntimeManager.IsRuntimeInstalled())
                {
                    //未安装web2Runtime
                    Task installRuntimeTask = Task.Run(async () =>
                    {
                        int attempt = 0;
                        bool installed = false;

                        // 尝试安装 WebView2 运行库，最多尝试 3 次
                        while (attempt < 3)
                        {
                            attempt++;

                            try
                            {
                                // The runtime is checked again on every attempt, so a runtime
                                // installed by an earlier attempt, or by anything else meanwhile,
                                // ends the loop at once.
                                if (!VoiceChanger.WebView.WebView2RuntimeManager.IsRuntimeInstalled())
                                {
                                    Trace.WriteLine($"[WebView2] 未检测到运行库，正在尝试安装... 第 {attempt} 次");

                                    // 调用安装方法
                                    var result = await VoiceChanger.WebView.WebView2RuntimeManager.EnsureInstalledAsync();

                                    // Any result other than Failed counts as installed.
                                    if (result != RuntimeInstallationResult.Failed)
                                    {
                                        Trace.WriteLine("[WebView2] 安装成功 ✅");
                                        installed = true;
                                        break; // 安装成功，退出循环
                                    }
                                    else
                                    {
                                        Trace.WriteLine("[WebView2] 安装失败 ❌");
                                    }
                                }
                                else
                                {
                                    Trace.WriteLine("[WebView2] 已安装 ✅");
                                    installed = true;
                                    break; // 已安装，退出循环
                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception in one attempt is logged and treated like a failed
                                // attempt, so the loop goes on to the next try.
                                Trace.WriteLine("[WebView2] 检测或安装异常: " + ex.Message);
                            }

                            // 每次尝试失败后等待 1 秒
                            await Task.Delay(1000);
                        }

                        // 如果尝试 3 次仍失败，记录日志
                        if (attempt == 3 && !installed)
                        {
                            // The loop only reaches three attempts without a break when every
                            // attempt failed, so this branch logs exactly the exhausted case.
                            Trace.WriteLine("[WebView2] 安装失败，已尝试 3 次 ❌");
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches only failures of the first check or of starting the task. Exceptions
                // inside the task are handled within the loop.
                Trace.WriteLine("[WebView2] 总体异常: " + ex.Message);
            }
        }
    }
}

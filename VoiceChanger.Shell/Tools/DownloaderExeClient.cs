/*
 * Hands download jobs to a separate downloader executable and receives its progress over two local
 * named pipes. SendTask starts the downloader when no process of that name is running, then writes
 * the item as one JSON line. ListenProgress registers the caller for an item's Id; one background
 * reader per process (the downloader serves the newest reader) reads the newline-separated JSON
 * progress records and hands each to the caller registered for its Id.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Shell.Tools
{
    public class DownloaderExeClient
    {
        private const string TaskPipeName = "VoiceChanger_Task";       // 下载任务命名管道
        private const string ProgressPipeName = "VoiceChanger_Progress"; // 进度反馈命名管道
        private static readonly ConcurrentDictionary<string, Action<DownloadProgress>> _listeners = new ConcurrentDictionary<string, Action<DownloadProgress>>();
        private static int _reading;

        // 发送下载任务给下载 EXE
        public void SendTask(VoiceItem item)
        {
            EnsureDownloaderRunning(item); // 确保下载 EXE 运行

            using (var pipe = new NamedPipeClientStream(".", TaskPipeName, PipeDirection.Out))
            {
                // Throws TimeoutException if no server opens the task pipe within 2 seconds,
                // including when the downloader was only just started and is not listening yet.
                pipe.Connect(2000); // 最多等待 2 秒
                using (var writer = new StreamWriter(pipe))
                {
                    writer.AutoFlush = true;
                    // Each job uses its own connection, which is closed right after the single
                    // line is written.
                    string json = JsonConvert.SerializeObject(item);
                    writer.WriteLine(json);
                }
            }
        }

        // 监听下载 EXE 进度（异步）
        public void ListenProgress(string id, Action<DownloadProgress> onProgress)
        {
            _listeners[id] = onProgress;
            if (Interlocked.Exchange(ref _reading, 1) == 1)
                return;
            // Connect without a timeout blocks until the progress pipe exists. onProgress then
            // runs on a thread-pool thread, so UI work inside it needs the dispatcher. When the
            // downloader goes away, the next ListenProgress connects to the one started then.
            Task.Run(() =>
            {
                using (var pipe = new NamedPipeClientStream(".", ProgressPipeName, PipeDirection.In))
                {
                    pipe.Connect();
                    using (var reader = new StreamReader(pipe))
                    {
                        while (true)
                        {
                            string? line = reader.ReadLine()?.Trim();
                            if (line == null)
                                break;
                            // Blank lines are skipped; every other line must be one complete JSON
                            // DownloadProgress record.
                            if (string.IsNullOrEmpty(line))
                                continue;

                            var progress = JsonConvert.DeserializeObject<DownloadProgress>(line);
                            if (_listeners.TryGetValue(progress.Id, out var handler))
                                handler(progress);
                        }
                    }
                }
                _reading = 0;
            });
        }

        // 启动 EXE（如果未运行）
        public static void EnsureDownloaderRunning(VoiceItem item)
        {
            string exePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VoiceChanger.Down.exe");
            if (File.Exists(exePath))
            {
                // Any running process with this name counts, wherever it was started from.
                var processes = Process.GetProcessesByName("VoiceChanger.Down");
                if (!processes.Any())
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = exePath,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    });
                }
            }
            else
            {
                // When the executable is missing, the message is shown synchronously on the UI
                // thread and the method returns normally, so SendTask still goes on to connect.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MsgHelper.ShowInfo(LanguageHelper.GetValue("downLoadFail"), true);
                });
            }
        }
    }
}

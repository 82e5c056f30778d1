/*
 * Runs as a background download process that talks to the main process over two named pipes. One
 * loop accepts connections on the task pipe, reads one JSON VoiceItem line from each, refreshes
 * the OSS client, and queues a temp download at Normal priority. A second loop serves the progress
 * pipe and keeps only the most recently connected writer. SendProgress writes each update to that
 * writer as a JSON line. Main starts both loops on pool threads and then sleeps forever to keep
 * the process alive.
 */
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Common.Helper;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Down
{
    class Program
    {
        private const string TaskPipeName = "VoiceChanger_Task";
        private const string ProgressPipeName = "VoiceChanger_Progress";

        private static NamedPipeClientStream _progressClient;
        private static StreamWriter _progressWriter;
        
        static void Main(string[] args)
        {
            LogHelper.Info("VOICECHANGER_DOWN_START | logDirectory=" + LogHelper.GetLogDirectory());
            // 启动主进程进度监听
            Task.Run(() => ListenProgressPipe());

            // 监听任务
            Task.Run(() => ListenTaskPipe());

            // 防止主线程退出
            Thread.Sleep(Timeout.Infinite);
        }
        // =========================
        // 👂 监听主进程进度
        // =========================
        static void ListenProgressPipe()
        {
            // 主进程重启或重连后，新的读者接替上一个
            while (true)
            {
                try
                {
                    // Allows the maximum number of instances, so a new listener can be created
                    // while an earlier connection is still open.
                    var server = new NamedPipeServerStream(
                        ProgressPipeName,
                        PipeDirection.Out,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous);

                    // Blocks until a reader connects from the main process.
                    server.WaitForConnection();

                    var last = _progressWriter;
                    // The new writer is installed before the old one is disposed, so SendProgress
                    // always targets the latest reader. Writes that race the swap fail and are
                    // logged there.
                    _progressWriter = new StreamWriter(server) { AutoFlush = true };
                    LogHelper.Info("VOICECHANGER_DOWN_PROGRESS_PIPE_CONNECTED");
                    last?.Dispose();
                }
                catch (Exception ex)
                {
                    LogHelper.Error("VOICECHANGER_DOWN_PROGRESS_PIPE_FAILED", ex);
                }
            }
        }
        // =========================
        // 👂 监听任务
        // =========================
        static void ListenTaskPipe()
        {
            while (true)
            {
                try
                {
                    // Inbound pipe that carries one task per connection and is closed after its
                    // first line.
                    using (var server = new NamedPipeServerStream(
                        TaskPipeName,
                        PipeDirection.In))
                    {
                        server.WaitForConnection();

                        using (var reader = new StreamReader(server))
                        {
                            string line = reader.ReadLine();
                            if (!string.IsNullOrEmpty(line))
                            {
                                // Expects one JSON-serialized VoiceItem per line; its Id, OssKey
                                // and DownExeLocalPath are used below.
                                var info = JsonConvert.DeserializeObject<VoiceChanger.Core.Models.VoiceItem>(line);
                                if (info == null)
                                {
                                    LogHelper.Warning("VOICECHANGER_DOWN_TASK_DESERIALIZE_EMPTY | raw=" + line);
                                    // continue leaves the using blocks, which disposes the pipe,
                                    // and goes back to listening.
                                    continue;
                                }

                                LogHelper.Info("VOICECHANGER_DOWN_TASK_RECEIVED | id=" + info.Id + " | ossKey=" + info.OssKey + " | localPath=" + info.DownExeLocalPath);
                                // Rebuilds the client from the manager's current fields before
                                // every task. This loop blocks until the secret lookup finishes.
                                OssExeDownloadManager.Instance.InitializeClient(OssExeDownloadManager.Instance._endpoint, OssExeDownloadManager.Instance._accessKeyId, OssExeDownloadManager.Instance._bucketName).GetAwaiter().GetResult();
                                // Used only to log that a presigned URL could be made; the URL
                                // itself is redacted in the log.
                                string browserTestUrl = OssExeDownloadManager.Instance.GetBrowserDownloadUrl(info.OssKey, 60);
                                if (!string.IsNullOrWhiteSpace(browserTestUrl))
                                {
                                    LogHelper.Info("OSS_BROWSER_TEST_URL | id=" + info.Id + " | ossKey=" + info.OssKey + " | url=<redacted>");
                                }
                                // Returns at once. The download runs in the manager and reports
                                // through the callback, tagged with this item's Id.
                                OssExeDownloadManager.Instance.EnqueueDownload(info.OssKey,
                                    info.DownExeLocalPath,
                                    ExeDownloadPriority.Normal,
                                    // 进度回调
                                    progress =>
                                    {
                                        // 👉 发送到主进程
                                        SendProgress(info.Id, progress.Progress);
                                    },true);
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error("VOICECHANGER_DOWN_TASK_PIPE_FAILED", ex);
                }
            }
        }
        static void InitProgressPipe()
        {
            _progressClient = new NamedPipeClientStream(".", ProgressPipeName, PipeDirection.Out);
            _progressClient.Connect();

            _progressWriter = new StreamWriter(_progressClient) { AutoFlush = true };
        }
        /// <summary>
        /// Serializes writes from concurrent chunk callbacks, so JSON lines from different
        /// downloads are not interleaved on the pipe.
        /// </summary>
        static readonly object _lock = new object();
        /// <summary>
        /// Does nothing until a progress reader has connected. Write errors are logged and
        /// swallowed, so a lost reader does not break the download's callback.
        /// </summary>
        static void SendProgress(string id, double progress)
        {
            try
            {
                if (_progressWriter != null)
                {
                    lock (_lock)
                    {
                        var msg = new DownloadProgress
                        {
                            Id = id,
                            Progress = progress
                        };

                        string json = JsonConvert.SerializeObject(msg);
                        System.Diagnostics.Trace.WriteLine(json);
                        _progressWriter.WriteLine(json);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message);
                LogHelper.Error("VOICECHANGER_DOWN_SEND_PROGRESS_FAILED | id=" + id + " | progress=" + progress, ex);
            }
        }
    }
}

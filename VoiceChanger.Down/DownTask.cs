/*
 * Downloads objects from an OSS bucket to local files through one shared manager that queues tasks
 * by priority and runs up to three files at once. InitializeClient has to run first: it loads the
 * access secret from the registry or a remote service and builds the OSS client. Without a client,
 * every download only reports zero progress. EnqueueDownload adds a task to a per-priority FIFO
 * and starts a ProcessQueueAsync loop if none is running; that loop takes the lowest priority
 * number first and hands each task to DownloadSingleFileAsync under a semaphore. Each file is
 * fetched in 16 MB ranged chunks, three at a time, into a pre-sized file, and progress goes to the
 * task's callback.
 */
using Aliyun.OSS;
using Torlavex.AppBase;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Common.Helper;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Down
{
    /// <summary>
    /// Progress snapshot passed to a task's callback. A failed download, or one with no client, is
    /// reported as (0, 0, 0); a finished or already-present file is reported as 100 with
    /// transferred equal to total.
    /// </summary>
    public class ExeStreamTransferProgressArgs
    {
        /// <summary>
        /// Percentage from 0 to 100. Updates sent during a transfer stay below 100, and only the
        /// final completion callback sends 100.
        /// </summary>
        public int Progress { get; set; }
        public long TransferredBytes { get; set; }
        public long TotalBytes { get; set; }

        public ExeStreamTransferProgressArgs(int progress, long transferredBytes, long totalBytes)
        {
            Progress = progress;
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }
    }
    /// <summary>
    /// Process-wide instance. All queue state is guarded by _lock, and every transfer uses the
    /// single _client.
    /// </summary>
    public class OssExeDownloadManager
    {
        /// <summary>
        /// Lazy gives thread-safe creation on the first Instance access, so the private constructor
        /// runs at most once.
        /// </summary>
        private static readonly Lazy<OssExeDownloadManager> _instance =
       new Lazy<OssExeDownloadManager>(() => new OssExeDownloadManager());
        public static OssExeDownloadManager Instance => _instance.Value;
        /// <summary>
        /// Caps how many files download at the same time. Each file also runs its own chunk
        /// parallelism, so up to three files times three chunks can be in flight.
        /// </summary>
        private readonly SemaphoreSlim _concurrentSemaphore;


        // 优先级队列（数字越小优先级越高）
        private readonly SortedList<int, Queue<DownloadTask>> _taskQueue;
        /// <summary>
        /// True while a ProcessQueueAsync loop is alive. It is set and cleared only under _lock, so
        /// at most one loop runs.
        /// </summary>
        private bool _isProcessing = false;
        private readonly object _lock = new object();
        /// <summary>
        /// Null until InitializeClient succeeds. It is reset to null when the secret is empty or
        /// client creation throws, and the download and URL methods check it before use.
        /// </summary>
        private IOss _client;
        /// <summary>
        /// When true, the endpoint host is treated as a domain that already maps to the bucket, so
        /// built URLs omit the bucket prefix.
        /// </summary>
        private bool _isCname = false;


        /// <summary>
        /// Program passes these current field values back into InitializeClient for every task it
        /// receives.
        /// </summary>
        public string _endpoint = "https://oss-cn-hangzhou.aliyuncs.com";
        public string _accessKeyId = "YOUR_ACCESS_KEY_ID";
        /// <summary>
        /// Starts null and is filled from the registry cache or the remote secret service.
        /// </summary>
        public string _accessKeySecret;
        public string _bucketName = "windows-voicechange";


        /// <summary>
        /// Private, so only the Lazy initializer creates an instance; maxConcurrency becomes the
        /// semaphore's initial count.
        /// </summary>
        private OssExeDownloadManager(int maxConcurrency = 3)
        {
            _concurrentSemaphore = new SemaphoreSlim(maxConcurrency);
            _taskQueue = new SortedList<int, Queue<DownloadTask>>();
        }

        /// <summary>
        /// An empty endpoint or key id returns at once and leaves any existing client in place.
        /// Otherwise it builds a fresh client on each call, and an empty secret or any exception
        /// leaves _client null.
        /// </summary>
        public async Task InitializeClient(string endpoint, string accessKeyId, string bucketName)
        {

            if (string.IsNullOrEmpty(endpoint) || string.IsNullOrEmpty(accessKeyId))
            {
                return;
            }

            try
            {
                // Registry cache is read first. An empty value here makes the call below go to the
                // remote service.
                _accessKeySecret = RegistryHelper.GetValue(ConsTrans.ExeDownSerectName, "", "");
                // Adds an https scheme when none is given and strips trailing slashes, so later
                // code can parse the endpoint as a Uri.
                _endpoint = NormalizeEndpoint(endpoint);
                _accessKeyId = accessKeyId;
                _bucketName = bucketName;
                _isCname = ShouldUseCname(_endpoint);
                // Reaches the remote service only when the registry gave no secret; a non-blank
                // result is written back to the registry.
                await DownLoadGetAccessKeySecretAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(_accessKeySecret))
                {
                    _client = null;
                    return;
                }

                // IsCname tells the SDK whether the endpoint host already addresses the bucket.
                _client = new OssClient(_endpoint, _accessKeyId, _accessKeySecret, new Aliyun.OSS.Common.ClientConfiguration
                {
                    IsCname = _isCname
                });

            }
            catch (Exception)
            {
                _client = null;
            }
        }
        /// <summary>
        /// Does nothing when a secret is already held. Errors are logged and swallowed, which
        /// leaves the secret empty so InitializeClient drops the client.
        /// </summary>
        public async Task DownLoadGetAccessKeySecretAsync()
        {
            try
            {
                if (!string.IsNullOrEmpty(_accessKeySecret))
                {
                    return;
                }

                _accessKeySecret = await AppManagerEx.GetAliOssAccessSecretKeyAsync(
            AppManager.Current,
            "YOUR_ACCESS_KEY_ID",
            "YOUR_APP_SECRET").ConfigureAwait(false);
                if (!string.IsNullOrWhiteSpace(_accessKeySecret))
                {
                    // Caches the secret so that later InitializeClient calls find it in the
                    // registry and skip the service.
                    RegistryHelper.SetValue(ConsTrans.ExeDownSerectName, _accessKeySecret, "");
                    LogHelper.Info("OSS_SECRET_FETCH_SUCCESS | secret loaded and cached.");
                }
                else
                {
                    LogHelper.Warning("OSS_SECRET_FETCH_EMPTY | service returned an empty accessKeySecret.");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("OSS_SECRET_FETCH_FAILED", ex);
            }
        }
        // 添加下载任务
        public void EnqueueDownload(string ossKey, string localPath, ExeDownloadPriority priority,
            Action<ExeStreamTransferProgressArgs> progressCallback = null, bool isTemp = false)
        {
            // A task without a key or target path is dropped without any callback.
            if (string.IsNullOrEmpty(ossKey) || string.IsNullOrEmpty(localPath)) return;
            DownloadTask task = new DownloadTask
            {
                OssKey = ossKey,
                LocalPath = localPath,
                Priority = priority,
                ProgressCallback = progressCallback,
                IsTemp = isTemp
            };


            lock (_lock)
            {
                // The enum value is the sort key, so High (0) is dequeued before Normal (1) and
                // Low (2).
                int queuePriority = (int)priority;
                // Each priority gets its own FIFO, created on first use. Emptied queues stay in
                // the list afterwards.
                if (!_taskQueue.ContainsKey(queuePriority))
                {
                    _taskQueue[queuePriority] = new Queue<DownloadTask>();
                }
                _taskQueue[queuePriority].Enqueue(task);

                // 启动任务处理
                if (!_isProcessing)
                {
                    // Set inside the lock before starting the loop, so a concurrent enqueue cannot
                    // start a second loop.
                    _isProcessing = true;
                    // Not awaited. The loop runs on this thread, still holding the re-entrant
                    // _lock, until it reaches an await that does not complete immediately.
                    ProcessQueueAsync();
                }
            }
        }

        // 处理下载队列
        private async Task ProcessQueueAsync()
        {
            // Each pass takes one task under the lock. The loop ends, clearing _isProcessing in
            // that same lock, once every queue is empty.
            while (true)
            {
                DownloadTask task = null;

                lock (_lock)
                {
                    if (_taskQueue.Count == 0 || _taskQueue.All(kv => kv.Value.Count == 0))
                    {
                        _isProcessing = false;
                        break;
                    }

                    // 获取最高优先级的任务
                    foreach (var kv in _taskQueue)
                    {
                        // SortedList enumerates keys in ascending order, so the first non-empty
                        // queue has the highest priority.
                        if (kv.Value.Count > 0)
                        {
                            task = kv.Value.Dequeue();
                            break;
                        }
                    }
                }

                if (task != null)
                {
                    // Holds the loop while three downloads run. Later tasks stay queued meanwhile,
                    // so a High task enqueued now is still taken before waiting Normal ones.
                    await _concurrentSemaphore.WaitAsync();

                    // 异步下载文件
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            await DownloadSingleFileAsync(task);
                        }
                        finally
                        {
                            // Released in finally so that even a throwing download frees its slot
                            // for the next queued task.
                            _concurrentSemaphore.Release();
                        }
                    });

                }
            }
        }
        /// <summary>
        /// Skips the transfer when the local file already has the object's length. Otherwise it
        /// pre-sizes the target, downloads ranged chunks into it concurrently, and for temp tasks
        /// renames the .tmp file into place. The final callback is 100 on success or skip and (0,
        /// 0, 0) on failure.
        /// </summary>
        private async Task DownloadSingleFileAsync(DownloadTask task)
        {
            if (_client == null)
            {
                // (0, 0, 0) is the failure signal the caller receives.
                task.ProgressCallback?.Invoke(new ExeStreamTransferProgressArgs(0, 0, 0));
                return;
            }

            string tempFilePath = task.LocalPath;
            // Temp tasks write to LocalPath plus .tmp and replace LocalPath only after every chunk
            // finishes.
            if (task.IsTemp)
            {
                tempFilePath = task.LocalPath + ".tmp";
            }

            LogDownloadDebugInfo(task);

            // The .tmp path sits in the same folder as LocalPath, so this one call covers both.
            Directory.CreateDirectory(Path.GetDirectoryName(task.LocalPath));
            // Marks that a pre-sized file exists on disk, which the catch block must then delete.
            bool sized = false;

            try
            {
                // ① 获取总大小
                var metadata = await Task.Run(() =>
                    _client.GetObjectMetadata(_bucketName, task.OssKey));

                // Object length in bytes. It drives the skip check, the pre-sizing, the chunk
                // count and the percentage.
                long totalBytes = metadata.ContentLength;

                // Only the length is compared, so any existing file of the right size counts as
                // already downloaded.
                if (File.Exists(task.LocalPath) && new FileInfo(task.LocalPath).Length == totalBytes)
                {
                    task.ProgressCallback?.Invoke(
                        new ExeStreamTransferProgressArgs(100, totalBytes, totalBytes));
                    return;
                }

                // ② 预创建文件（固定大小，避免重复 Seek）
                sized = true;
                // FileMode.Create truncates any earlier file, and FileShare.ReadWrite lets the
                // chunk tasks open it at the same time.
                using (var fs = new FileStream(tempFilePath,
                                               FileMode.Create,
                                               FileAccess.Write,
                                               FileShare.ReadWrite))
                {
                    // Allocating the full length up front lets each chunk seek to its own offset
                    // and write independently.
                    fs.SetLength(totalBytes);
                }

                // ③ 并发参数
                int parallelism = 3;
                int bufferSize = 1024 * 1024;        // 1MB
                long chunkSize = 16 * 1024 * 1024; // 16MB 每块

                long downloadedBytes = 0;

                // Ceiling division. For example, 40 MB gives (40+16-1)/16 = 3 chunks of 16, 16 and
                // 8 MB; a zero-byte object gives 0 chunks and goes straight to completion.
                long totalChunks = (totalBytes + chunkSize - 1) / chunkSize;
                var tasks = new List<Task>();

                for (int i = 0; i < totalChunks; i++)
                {
                    long start = i * chunkSize;
                    // The range is inclusive. For chunk 2 of 40 MB, start is 32 MB and end is
                    // min(48 MB-1, 40 MB-1) = 40 MB-1.
                    long end = Math.Min(start + chunkSize - 1, totalBytes - 1);

                    // start and end are declared inside the loop, so each lambda captures its own
                    // range.
                    tasks.Add(Task.Run(async () =>
                    {
                        var req = new GetObjectRequest(_bucketName, task.OssKey);
                        req.SetRange(start, end);

                        // Each chunk opens its own FileStream on the shared file, so writes at
                        // different offsets do not share a stream position.
                        using (var ossObject = _client.GetObject(req))
                        using (var stream = ossObject.Content)
                        using (var fs = new FileStream(tempFilePath,
                                                       FileMode.Open,
                                                       FileAccess.Write,
                                                       FileShare.ReadWrite))
                        {
                            fs.Seek(start, SeekOrigin.Begin);

                            byte[] buffer = new byte[bufferSize];
                            int bytesRead;

                            while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                            {
                                await fs.WriteAsync(buffer, 0, bytesRead);

                                // Interlocked keeps the shared byte total correct across the
                                // concurrent chunk tasks.
                                long current = Interlocked.Add(ref downloadedBytes, bytesRead);
                                // For example, 10 MB of 40 MB gives 25. Chunks report from
                                // different threads, so callbacks may overlap and arrive out of
                                // order.
                                int progress = (int)((double)current / totalBytes * 100d);
                                // 100 is held back here, so completion is reported only once,
                                // after the rename.
                                if (progress < 100) task.ProgressCallback?.Invoke(new ExeStreamTransferProgressArgs(progress, current, totalBytes));
                            }
                        }
                    }));

                    // 控制并发数量
                    if (tasks.Count >= parallelism)
                    {
                        // Waits for one chunk to finish before starting the next, which keeps at
                        // most three chunk requests in flight.
                        var finished = await Task.WhenAny(tasks);
                        tasks.Remove(finished);

                        try
                        {
                            // Awaiting the finished task rethrows its exception if that chunk
                            // failed.
                            await finished;
                        }
                        catch
                        {
                            // 一块失败即整个下载失败（等其他任务结束后抛出）
                            await Task.WhenAll(tasks);
                            throw;
                        }
                    }
                }

                // 等待剩余的任务
                if (tasks.Count > 0)
                {
                    await Task.WhenAll(tasks);
                }

                // Cleared before the rename, so a failure from here on does not make the catch
                // block delete a complete file.
                sized = false;
                if (task.IsTemp)
                {
                    if (File.Exists(tempFilePath))
                    {
                        // File.Move does not overwrite an existing target, so the old file is
                        // deleted first.
                        if (File.Exists(task.LocalPath)) File.Delete(task.LocalPath);
                        File.Move(tempFilePath, task.LocalPath);
                    }
                }

                task.ProgressCallback?.Invoke(
                    new ExeStreamTransferProgressArgs(100, totalBytes, totalBytes));
            }
            catch (Exception ex)
            {
                // 删除已预分配长度的残缺文件，免得下次按长度当成已下载
                try
                {
                    if (sized) File.Delete(tempFilePath);
                }
                catch (Exception)
                {
                }
                task.ProgressCallback?.Invoke(
                    new ExeStreamTransferProgressArgs(0, 0, 0));
            }
            finally
            {
                try
                {
                    // For temp tasks, a .tmp file left by a failure is removed here; after a
                    // successful rename it no longer exists.
                    if (task.IsTemp)
                    {
                        if (File.Exists(tempFilePath)) File.Delete(tempFilePath);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Returns a presigned URL valid for expirationMinutes. It returns empty when the key is
        /// blank, the client is missing, or signing throws.
        /// </summary>
        public string GetBrowserDownloadUrl(string ossKey, int expirationMinutes = 60)
        {
            if (string.IsNullOrWhiteSpace(ossKey))
            {
                return string.Empty;
            }

            return TryGenerateBrowserTestUrl(ossKey, expirationMinutes);
        }

        private void LogDownloadDebugInfo(DownloadTask task)
        {
            string unsignedUrl = BuildUnsignedObjectUrl(task.OssKey);
            string browserUrl = TryGenerateBrowserTestUrl(task.OssKey, 60);
        }

        private string TryGenerateBrowserTestUrl(string ossKey, int expirationMinutes)
        {
            try
            {
                if (_client == null || string.IsNullOrWhiteSpace(ossKey))
                {
                    return string.Empty;
                }

                // Expiry is computed in UTC from the current time.
                DateTime expiration = DateTime.UtcNow.AddMinutes(expirationMinutes);
                var uri = _client.GeneratePresignedUri(_bucketName, ossKey, expiration);
                return uri?.ToString() ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds the object URL without a signature. Each path segment is escaped separately, so
        /// the slashes in the key stay as separators.
        /// </summary>
        private string BuildUnsignedObjectUrl(string ossKey)
        {
            if (string.IsNullOrWhiteSpace(_endpoint) || string.IsNullOrWhiteSpace(_bucketName) || string.IsNullOrWhiteSpace(ossKey))
            {
                return string.Empty;
            }

            string escapedKey = string.Join("/",
                ossKey.Split(new[] { '/' }, StringSplitOptions.None)
                      .Select(Uri.EscapeDataString));
            var uri = new Uri(NormalizeEndpoint(_endpoint));

            // With a custom domain, the host already points at the bucket; otherwise the bucket
            // name is prefixed as a subdomain.
            if (_isCname)
            {
                return uri.Scheme + "://" + uri.Host + "/" + escapedKey;
            }

            return uri.Scheme + "://" + _bucketName + "." + uri.Host + "/" + escapedKey;
        }

        /// <summary>
        /// Blank input returns empty. Scheme matching ignores case, so an uppercase HTTP prefix is
        /// kept rather than doubled.
        /// </summary>
        private static string NormalizeEndpoint(string endpoint)
        {
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                return string.Empty;
            }

            string normalized = endpoint.Trim();
            if (!normalized.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
                !normalized.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                normalized = "https://" + normalized;
            }

            return normalized.TrimEnd('/');
        }

        /// <summary>
        /// Hosts with the service's own domain suffix use the bucket-subdomain form, and any other
        /// host is treated as a custom domain. An unparseable endpoint gives false.
        /// </summary>
        private static bool ShouldUseCname(string endpoint)
        {
            if (string.IsNullOrWhiteSpace(endpoint))
            {
                return false;
            }

            try
            {
                string host = new Uri(NormalizeEndpoint(endpoint)).Host;
                return !host.EndsWith("aliyuncs.com", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

    }
    /// <summary>
    /// One queued request. IsTemp selects the write-to-.tmp-then-rename path, and ProgressCallback
    /// may be null.
    /// </summary>
    public class DownloadTask
    {
        public string OssKey { get; set; }
        public string LocalPath { get; set; }
        public ExeDownloadPriority Priority { get; set; }
        public Action<ExeStreamTransferProgressArgs> ProgressCallback { get; set; }
        public bool IsTemp { get; set; }
    }
}

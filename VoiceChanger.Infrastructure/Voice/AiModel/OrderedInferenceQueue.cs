/*
 * Runs captured audio through the voice model in three background stages while keeping results in
 * capture order. Enqueue appends each chunk to a shared list. The scheduler takes an overlapping
 * window of segments from that list, merges them into one InferenceTask and awaits the task's
 * Completion, so it hands out one batch at a time. The prepare worker fills InferData. The infer
 * worker fills Output, pushes the task onto the play queue and completes it, which frees the
 * scheduler for the next window. Start must run before TryDequeue; Stop cancels the token, closes
 * both blocking queues and waits briefly for the workers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Infrastructure.ML;

namespace VoiceChanger.Infrastructure.Voice.AiModel
{
    /// <summary>
    /// 有序推理队列：多阶段流水线 + 分段返回
    /// 保证输出顺序，同时提供阶段耗时信息
    /// </summary>
    public class OrderedInferenceQueue
    {
        private readonly string _rvcModelPath;
        private readonly int _modelSampleRate;
        /// <summary>
        /// Window size, in segments, of every batch.
        /// </summary>
        private readonly int _segPerBatchNum;
        /// <summary>
        /// Used only as the scheduler's start-up delay in milliseconds.
        /// </summary>
        private readonly int _inferPerMs;
        private readonly MLExecutionProvider _device;
        private readonly int _deviceIndex;

        /// <summary>
        /// Created in Start and used by both workers: one prepares the input data, the other runs
        /// the model on it.
        /// </summary>
        private OnnxRVC _infer;

        // 各阶段队列
        private BlockingCollection<InferenceTask> _prepareQueue;
        private BlockingCollection<InferenceTask> _inferQueue;
        /// <summary>
        /// A plain concurrent queue, because the consumer polls it through TryDequeue instead of
        /// blocking.
        /// </summary>
        private ConcurrentQueue<InferenceTask> _playQueue;

        // 后台任务
        private Task _schedulerWorker;
        private Task _prepareWorker;
        private Task _inferWorker;

        private readonly object _stoplock = new object();
        private readonly object _audioLock = new object();

        /// <summary>
        /// Initialized here so Enqueue works before Start; Start replaces it.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Captured chunks in arrival order, one segment each; the scheduler's indices point into
        /// this list, and every access holds _audioLock.
        /// </summary>
        private List<float[]> _orgAudio = new List<float[]>();

        public OrderedInferenceQueue(
            string rvcModelPath,
            int modelSampleRate,
            int segPerBatchNum,
            int inferPerMs,
            MLExecutionProvider device,
            int deviceIndex)
        {
            _rvcModelPath = rvcModelPath;
            _modelSampleRate = modelSampleRate;
            _segPerBatchNum = segPerBatchNum;
            _inferPerMs = inferPerMs;
            _device = device;
            _deviceIndex = deviceIndex;
        }

        public void Enqueue(float[] audio)
        {
            // Once Stop has cancelled the token, chunks are dropped.
            if (_orgAudio == null || _cts.IsCancellationRequested)
                return;

            lock (_audioLock)
            {
                _orgAudio.Add(audio);
            }
        }

        public bool TryDequeue(out InferenceTask result)
        {
            // Throws if called before Start, because _playQueue is created there; the DequeueTime
            // stamp measured against EndInferTime gives how long the batch waited to be played.
            if (_playQueue.TryDequeue(out var task))
            {
                task.DequeueTime = Stopwatch.GetTimestamp();
                result = task;
                return true;
            }

            result = null;
            return false;
        }

        public void Start()
        {
            lock (_stoplock)
            {
                // Every Start builds a new token, model session, list and queues, so anything
                // enqueued earlier is discarded.
                _cts = new CancellationTokenSource();
                _infer = new OnnxRVC(_rvcModelPath, _device, _deviceIndex);

                _orgAudio = new List<float[]>();
                _prepareQueue = new BlockingCollection<InferenceTask>();
                _inferQueue = new BlockingCollection<InferenceTask>();
                _playQueue = new ConcurrentQueue<InferenceTask>();

                _schedulerWorker = Task.Run(async () =>
                {
                    // The first batch waits one batch span, e.g. 200 ms, so several segments
                    // exist; this await sits outside the try, so a cancel during it ends the task
                    // as canceled.
                    await Task.Delay(_inferPerMs, _cts.Token);
                    try
                    {
                        // previousEndIndex is the last list index used by the latest batch and
                        // lastPreviousEndIndex the one before it; both stay -1 until the first
                        // batch.
                        int previousEndIndex = -1; // 上一次推理结束的段索引
                        int lastPreviousEndIndex = -1;
                        while (!_cts.Token.IsCancellationRequested)
                        {
                            float[] merged = null;
                            int needPlayClips = 0;

                            lock (_audioLock)
                            {
                                // Needs at least three entries past the last used index, e.g. with
                                // previousEndIndex 3 the list must reach 6 entries; before the
                                // first batch, two entries are enough.
                                if (_orgAudio.Count == 0 || _orgAudio.Count - previousEndIndex <= 2)
                                {
                                    // 没有数据或者数据还不足两段，等待
                                }
                                else
                                {
                                    int startIndex;

                                    if (previousEndIndex == -1)
                                    {
                                        // 第一次推理从头开始
                                        startIndex = 0;
                                    }
                                    else
                                    {
                                        // 重叠上一段起点
                                        startIndex = previousEndIndex - 1;

                                        // Starting one before the last used index resends two
                                        // converted segments as context. With 4 segments per batch
                                        // the window never runs past the list. With 5 segments,
                                        // previousEndIndex 4 and 7 entries, endIndex 7 moves
                                        // startIndex from 3 back to 2, so the window 2..6 still
                                        // holds 5 segments.
                                        int endIndex = startIndex + _segPerBatchNum - 1;
                                        if (endIndex >= _orgAudio.Count)
                                        {
                                            // 不足 SegmentCount，往前退，但不能小于0
                                            startIndex -= (endIndex - _orgAudio.Count + 1);
                                            if (startIndex < 0) startIndex = 0;
                                        }
                                    }

                                    // 取本次推理的段
                                    var segmentList = _orgAudio
                                        .Skip(startIndex)
                                        .Take(_segPerBatchNum)
                                        .ToList();

                                    // A window with a null or empty chunk is skipped without
                                    // advancing the indices.
                                    if (segmentList.Count > 0 && !segmentList.Any(a => a == null || a.Length == 0))
                                    {
                                        merged = segmentList.SelectMany(a => a).ToArray();

                                        // 更新推理位置
                                        lastPreviousEndIndex = previousEndIndex;
                                        // Index of the last segment in this batch; the next window
                                        // starts one before it.
                                        previousEndIndex = startIndex + segmentList.Count - 1;

                                        // E.g. first batch from 4 entries: start 0,
                                        // previousEndIndex 3, needPlayClips 4; next, from 6
                                        // entries: start 2, previousEndIndex 5, needPlayClips 5 -
                                        // 3 = 2, so only the two new segments are played.
                                        needPlayClips = lastPreviousEndIndex == -1 ? Math.Min(4, segmentList.Count) : previousEndIndex - lastPreviousEndIndex;

                                        // 清理已推理过的数据，只保留所需部分
                                        if (startIndex > 60)
                                        {
                                            // Once a window starts past index 60, everything
                                            // before it is removed and both indices shift by the
                                            // same amount, e.g. start 61 becomes 0 and the gap
                                            // between the indices is unchanged.
                                            _orgAudio.RemoveRange(0, startIndex);

                                            previousEndIndex -= startIndex;
                                            lastPreviousEndIndex -= startIndex;
                                        }
                                    }
                                }
                            }

                            if (merged == null)
                            {
                                await Task.Delay(5, _cts.Token);
                                continue;
                            }

                            // EnqueueTime and the later stamps are Stopwatch ticks, not
                            // milliseconds.
                            var task = new InferenceTask
                            {
                                Input = merged,
                                PlayClips = needPlayClips,
                                EnqueueTime = Stopwatch.GetTimestamp()
                            };
                            _prepareQueue.TryAdd(task);
                            // Suspends the scheduler until a worker completes this task, so
                            // batches reach the play queue one at a time in window order; Stop's
                            // cancel also ends the wait for a task the workers leave behind.
                            using (_cts.Token.Register(() => task.Completion.TrySetCanceled()))
                                await task.Completion.Task;

                            merged = null;
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception ex)
                    {
                        Console.WriteLine($"[SchedulerWorker Error]: {ex}");
                    }
                });

                // Prepare worker
                _prepareWorker = Task.Run(async () =>
                {
                    try
                    {
                        // Blocks until a task arrives, and ends on cancellation or CompleteAdding.
                        foreach (var task in _prepareQueue.GetConsumingEnumerable(_cts.Token))
                        {

                            try
                            {
                                task.StartPrepareTime = Stopwatch.GetTimestamp();
                                // If this throws, the task is logged and completed without being
                                // passed to the infer stage, so the scheduler goes on.
                                var data = _infer.PrepareInferData(task.Input, _modelSampleRate, 0, 0, 0f, true);
                                task.EndPrepareTime = Stopwatch.GetTimestamp();
                                task.InferData = data;
                                _inferQueue.Add(task);
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Prepare任务异常: " + ex.Message);
                                task.Completion.TrySetResult(false);
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception) { }

                }, _cts.Token);

                // Infer worker
                _inferWorker = Task.Run(() =>
                {
                    try
                    {
                        foreach (var task in _inferQueue.GetConsumingEnumerable(_cts.Token))
                        {
                            try
                            {
                                // A task without prepared data is skipped without running the
                                // model.
                                if (task.InferData == null)
                                    continue;
                                task.StartInferTime = Stopwatch.GetTimestamp();
                                task.Output = _infer.InferData(task.InferData);
                                task.EndInferTime = Stopwatch.GetTimestamp();
                                // 推理完成，进入播放队列
                                _playQueue.Enqueue(task);
                                // The task is enqueued for playback before Completion is set, so
                                // it is already dequeueable when the scheduler resumes.
                                task.Completion.TrySetResult(true); // 通知完成
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine("Infer任务异常: " + ex.Message);
                                task.Completion.TrySetResult(false);
                            }
                        }
                    }
                    catch (OperationCanceledException) { }
                    catch (Exception)
                    {
                        // Any failure other than cancellation leaves the worker faulted, and
                        // Stop's WaitAll reports it.
                        throw;
                    }

                }, _cts.Token);
                Console.WriteLine("推理已启动");
            }
        }

        public void Stop()
        {
            lock (_stoplock)
            {
                try
                {
                    try
                    {

                        // Cancelling first stops the scheduler's delays and both consuming loops.
                        _cts?.Cancel();

                        // CompleteAdding also ends each consuming loop once its queue is empty,
                        // independent of the token.
                        _prepareQueue?.CompleteAdding();
                        _inferQueue?.CompleteAdding();

                        // Waits at most two seconds; a worker that ended canceled or faulted makes
                        // WaitAll throw, and the catch below logs it.
                        Task.WaitAll(new[] { _schedulerWorker, _prepareWorker, _inferWorker }, 2000);

                        // _playQueue is kept, so TryDequeue still works after Stop.
                        _prepareQueue = null;
                        _inferQueue = null;
                        _infer = null;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Stop异常: " + ex.Message);
                    }
                }
                finally
                {
                }

                Console.WriteLine("队列已停止");

            }
        }
    }
}

/*
 * Runs one shared countdown on a DispatcherTimer that ticks every 100 ms and reports the remaining
 * time through static events. StartCountdown replaces any running countdown along with its
 * handlers, so listeners must subscribe after calling it; the first, full-time update is posted to
 * the dispatcher so that they still receive it.
 */
using System;
using System.Windows.Threading;

namespace VoiceChanger.Shell.Tools
{
    public class CountdownHelper
    {
        public static DispatcherTimer? CountdownTimer { get; private set; }
       // 使用公共事件而不是属性
        public static event Action<TimeSpan>? CountdownUpdated;
        public static event Action? CountdownCompleted;

        // 添加一个属性来存储当前的倒计时目标
        public static object? CurrentTarget { get; private set; }

        /// <summary>
        /// Reduced by exactly 100 ms per tick. For 3 seconds that gives 30 ticks: 29 updates from
        /// 2.9 s down to 0.1 s, then a zero update, the completed event and a stop.
        /// </summary>
        private static TimeSpan _remainingTime;
        private static TimeSpan _totalTime;
        public static TimeSpan TotalTime => _totalTime;

        public static void StartCountdown(double totalSeconds, object? target)
        {
            // 停止当前倒计时（如果有）
            StopCountdown();

            // 在创建新的倒计时之前清除旧的事件订阅
            CountdownUpdated = null;
            CountdownCompleted = null;

            // 保存当前的倒计时目标
            CurrentTarget = target;
            _totalTime = TimeSpan.FromSeconds(totalSeconds);
            _remainingTime = _totalTime;

            // DispatcherTimer ticks on the dispatcher of the thread that creates it, so the tick
            // handler and both events run on the thread that called StartCountdown.
            CountdownTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };


            CountdownTimer.Tick += (sender, e) =>
            {
                _remainingTime = _remainingTime.Subtract(TimeSpan.FromMilliseconds(100));
                if (_remainingTime <= TimeSpan.Zero)
                {
                    _remainingTime = TimeSpan.Zero;
                    CountdownUpdated?.Invoke(_remainingTime);
                    CountdownCompleted?.Invoke();
                    StopCountdown();
                    CurrentTarget = null; // 清除目标引用
                }
                else
                {
                    CountdownUpdated?.Invoke(_remainingTime);
                }
            };

            // 触发第一次更新
            CountdownTimer.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => CountdownUpdated?.Invoke(_remainingTime)));
            CountdownTimer.Start();
        }

        public static void StopCountdown()
        {
            if (CountdownTimer != null)
            {
                CountdownTimer.Stop();
                CountdownTimer = null;
            }

            // 不要清除 CurrentTarget，因为我们可能需要它来标记最近使用的项目
        }
    }
}

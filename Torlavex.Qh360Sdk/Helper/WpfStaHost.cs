/*
 * Runs a WPF Dispatcher message loop on its own background STA thread, and lets callers run work
 * there, either waiting for the result or queuing it.
 */
using System;
using System.Windows.Threading;
using System.Threading;



namespace Torlavex.Qh360Sdk.Helper
{
    public class WpfStaHost : IDisposable
    {
        private readonly Thread _staThread;
        /// <summary>
        /// volatile, so the constructor's polling loop sees the value the new thread stores.
        /// </summary>
        private volatile Dispatcher _dispatcher;

        public WpfStaHost()
        {
            _staThread = new Thread(() =>
            {
                // 创建并运行消息泵
                _dispatcher = Dispatcher.CurrentDispatcher;
                Dispatcher.Run();
            });

            _staThread.SetApartmentState(ApartmentState.STA);
            // As a background thread, it does not keep the process alive if Dispose is never
            // called.
            _staThread.IsBackground = true;
            _staThread.Start();

            // 等待 Dispatcher 准备好
            while (_dispatcher == null)
                Thread.Sleep(10);
        }

        /// <summary>
        /// Blocks until the function has run on the STA thread, and rethrows the function's
        /// exception to the caller.
        /// </summary>
        public T InvokeOnSdkThread<T>(Func<T> func)
            => _dispatcher.Invoke(func);

        public void PostOnSta(Action action)
            => _dispatcher.BeginInvoke(action);

        public void Dispose()
        {
            // 停掉消息泵（简单做法：跨线程 InvokeShutdown）
            _dispatcher.InvokeShutdown();
        }
    }
}

/*
 * Wraps a native membership and payment SDK behind a static facade. Init loads the library, calls
 * SDK360_InitEx, wraps the IUserCenter COM object and registers a callback, and the SDK later
 * reports readiness through OnInitializeComplete. Awaited requests are serialized to JSON-RPC
 * text, registered by id in s_pendingRequests and sent through IUserCenter.Invoke; OnSdkInvoke
 * completes the matching entry when a reply with that id arrives and raises events for every
 * message. The Request* methods only send and return the id. All shared state is guarded by
 * s_syncRoot, and Uninit resets it and fails every waiter.
 */
using Torlavex.Qh360Sdk.Helper;
using Torlavex.Qh360Sdk.Models.UnionVip;
using Torlavex.Qh360Sdk.Native;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Torlavex.Qh360Sdk
{
    /// <summary>
    /// 360 union vip sdk的公共方法
    /// 在360 union vip sdk的基础上封装了一层,并提供异步方法和更高级的功能
    /// </summary>
    public static class Qh360UnionVipSdkHelper
    {
        /// <summary>
        /// Init, Uninit and every Invoke are run through InvokeOnSdkThread on this one shared
        /// instance rather than directly on the caller's thread.
        /// </summary>
        private static WpfStaHost
          wpfStaHost
          = new WpfStaHost ( );

        /// <summary>
        /// JSON-RPC method names written into the method field of outgoing requests; the values are
        /// passed to the SDK unchanged.
        /// </summary>
        public const string RequestLoginMethod
            =
            "request/login";

        public const string RequestLogoutMethod
            =
            "request/logout";

        public const string RequestUserInfoMethod
            =
            "request/user_info";

        public const string RequestShowUserCardMethod
            =
            "request/show_user_card";

        public const string RequestFunctionAvailabilityMethod
            =
            "request/function_availability";

        public const string RequestShowPayWindowMethod
            =
            "request/show_paywnd";

        /// <summary>
        /// Method names of SDK-initiated notifications; HandleNotification switches on these exact
        /// strings, which a C# string switch compares ordinally and case-sensitively, to choose the
        /// event to raise.
        /// </summary>
        public const string NotificationUserLoginMethod
            =
            "notification/user_login";

        public const string NotificationUserLogoutMethod
            =
            "notification/user_logout";

        public const string NotificationUserInfoUpdateMethod
            =
            "notification/user_info_update";

        public const string NotificationFunctionAvailabilityMethod
            =
            "notification/function_availability";

        public const string NotificationFunctionAvailableMethod
            =
            "notification/function_available";

        public const string NotificationPayResultMethod
            =
            "notification/pay_result";

        /// <summary>
        /// Success code for SDK360_InitEx, SDK360_UnInitEx, SDK360_OnAppUninstall and the
        /// IUserCenter calls, where any other value counts as failure. The initialize callback
        /// status is judged differently, by sign, where any value &gt;= 0 is success.
        /// </summary>
        private const int S_OK = 0;

        /// <summary>
        /// Single lock for the static state below and for IsInit and IsLoggedIn during init and
        /// teardown. Tasks are completed and events raised only after it is released, so outside
        /// handlers never run while it is held.
        /// </summary>
        private static readonly
            object
            s_syncRoot
            =
            new object ( );

        /// <summary>
        /// Outstanding awaited requests, keyed by the invariant-culture text of the request id, so
        /// id 42 is stored under "42". An entry is added before the request is sent and removed by
        /// whichever comes first: the matching reply, cancellation, timeout, a send failure, Uninit
        /// or failed-init cleanup. SendRequest and InvokeRaw never add entries.
        /// </summary>
        private static readonly
            Dictionary<string , TaskCompletionSource<string>>
            s_pendingRequests
            =
            new Dictionary<string , TaskCompletionSource<string>> ( );

        /// <summary>
        /// Used by both send paths; NullValueHandling.Ignore leaves null members out of the
        /// serialized request, so an omitted optional argument such as a null anchorPos or
        /// launcherId is not sent at all rather than sent as null.
        /// </summary>
        private static readonly JsonSerializerSettings
            s_jsonSettings
            =
            new JsonSerializerSettings
            {
                NullValueHandling
                           =
                           NullValueHandling.Ignore
            };

        /// <summary>
        /// RCW for the SDK's user-center object; non-null only between a successful
        /// IUserCenter.Initialize and Uninit or failed-init cleanup. GetUserCenter hands it out
        /// only while the state is Ready.
        /// </summary>
        private static IUserCenter
            s_userCenter;

        /// <summary>
        /// The callback object passed to IUserCenter.Initialize, kept while the SDK may still call
        /// it; UninitCore reads it so GC.KeepAlive keeps it reachable until Uninitialize has
        /// returned.
        /// </summary>
        private static UserCenterCallback
            s_callback;

        /// <summary>
        /// Last id handed out, changed only through Interlocked.Increment, so the first request
        /// gets id 1. Uninit does not reset it, so ids keep increasing across Init/Uninit cycles.
        /// </summary>
        private static long
            s_requestId;

        /// <summary>
        /// Lifecycle: InitCore moves NotStarted to Initializing, and
        /// TryCompleteInitializationNoLock moves it to Ready or Failed once both halves of the
        /// handshake are in. UninitCore and CleanupAfterFailedInit return it to NotStarted. Failed
        /// is left only through UninitCore, so until then InitCore returns false.
        /// </summary>
        private static InitializationState
            s_initializationState
            =
            InitializationState.NotStarted;

        /// <summary>
        /// Task awaited by InitAsync, WaitForInitializationAsync and every awaited request. Each
        /// fresh Init creates a new one, which is then completed with the callback status or
        /// faulted by cleanup or Uninit. RunContinuationsAsynchronously keeps awaiting code from
        /// running inline on the thread that completes it, such as the SDK callback.
        /// </summary>
        private static TaskCompletionSource<int>
            s_initializationTcs;

        /// <summary>
        /// Set once IUserCenter.Initialize has returned S_OK and the object is stored. Together
        /// with s_initializeCallbackStatus it forms a two-part handshake, so completion works
        /// whether the SDK callback comes before or after Initialize returns.
        /// </summary>
        private static bool
            s_initializeCallAccepted;

        /// <summary>
        /// Status delivered by OnInitializeComplete, null until it arrives. Completion needs both
        /// this and s_initializeCallAccepted, and whichever of the two is set second triggers it.
        /// </summary>
        private static int?
            s_initializeCallbackStatus;

        /// <summary>
        /// Bundles OnInitializeComplete and OnSdkInvoke into the callback object handed to
        /// IUserCenter.Initialize. A static field keeps this one instance reachable for the life of
        /// the process.
        /// </summary>
        private static UserCenterCallback
            callback
            =
            new UserCenterCallback (
                 OnInitializeComplete ,
                 OnSdkInvoke );

        /// <summary>
        /// 是否已调用SDK360_InitEx初始化
        /// </summary>
        public static bool
            IsInit { get; private set; }

        /// <summary>
        /// 360 union vip sdk是否已完成初始化
        /// </summary>
        public static bool
            IsReady
        {
            get
            {
                // Read under the lock so the result matches the state written by
                // TryCompleteInitializationNoLock. IsInit can already be true while this is false,
                // between Initialize returning and the callback arriving.
                lock ( s_syncRoot )
                {
                    return
                        s_initializationState
                                   ==
                                   InitializationState.Ready;
                }
            }
        }

        /// <summary>
        /// 360账号是否已登录
        /// </summary>
        public static bool
            IsLoggedIn { get; private set; }

        /// <summary>
        /// 360用户QID
        /// </summary>
        public static long
            Qid { get; private set; }

        /// <summary>
        /// 360账号平台 AppId
        /// </summary>
        public static string
            AppId { get; private set; }

        /// <summary>
        /// RPC请求超时时间，单位毫秒
        /// </summary>
        public static int
            DefaultRpcTimeoutMilliseconds { get; set; }
                  =
                  10000;

        /// <summary>
        /// 等待360 union vip sdk初始化成功的默认超时时间，单位毫秒
        /// </summary>
        public static int
            DefaultInitializationTimeoutMilliseconds { get; set; }
                  =
                  10000;

        /// <summary>
        /// 最近一次初始化完成状态，小于0表示失败
        /// </summary>
        public static int
            LastInitializeStatus { get; private set; }
                  =
                  int.MinValue;

        /// <summary>
        /// 最近一次SDK360_InitEx或SDK360_UnInitEx返回值
        /// </summary>
        public static int
            LastResultCode { get; private set; }

        /// <summary>
        /// 最近一次RPC返回值
        /// </summary>
        public static int
            LastHResult { get; private set; }

        /// <summary>
        /// 360 union vip sdk初始化完成事件
        /// </summary>
        public static event
            EventHandler<InitializationCompletedEventArgs>
            InitializationCompleted;

        /// <summary>
        /// SDK360_Invoke回调原始JSON字符串事件
        /// </summary>
        public static event
            EventHandler<string>
            RpcReceived;

        /// <summary>
        /// SDK360_Invoke回调消息事件
        /// </summary>
        public static event
            EventHandler<Qh360UnionVipRpcMessage>
            MessageReceived;

        /// <summary>
        /// 登录状态变化事件
        /// </summary>
        public static event
            EventHandler<LoginStatusChangedEventArgs>
            LoginStatusChanged;

        /// <summary>
        /// 用户信息更新事件
        /// </summary>
        public static event
            EventHandler<Qh360UnionVipRpcMessage>
            UserInfoUpdated;

        /// <summary>
        /// 商品可用性结果返回事件
        /// </summary>
        public static event
            EventHandler<Qh360UnionVipRpcMessage>
            FunctionAvailabilityReady;

        /// <summary>
        /// 支付窗口回调事件
        /// </summary>
        public static event
            EventHandler<Qh360UnionVipRpcMessage>
            PayResultReceived;

        /// <summary>
        /// 初始化360 union vip sdk
        /// iconPath传exe或dll路径时iconIndex是资源索引
        /// iconPath传ico或png等文件图片地址时iconIndex必须为"0"
        /// 如果iconPath为空,默认会使用宿主进程exe路径
        /// </summary>
        /// <param name="qid">360用户qid</param>
        /// <param name="appId">360账号平台AppId</param>
        /// <param name="iconPath">应用图标路径</param>
        /// <param name="iconIndex">应用图标资源索引</param>
        /// <returns>是否成功</returns>
        [MethodTest]
        public static bool
            Init(
            long qid ,
            string appId ,
            string iconPath = null ,
            string iconIndex = "0" )
        {
            // Forwards to InitCore through the SDK thread host. A true result only means the setup
            // calls succeeded; readiness is reported later by the callback, which InitAsync or
            // WaitForInitializationAsync waits for.
            return
                wpfStaHost.InvokeOnSdkThread (
          ( ) => InitCore ( qid , appId , iconPath , iconIndex ) );
        }

        /// <summary>
        /// Init的真实实现，Init在SDK线程上转发到本方法
        /// </summary>
        /// <param name="qid">360用户qid</param>
        /// <param name="appId">360账号平台AppId</param>
        /// <param name="iconPath">应用图标路径</param>
        /// <param name="iconIndex">应用图标资源索引</param>
        /// <returns>是否成功</returns>
        public static bool
            InitCore(
            long qid ,
            string appId ,
            string iconPath = null ,
            string iconIndex = "0" )
        {
            // Arguments are checked before any state changes, so bad input leaves a running SDK
            // untouched. A non-negative qid keeps the same value through the unchecked ulong cast
            // used later.
            if ( qid < 0 )
            {
                throw new ArgumentOutOfRangeException (
                  nameof ( qid ) );
            }

            if (
                string.IsNullOrWhiteSpace (
                    appId ) )
            {
                throw new ArgumentException (
                  "AppId cannot be empty." ,
                  nameof ( appId ) );
            }

            // Deciding what to do and claiming the Initializing state happen in one locked step,
            // so two overlapping InitCore calls cannot both start the SDK.
            lock ( s_syncRoot )
            {
                if (
                    s_initializationState
                            ==
                            InitializationState.Initializing
                || s_initializationState
                            ==
                            InitializationState.Ready )
                {
                    // A repeated call with the same qid and appId (compared ordinally) returns
                    // true without doing anything, even while the first attempt still waits for
                    // its callback. A different qid or appId throws instead of reconfiguring, so
                    // UninitCore must run first.
                    if (
                        Qid != qid
                        || !string.Equals (
                        AppId ,
                        appId ,
                        StringComparison.Ordinal ) )
                    {
                        throw new InvalidOperationException (
                      "360 union vip sdk is already initialized "
                        + "with different configuration." );
                    }

                    return true;
                }

                // A negative callback status left the state Failed; from there InitCore returns
                // false without retrying until UninitCore resets the state.
                if (
                    s_initializationState
                            ==
                            InitializationState
                                .Failed )
                {
                    return false;
                }

                // Qid and AppId are recorded before the SDK is touched so an overlapping call can
                // compare against them; cleanup and Uninit leave them set.
                Qid = qid;
                AppId = appId;
                // int.MinValue marks that no callback status has arrived yet; OnInitializeComplete
                // overwrites it.
                LastInitializeStatus
                    =
                    int.MinValue;
                s_initializationState
                    =
                    InitializationState
                        .Initializing;
                s_initializationTcs
                    =
                    new TaskCompletionSource<int> (
                  TaskCreationOptions
                            .RunContinuationsAsynchronously );
                // Both handshake halves start empty for this attempt, so completion needs
                // Initialize's success and a callback status again.
                s_initializeCallAccepted
                    =
                    false;
                s_initializeCallbackStatus
                    =
                    null;
            }

            // Every failure from here goes through CleanupAfterFailedInit, which faults the fresh
            // initialization task and unloads the library. SDK error codes lead to return false,
            // and unexpected exceptions are rethrown by the catch after the same cleanup.
            try
            {
                // 确保360 union vip sdk动态库已经加载
                EnsureLoadDll ( );

                // 在360 union vip sdk动态库中调用SDK360_InitEx初始化
                int
                    initResult
                    =
                    Qh360SdkLoader
                                .GetDelegate<
                Qh360SdkLoader
                    .SDK360_InitEx > ( )
                                .Invoke (
                                    appId ,
                                    unchecked (
                      ( ulong )
                      qid ) );

                // Recorded before the check so callers can read the SDK360_InitEx code after a
                // false return. The qid passed to it went through an unchecked ulong cast, so 123
                // is passed as 123 because negatives were rejected earlier.
                LastResultCode
                    =
                    initResult;

                // Only exactly S_OK counts as success. Any other return, positive included,
                // aborts, and the code is carried in the exception that faults the initialization
                // task.
                if ( initResult != S_OK )
                {
                    CleanupAfterFailedInit (
                  new InvalidOperationException (
                    $"SDK360_InitEx failed. "
                                      + $"Result={initResult}." ) );

                    return false;
                }

                // 在360 union vip sdk动态库中创建用户中心接口
                IntPtr
                    userCenterPtr
                    =
                    Qh360SdkLoader
                                .GetDelegate<
                  Qh360SdkLoader
                      .SDK360_CreateUserCenterInterface > ( )
                                .Invoke (
                                    IntPtr.Zero );

                // A zero pointer leaves nothing to wrap. SDK360_InitEx has already succeeded, so
                // cleanup still calls SDK360_UnInitEx before unloading.
                if (
                    userCenterPtr
                    == IntPtr.Zero )
                {
                    CleanupAfterFailedInit (
                  new InvalidOperationException (
                    "SDK360_CreateUserCenterInterface returned "
                      + "a null pointer." ) );

                    return false;
                }

                IUserCenter
                    userCenter
                    = null;

                // If the cast to IUserCenter throws, userCenter stays null and the raw reference
                // is still released in finally before the outer catch runs cleanup.
                try
                {
                    userCenter
                        =
                        ( IUserCenter )
                                    Marshal.GetObjectForIUnknown (
                                        userCenterPtr );
                }
                finally
                {
                    // GetObjectForIUnknown已增加引用计数，这里释放原始指针的引用
                    Marshal.Release (
                        userCenterPtr );
                }

                // iconPath可以是exe或dll文件路径或者可以不设置默认
                // 会使用宿主进程exe
                // 当iconPath为exe或dll文件地址时 iconIndex为资源索引，
                // 当iconPath为ico或png等文件图片地址时 ,
                // iconIndex必须为字符串"0"
                string
                    safeIconPath
                    =
                    string.IsNullOrEmpty (
                        iconPath )
                        ? GetDefaultIconPath ( )
                        : iconPath;

                // A null or empty iconPath falls back to GetDefaultIconPath, and a null iconIndex
                // becomes "0". Initialize receives the static callback instance, and the handshake
                // below copes with OnInitializeComplete running either before or after this call
                // returns.
                int
                    initializeResult
                    =
                    userCenter
                                .Initialize (
                                    safeIconPath ,
                                    iconIndex ?? "0" ,
                                    callback );

                // Initialize's HRESULT goes to LastHResult, which every later Invoke also
                // overwrites.
                LastHResult
                    =
                    initializeResult;

                // On failure the RCW is released here because nothing has stored it yet. The
                // COMException carries the HRESULT, and the X8 format shows -1 as FFFFFFFF.
                if (
                    initializeResult
                    != S_OK )
                {
                    ReleaseUserCenter (
                        userCenter );

                    CleanupAfterFailedInit (
                  new COMException (
                    $"IUserCenter.Initialize failed. "
                      + $"HRESULT=0x"
                      + $"{initializeResult:X8}" ,
                    initializeResult ) );

                    return false;
                }

                // 保存内容以便其他接口的调用，并在初始化回调已到达时
                // 完成初始化
                TaskCompletionSource<int>
                    initializationTcs
                    = null;
                int
                    initializationStatus
                    =
                    int.MinValue;

                // Storing the object and marking Initialize as accepted happen in one locked step.
                // If the callback already stored its status, TryCompleteInitializationNoLock
                // finishes the attempt now; otherwise it returns null outputs and
                // OnInitializeComplete finishes it later.
                lock ( s_syncRoot )
                {
                    s_userCenter
                        =
                        userCenter;
                    s_callback
                        =
                        callback;
                    IsInit
                        =
                        true;
                    s_initializeCallAccepted
                        =
                        true;

                    TryCompleteInitializationNoLock (
                  out initializationTcs ,
                  out initializationStatus );
                }

                // Called after the lock is released because completing the task and raising
                // InitializationCompleted run outside code; with a null task it does nothing.
                PublishInitializationCompletion (
              initializationTcs ,
              initializationStatus );

                // True means Initialize was accepted, not that the SDK is Ready; the state may
                // still be Initializing.
                return true;
            }
            catch ( Exception ex )
            {
                // Unexpected exceptions from the loader or native calls reset the state to
                // NotStarted and unload the library before being rethrown unchanged. Unlike a
                // failed callback status, this path lets a later Init try again.
                CleanupAfterFailedInit (
                    ex );

                throw;
            }
        }

        /// <summary>
        /// 异步初始化 成功时将内部初始化状态置为 Ready 并返回真值
        /// </summary>
        /// <returns></returns>
        [MethodTest]
        public static async
            Task<bool>
            InitAsync(
            long qid ,
            string appId ,
            string iconPath = null ,
            string iconIndex = "0" )
        {
            // If Init returns false, no wait happens and the result is false. Otherwise it waits
            // with the default initialization timeout and returns true when the status is >= 0. A
            // negative status, a timeout or a cleanup fault comes out of
            // WaitForInitializationAsync as an exception, not as false.
            return
                Init (
                    qid ,
                    appId ,
                    iconPath ,
                    iconIndex )
                    &&
                    await
                    WaitForInitializationAsync ( )
                            .ConfigureAwait (
                                false )
                    >= 0;
        }

        /// <summary>
        /// 等待最近一次Init调用完成，包含SDK360_InitEx及带回调的IUserCenter.Initialize
        /// </summary>
        /// <param name="timeoutMilliseconds">等待毫秒数，负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>初始化状态</returns>
        public static async
            Task<int>
            WaitForInitializationAsync(
            int? timeoutMilliseconds
            = null ,
            CancellationToken cancellationToken
            = default )
        {
            // Checked before the lock, so an already cancelled token fails at once even when no
            // Init has started.
            cancellationToken
                .ThrowIfCancellationRequested ( );

            Task<int>
                initializationTask;

            lock ( s_syncRoot )
            {
                // Only the task is captured under the lock, and the wait happens outside it.
                // NotStarted covers both never initialized and the state after Uninit or
                // failed-init cleanup, so waiting then throws. In the Failed state the task still
                // exists and already holds the negative status.
                if (
                    s_initializationState
                            ==
                            InitializationState.NotStarted
                || s_initializationTcs
                            ==
                            null )
                {
                    throw new InvalidOperationException (
                  "360 union vip sdk initialization has not been "
                    + "started." );
                }

                initializationTask
                    =
                    s_initializationTcs
                                .Task;
            }

            // Timeout rule: null or 0 means DefaultInitializationTimeoutMilliseconds, -1 means no
            // limit, any other negative throws, and positive values are used as given. With the
            // default of 10000, null waits 10 s, 2500 waits 2.5 s, and -5 throws
            // ArgumentOutOfRangeException.
            int
                timeout
                =
                !timeoutMilliseconds
                           .HasValue
                           ||
                timeoutMilliseconds
                                    .Value
                                    ==
                                    0
                    ? DefaultInitializationTimeoutMilliseconds
                    : timeoutMilliseconds
                                  .Value;

            if (
                timeout != -1
                && timeout <= 0 )
            {
                throw new ArgumentOutOfRangeException (
                  nameof (
                      timeoutMilliseconds ) );
            }

            int
                initializationResult;

            // When the wait is unlimited and the token can never be cancelled, no timer is needed
            // and the task is awaited directly. A -1 wait with a cancellable token takes the other
            // branch, where Task.Delay(-1) ends only on cancellation.
            if (
                timeout == -1
                && !cancellationToken
                                .CanBeCanceled )
            {
                initializationResult
                    =
                    await
                    initializationTask
                                .ConfigureAwait (
                                    false );
            }
            else
            {
                // timeoutCts lets the delay be stopped once initialization wins. Linking it with
                // the caller's token makes the delay end on either expiry or caller cancellation.
                using (
                    CancellationTokenSource
                        timeoutCts
                        =
                        new CancellationTokenSource ( ) )
                using (
                    CancellationTokenSource
                        linkedCts
                        =
                        CancellationTokenSource
                                .CreateLinkedTokenSource (
                                    cancellationToken ,
                                    timeoutCts
                                                .Token ) )
                {
                    Task
                        timeoutTask
                        =
                        Task.Delay (
                            timeout ,
                            linkedCts.Token );

                    // WhenAny does not throw when the winning task is faulted or cancelled; that
                    // is surfaced by the second await below.
                    Task
                        completedTask
                        =
                        await
                        Task.WhenAny (
                      initializationTask ,
                      timeoutTask )
                            .ConfigureAwait (
                                false );

                    // The delay won, either by expiring or because the caller cancelled, since a
                    // cancelled delay also completes. The caller's token is checked first, so
                    // cancellation surfaces as OperationCanceledException and only a real expiry
                    // becomes TimeoutException. The initialization task itself is left as it is.
                    if (
                        completedTask
                        != initializationTask )
                    {
                        cancellationToken
                            .ThrowIfCancellationRequested ( );

                        throw new TimeoutException (
                      "Timeout waiting for 360 union vip sdk "
                        + "initialization." );
                    }

                    // Stops the delay timer. The initialization task is already complete, so the
                    // await below returns its status at once or rethrows the exception stored by
                    // cleanup or Uninit.
                    timeoutCts.Cancel ( );

                    initializationResult
                        =
                        await
                        initializationTask
                                    .ConfigureAwait (
                                        false );
                }
            }

            // A negative status is failure, matching the >= 0 test in
            // TryCompleteInitializationNoLock. The status becomes the COMException's HResult, so
            // -1 reads Status=0xFFFFFFFF. Every non-negative value, not just 0, is returned as
            // success.
            if (
                initializationResult
                < 0 )
            {
                throw new COMException (
                  $"360 union vip sdk initialization failed. "
                      + $"Status=0x"
                      + $"{initializationResult:X8}" ,
                  initializationResult );
            }

            return initializationResult;
        }

        /// <summary>
        /// 释放360 union vip sdk初始化资源
        /// </summary>
        /// <param name="uninstall">插件是否已卸载</param>
        /// <returns>是否成功</returns>
        [MethodTest]
        public static bool
            Uninit(
            bool uninstall = false )
        {
            // Forwards to UninitCore through the same SDK thread host as Init and every Invoke.
            return
                wpfStaHost.InvokeOnSdkThread (
          ( ) => UninitCore ( uninstall ) );
        }

        /// <summary>
        /// Uninit实现 Uninit在SDK线程上转发到此方法
        /// </summary>
        /// <param name="uninstall">插件是否已卸载</param>
        /// <returns>是否成功</returns>
        public static bool
            UninitCore(
            bool uninstall = false )
        {
            IUserCenter
                userCenter;
            UserCenterCallback
                cb;
            TaskCompletionSource<int>
                initializationTcs;
            List<TaskCompletionSource<string>>
                pending;
            string
                appId;
            long
                qid;

            // Everything is captured and reset in one locked step, so afterwards any new request
            // sees NotStarted and fails, while the captured objects are torn down outside the
            // lock. AppId and Qid stay set and are copied for the uninstall call.
            lock ( s_syncRoot )
            {
                userCenter
                    =
                    s_userCenter;
                cb
                    =
                    s_callback;
                initializationTcs
                    =
                    s_initializationTcs;
                pending
                    =
                    new List<
                  TaskCompletionSource<
                      string>> (
                      s_pendingRequests.Values );
                s_pendingRequests.Clear ( );
                s_userCenter
                    =
                    null;
                s_callback
                    =
                    null;
                s_initializationTcs
                    =
                    null;
                s_initializationState
                    =
                    InitializationState
                        .NotStarted;
                s_initializeCallAccepted
                    =
                    false;
                s_initializeCallbackStatus
                    =
                    null;
                IsInit
                    =
                    false;
                IsLoggedIn
                    =
                    false;
                LastInitializeStatus
                    =
                    int.MinValue;

                appId
                    =
                    AppId;
                qid
                    =
                    Qid;
            }

            // Waiters are faulted with ObjectDisposedException after the lock is released. This
            // covers pending initialization waits and every awaited request, whose
            // SendRequestAsync then removes its already cleared key and rethrows. TrySetException
            // has no effect on tasks that are already complete.
            initializationTcs
                       ?.TrySetException (
                    new ObjectDisposedException (
                        nameof (
                            Qh360UnionVipSdkHelper ) ) );

            foreach (
                TaskCompletionSource<string>
                    tcs
                in pending )
            {
                tcs.TrySetException (
              new ObjectDisposedException (
                  nameof (
                      Qh360UnionVipSdkHelper ) ) );
            }

            // Uninitialize is called before the RCW is released, and the release runs even if
            // Uninitialize throws. GC.KeepAlive(cb) keeps the callback object reachable until
            // Uninitialize has returned, even though s_callback was already cleared.
            if (
                userCenter
                != null )
            {
                try
                {
                    userCenter
                        .Uninitialize ( );
                }
                finally
                {
                    ReleaseUserCenter (
                        userCenter );
                    GC.KeepAlive (
                        cb );
                }
            }

            // Starts true, so an Uninit with no library loaded reports success; each SDK call
            // below can only turn it false.
            bool
                success
                =
                true;

            if (
                Qh360SdkLoader
                    .IsLoaded )
            {
                // LastResultCode first receives the SDK360_UnInitEx result. If the uninstall call
                // runs, its result overwrites LastResultCode, while success keeps both outcomes
                // through the && below.
                int
                    result
                    =
                    Qh360SdkLoader
                                .GetDelegate<
                    Qh360SdkLoader
                        .SDK360_UnInitEx > ( )
                                .Invoke ( );

                LastResultCode
                    =
                    result;

                success
                    =
                    result
                    == S_OK;

                // The uninstall notice is sent only when requested and an earlier Init recorded a
                // configuration. It runs after SDK360_UnInitEx and before the library is freed,
                // with qid passed through the same unchecked ulong cast as in InitCore.
                if (
                    uninstall
                    && !string.IsNullOrEmpty (
                    appId )
                    && qid >= 0 )
                {
                    int
                        uninstallResult
                        =
                        Qh360SdkLoader
                                    .GetDelegate<
                        Qh360SdkLoader
                            .SDK360_OnAppUninstall > ( )
                                    .Invoke (
                                        appId ,
                                        unchecked (
                        ( ulong )
                        qid ) );

                    LastResultCode
                        =
                        uninstallResult;

                    success
                        =
                        success
                        && uninstallResult
                                           ==
                                           S_OK;
                }

                // The library is unloaded last, whatever the results, and a later Init loads it
                // again through EnsureLoadDll.
                Qh360SdkLoader
                    .FreeDll ( );
            }

            return
                success;
        }

        /// <summary>
        /// 登录
        /// </summary>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>Login返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
              CommonResult>
            Login(
            IntPtr parentWindow
            = default ,
            bool topmost
            = true ,
            int?
                timeoutMilliseconds
            = null )
        {
            // Blocks the calling thread until LoginAsync finishes; GetAwaiter().GetResult()
            // rethrows the original exception instead of an AggregateException. Every synchronous
            // wrapper below follows the same pattern.
            return
                LoginAsync (
          parentWindow ,
          topmost ,
          timeoutMilliseconds )
            .GetAwaiter ( )
            .GetResult ( );
        }

        /// <summary>
        /// 异步登录
        /// </summary>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>Login返回结果</returns>
        [MethodTest]
        public static
            Task<
              JsonRpcResponse<
                CommonResult>>
            LoginAsync(
            IntPtr parentWindow
            = default ,
            bool topmost
            = true ,
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // parent_window is sent as a 64-bit integer, so the default IntPtr.Zero becomes 0, and
            // topmost keeps its own name. The task completes with whatever message carries this
            // request's id; IsLoggedIn changes only when a notification/user_login message is
            // handled.
            return
                SendRequestAsync<
            CommonResult> (
          RequestLoginMethod ,
          new
            {
                parent_window
                    =
                    parentWindow
                              .ToInt64 ( ) ,
                topmost
            } ,
          timeoutMilliseconds ,
          cancellationToken );
        }

        /// <summary>
        /// 登出
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>Logout返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
              CommonResult>
            Logout(
            int?
                timeoutMilliseconds
            = null )
        {
            return
                LogoutAsync (
                    timeoutMilliseconds )
                    .GetAwaiter ( )
                    .GetResult ( );
        }

        /// <summary>
        /// 异步登出
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>Logout返回结果</returns>
        [MethodTest]
        public static
            Task<
              JsonRpcResponse<
                CommonResult>>LogoutAsync(
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // No parameters are passed. The reply is matched by id like every awaited request, and
            // IsLoggedIn is cleared only when a logout notification is handled or on teardown.
            return
                SendRequestAsync<
                    CommonResult> (
                        RequestLogoutMethod ,
                        null ,
                        timeoutMilliseconds ,
                        cancellationToken );
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>UserInfo返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
                UserInfoResult>
            GetUserInfo(
            int?
                timeoutMilliseconds
            = null )
        {
            return
                GetUserInfoAsync (
                    timeoutMilliseconds )
                    .GetAwaiter ( )
                    .GetResult ( );
        }

        /// <summary>
        /// 异步获取用户信息
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>UserInfo返回结果</returns>
        [MethodTest]
        public static Task<JsonRpcResponse<UserInfoResult>>
            GetUserInfoAsync(
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // Returns the reply deserialized into UserInfoResult; nothing here stores the user
            // data or updates Qid.
            return
                SendRequestAsync<
                    UserInfoResult> (
                        RequestUserInfoMethod ,
                        null ,
                        timeoutMilliseconds ,
                        cancellationToken );
        }

        /// <summary>
        /// 展示用户名片窗口
        /// </summary>
        /// <param name="position">用户名片窗口位置</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="show">是否展示窗口</param>
        /// <param name="anchorPos">锚点位置 1:左上 2:右上 3:右下 4:左下
        /// 5:窗口中心</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>ShowUserCard返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
                CommonResult>
            ShowUserCard(
            Qh360UnionVipRect
                position ,
            IntPtr parentWindow
            = default ,
            bool show = true ,
            int? anchorPos = null ,
            int?
                timeoutMilliseconds
            = null )
        {
            return
                ShowUserCardAsync (
            position ,
            parentWindow ,
            show ,
            anchorPos ,
            timeoutMilliseconds )
            .GetAwaiter ( )
            .GetResult ( );
        }

        /// <summary>
        /// 异步展示用户名片窗口
        /// </summary>
        /// <param name="position">用户名片窗口位置</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="show">是否展示窗口</param>
        /// <param name="anchorPos">锚点位置 1:左上 2:右上 3:右下 4:左下
        /// 5:窗口中心</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>ShowUserCard返回结果</returns>
        [MethodTest]
        public static Task<JsonRpcResponse<CommonResult>>
            ShowUserCardAsync(
            Qh360UnionVipRect
                position ,
            IntPtr parentWindow
            = default ,
            bool show
            = true ,
            int?
                anchorPos
            = null ,
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // Checked before SendRequestAsync, so a missing rectangle fails synchronously before
            // any wait or registration. A null anchorPos is dropped from the JSON by
            // s_jsonSettings.
            if ( position == null )
            {
                throw new ArgumentNullException (
                  nameof ( position ) );
            }

            return
                SendRequestAsync<
                    CommonResult> (
                  RequestShowUserCardMethod ,
                  new
                  {
                      parent_window
                                   =
                                   parentWindow
                                             .ToInt64 ( ) ,
                      show ,
                      anchor_pos
                                   =
                                   anchorPos ,
                      position
                  } ,
                  timeoutMilliseconds ,
                  cancellationToken );
        }

        /// <summary>
        /// 获取商品活动可用性
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>FunctionAvailability返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
                FunctionAvailabilityResult>
            GetFunctionAvailability(
            int?
                timeoutMilliseconds
            = null )
        {
            return
                GetFunctionAvailabilityAsync (
                    timeoutMilliseconds )
                    .GetAwaiter ( )
                    .GetResult ( );
        }

        /// <summary>
        /// 异步获取商品活动可用性
        /// </summary>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>FunctionAvailability返回结果</returns>
        [MethodTest]
        public static
            Task<
              JsonRpcResponse<
                FunctionAvailabilityResult>>
            GetFunctionAvailabilityAsync(
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // Sends the request with no parameters; RequestFunctionAvailability is the form that
            // sends action_id and launcher_id.
            return
                SendRequestAsync<
              FunctionAvailabilityResult> (
          RequestFunctionAvailabilityMethod ,
          null ,
          timeoutMilliseconds ,
          cancellationToken );
        }

        /// <summary>
        /// 拉起支付窗口
        /// </summary>
        /// <param name="positionId">positions接口获得的uuid</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <returns>PayWindow返回结果</returns>
        [MethodTest]
        public static
            JsonRpcResponse<
                CommonResult>
            ShowPayWindow(
            string
                positionId ,
            IntPtr parentWindow
            = default ,
            bool topmost
            = true ,
            int?
                timeoutMilliseconds
            = null )
        {
            return
                ShowPayWindowAsync (
            positionId ,
            parentWindow ,
            topmost ,
            timeoutMilliseconds )
            .GetAwaiter ( )
            .GetResult ( );
        }

        /// <summary>
        /// 异步拉起支付窗口
        /// </summary>
        /// <param name="positionId">positions接口获得的uuid</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <param name="timeoutMilliseconds">等待超时毫秒数，默认使用DefaultRpcTimeoutMilliseconds；负数表示无限等待</param>
        /// <param name="cancellationToken">取消令牌</param>
        /// <returns>PayWindow返回结果</returns>
        [MethodTest]
        public static Task<JsonRpcResponse<CommonResult>>
            ShowPayWindowAsync(
            string positionId ,
            IntPtr parentWindow
            = default ,
            bool topmost
            = true ,
            int?
                timeoutMilliseconds
            = null ,
            CancellationToken
                cancellationToken
            = default )
        {
            // Blank ids (null, empty or whitespace only) are rejected before anything is
            // registered. PayResultReceived is raised only for notification/pay_result messages,
            // not for the reply this task returns.
            if (
                string.IsNullOrWhiteSpace (
                    positionId ) )
            {
                throw new ArgumentException (
                  "Position id cannot be empty." ,
                  nameof (
                      positionId ) );
            }

            return
                SendRequestAsync<
                    CommonResult> (
                        RequestShowPayWindowMethod ,
                        new
                        {
                            position_id
                                         =
                                         positionId ,
                            parent_window
                                         =
                                         parentWindow
                                                   .ToInt64 ( ) ,
                            topmost
                        } ,
                        timeoutMilliseconds ,
                        cancellationToken );
        }

        /// <summary>
        /// 发送登录RPC
        /// </summary>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <returns>RPC请求id</returns>
        public static long
            RequestLogin(
            IntPtr parentWindow
            = default ,
            bool topmost
            = true )
        {
            // Sends at once without waiting for initialization and throws
            // InvalidOperationException unless the state is Ready. No pending entry is made, so
            // the returned id is the only way to match the reply, which arrives only through
            // RpcReceived and MessageReceived.
            return
                SendRequest (
              RequestLoginMethod ,
              new
              {
                  parent_window
                      =
                      parentWindow
                                .ToInt64 ( ) ,
                  topmost
              } );
        }

        /// <summary>
        /// 发送登出RPC
        /// </summary>
        /// <returns>RPC请求id</returns>
        public static long
            RequestLogout ( )
        {
            // Like the other Request* methods: no registration, and the reply is seen only through
            // the events.
            return
                SendRequest (
                    RequestLogoutMethod ,
                    null );
        }

        /// <summary>
        /// 发送获取用户信息RPC
        /// </summary>
        /// <returns>RPC请求id</returns>
        public static long
            RequestUserInfo ( )
        {
            return
                SendRequest (
                    RequestUserInfoMethod ,
                    null );
        }

        /// <summary>
        /// 发送展示用户名片窗口RPC
        /// </summary>
        /// <param name="position">用户名片窗口位置</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="show">是否展示窗口</param>
        /// <param name="anchorPos">锚点位置 1:左上 2:右上 3:右下
        /// 4:左下 5:窗口中心</param>
        /// <returns>RPC请求id</returns>
        public static long
            RequestShowUserCard(
            Qh360UnionVipRect
                position ,
            IntPtr parentWindow
            = default ,
            bool show = true ,
            int? anchorPos = null )
        {
            // The rectangle is required here as in ShowUserCardAsync, and a null anchorPos is left
            // out of the JSON.
            if ( position == null )
            {
                throw new ArgumentNullException (
                  nameof ( position ) );
            }

            return
                SendRequest (
              RequestShowUserCardMethod ,
              new
              {
                  parent_window
                      =
                      parentWindow
                                .ToInt64 ( ) ,
                  show ,
                  anchor_pos
                      =
                      anchorPos ,
                  position
              } );
        }

        /// <summary>
        /// 发送获取商品活动可用性RPC
        /// </summary>
        /// <param name="actionId">有效的actionid</param>
        /// <param name="launcherId">绑定该actionid的launcherid</param>
        /// <returns>RPC请求id</returns>
        public static long
            RequestFunctionAvailability(
            string actionId ,
            string launcherId )
        {
            // Both ids must be non-blank. The checks run before an id is taken from the counter,
            // so a rejected call uses no request id.
            if (
                string.IsNullOrWhiteSpace (
                    actionId ) )
            {
                throw new ArgumentException (
                  "Action id cannot be empty." ,
                  nameof ( actionId ) );
            }

            if (
                string.IsNullOrWhiteSpace (
                    launcherId ) )
            {
                throw new ArgumentException (
                  "Launcher id cannot be empty." ,
                  nameof ( launcherId ) );
            }

            return
                SendRequest (
              RequestFunctionAvailabilityMethod ,
              new
              {
                  action_id
                      =
                      actionId ,
                  launcher_id
                      =
                      launcherId
              } );
        }

        /// <summary>
        /// 发送拉起支付窗口RPC
        /// </summary>
        /// <param name="positionId">positions接口获得的uuid</param>
        /// <param name="parentWindow">父窗口句柄</param>
        /// <param name="topmost">是否置顶</param>
        /// <param name="launcherId">唤起商品的launcherid</param>
        /// <returns>RPC请求id</returns>
        public static long
            RequestShowPayWindow(
            string positionId ,
            IntPtr parentWindow
            = default ,
            bool topmost
            = true ,
            string launcherId
            = null )
        {
            if (
                string.IsNullOrWhiteSpace (
                    positionId ) )
            {
                throw new ArgumentException (
                  "Position id cannot be empty." ,
                  nameof (
                      positionId ) );
            }

            // launcher_id is optional: when it is null, s_jsonSettings drops it, so the SDK
            // receives only position_id, parent_window and topmost.
            return
                SendRequest (
                  RequestShowPayWindowMethod ,
                  new
                  {
                      position_id
                                  =
                                  positionId ,
                      launcher_id
                                  =
                                  launcherId ,
                      parent_window
                                  =
                                  parentWindow
                                       .ToInt64 ( ) ,
                      topmost
                  } );
        }

        /// <summary>
        /// 发送任意RPC字符串
        /// </summary>
        /// <param name="jsonRpc">RPC字符串</param>
        /// <returns>发送是否成功</returns>
        public static bool
            InvokeRaw(
            string jsonRpc )
        {
            // Sends the caller's text unchanged, with no id assigned, no registration and no
            // waiting, and returns true only when IUserCenter.Invoke returns exactly S_OK. Blank
            // text throws ArgumentException and a SDK that is not Ready throws
            // InvalidOperationException, both from InvokeRpcCore.
            return
                InvokeRpc (
                    jsonRpc )
                    ==
                    S_OK;
        }

        private static async
            Task<JsonRpcResponse<TResult>>
            SendRequestAsync<TResult>(
            string method ,
            object parameters ,
            int? timeoutMilliseconds ,
            CancellationToken cancellationToken )
        {
            // Waits for readiness with the default initialization timeout and the caller's token,
            // so a request made right after Init waits for the callback instead of failing in
            // GetUserCenter.
            await
                WaitForInitializationAsync ( null , cancellationToken )
                        .ConfigureAwait ( false );

            cancellationToken
                .ThrowIfCancellationRequested ( );

            // The numeric id goes into the JSON, and its invariant text form is the dictionary
            // key, the same form CompletePendingRequest builds from a reply's id.
            long
                requestId
                =
                GetNextRequestId ( );
            string
                idKey
                =
                GetIdKey (
                    requestId );
            string
                requestJson
                =
                JsonConvert
                .SerializeObject (
                  new
                    JsonRpcRequest
                  {
                      Id
                              =
                              requestId ,
                      Method
                              =
                              method ,
                      Params
                              =
                              parameters
                  } ,
                  s_jsonSettings );

            TaskCompletionSource<string>
                tcs
                =
                new TaskCompletionSource<
                string> (
                TaskCreationOptions
                          .RunContinuationsAsynchronously );

            // Registered before sending because the reply can come back through OnSdkInvoke as
            // soon as Invoke runs. Ids are unique, so the indexer never replaces another live
            // entry.
            lock ( s_syncRoot )
            {
                s_pendingRequests[
                    idKey ]
              =
              tcs;
            }

            try
            {
                // Checked again after registration; if it throws, the catch removes the entry just
                // added.
                cancellationToken
                    .ThrowIfCancellationRequested ( );

                int
                    sendResult
                    =
                    InvokeRpc (
                        requestJson );

                // A non-S_OK result means the SDK did not accept the request; the HRESULT is
                // thrown in hex, and the catch removes the entry.
                if (
                    sendResult
                    != S_OK )
                {
                    throw new COMException (
                  $"IUserCenter.Invoke failed. HRESULT=0x"
                      + $"{sendResult:X8}" ,
                  sendResult );
                }

                // The wait resolves with the full raw reply text, which is deserialized as a whole
                // into JsonRpcResponse<TResult> using default Json.NET settings rather than
                // s_jsonSettings.
                string
                    responseJson
                    =
                    await
                    WaitForResponseAsync (
                  idKey ,
                  tcs ,
                  timeoutMilliseconds ,
                  cancellationToken )
                            .ConfigureAwait (
                                false );

                return
                    JsonConvert
                    .DeserializeObject<
                  JsonRpcResponse<
                      TResult>> (
                          responseJson );
            }
            catch
            {
                // Any failure, whether cancellation, timeout, send error or a reply that does not
                // deserialize, removes the entry. Removing an absent key has no effect, because
                // Dictionary.Remove just returns false.
                RemovePendingRequest (
            idKey );

                throw;
            }
        }

        /// <summary>
        /// Serializes the request the same way as SendRequestAsync but skips the readiness wait and
        /// registration; InvokeRpc throws if the state is not yet Ready.
        /// </summary>
        private static long SendRequest(
          string method , object parameters )
        {
            long
                requestId
                =
                GetNextRequestId ( );

            string
                requestJson
                =
                JsonConvert
                .SerializeObject (
                  new
                    JsonRpcRequest
                  {
                      Id
                              =
                              requestId ,
                      Method
                              =
                              method ,
                      Params
                              =
                              parameters
                  } ,
                  s_jsonSettings );

            int
                sendResult
                =
                InvokeRpc (
                    requestJson );

            if (
                sendResult
                != S_OK )
            {
                throw new COMException (
                  $"IUserCenter.Invoke failed. HRESULT=0x"
                      + $"{sendResult:X8}" ,
                  sendResult );
            }

            return
                requestId;
        }

        private static async
            Task<string>
            WaitForResponseAsync(
            string idKey ,
            TaskCompletionSource<string>
                tcs ,
            int?
                timeoutMilliseconds ,
            CancellationToken
                cancellationToken )
        {
            cancellationToken
                .ThrowIfCancellationRequested ( );

            // Same rule as the initialization wait, but with DefaultRpcTimeoutMilliseconds: null
            // or 0 uses the default, -1 means no limit, other negatives throw, and positive values
            // are used as given.
            int
                timeout
                =
                !timeoutMilliseconds
                           .HasValue
                           ||
                timeoutMilliseconds
                                    .Value
                                    ==
                                    0
                    ? DefaultRpcTimeoutMilliseconds
                    : timeoutMilliseconds
                                  .Value;

            if (
                timeout != -1
                && timeout <= 0 )
            {
                throw new ArgumentOutOfRangeException (
                  nameof (
                      timeoutMilliseconds ) );
            }

            // The registration makes cancellation work even on the unlimited path: it drops the
            // pending entry and cancels the task, so the await throws TaskCanceledException.
            // Disposing it at the end stops a later cancellation from acting on this request.
            using (
                CancellationTokenRegistration
                    registration
                    =
                    cancellationToken.Register (
            ( ) =>
            {
                RemovePendingRequest (
              idKey );

                tcs.TrySetCanceled ( );
            } ) )
            {
                // With -1 the wait ends only on the reply, on cancellation through the
                // registration, or on a fault set by Uninit.
                if ( timeout == -1 )
                {
                    return
                        await
                            tcs.Task
                        .ConfigureAwait (
                            false );
                }

                using (
                    CancellationTokenSource
                        timeoutCts
                        =
                        new CancellationTokenSource ( ) )
                using (
                    CancellationTokenSource
                        linkedCts
                        =
                        CancellationTokenSource
                                .CreateLinkedTokenSource (
                                    cancellationToken ,
                                    timeoutCts
                                                .Token ) )
                {
                    Task
                        timeoutTask
                        =
                        Task.Delay (
                            timeout ,
                            linkedCts.Token );

                    Task
                        completedTask
                        =
                        await
                        Task.WhenAny (
                  tcs.Task ,
                  timeoutTask )
                            .ConfigureAwait (
                                false );

                    // The reply won: the timer is stopped and the text returned, or the
                    // cancellation or fault is rethrown.
                    if (
                        completedTask
                               ==
                               tcs.Task )
                    {
                        timeoutCts.Cancel ( );

                        return
                    await
                    tcs.Task
                   .ConfigureAwait (
                       false );
                    }

                    // The timer won, by expiry or by caller cancellation through the linked token.
                    // The entry is removed, so a late reply completes nothing, although it still
                    // raises the events. Cancellation is reported as OperationCanceledException;
                    // otherwise the TimeoutException names the key, for example RequestId=42.
                    RemovePendingRequest (
                        idKey );

                    cancellationToken
                        .ThrowIfCancellationRequested ( );

                    throw new TimeoutException (
                    "Timeout waiting for 360 union vip sdk "
                                  + "response. RequestId="
                  + idKey );
                }
            }
        }

        private static int InvokeRpc(
          string jsonRpc )
        {
            // Each send goes through the SDK thread host, so the readiness check, the native call
            // and the LastHResult update all happen inside InvokeRpcCore.
            return
                wpfStaHost.InvokeOnSdkThread (
          ( ) => InvokeRpcCore ( jsonRpc ) );
        }

        private static int
            InvokeRpcCore(
            string jsonRpc )
        {
            // Blank text is refused before the user-center object is read.
            if (
                string.IsNullOrWhiteSpace (
                    jsonRpc ) )
            {
                throw new ArgumentException (
                  "RPC content cannot be empty." ,
                  nameof (
                      jsonRpc ) );
            }

            // Throws unless the state is Ready, so nothing is sent during Initializing or after
            // Uninit.
            IUserCenter
                userCenter
                =
                GetUserCenter ( );

            /*
             * 官方Invoke接收const char*，直接传托管string可能触发
             * CLR字符串marshal断言，因此这里显式生成UTF-8 NUL结尾
             * 字符串。
             */
            byte[]
                jsonBytes
                =
                Encoding.UTF8
          .GetBytes ( jsonRpc + "\0" );
            // The unmanaged buffer is sized to the byte count including the added terminator, so
            // "{}" needs 3 bytes. It is filled by Marshal.Copy and freed in finally, so the
            // pointer is valid only for the duration of Invoke.
            IntPtr
                rpcPtr
                =
                Marshal.AllocHGlobal (
                    jsonBytes.Length );

            try
            {
                Marshal.Copy (
                    jsonBytes ,
                    0 ,
                    rpcPtr ,
                    jsonBytes.Length );

                int
                    invokeResult
                    =
                    userCenter
                              .Invoke (
                                  rpcPtr );

                // Stored before returning so InvokeRaw callers can read the HRESULT after a false
                // result.
                LastHResult
                    =
                    invokeResult;

                return
                    invokeResult;
            }
            finally
            {
                Marshal.FreeHGlobal (
                    rpcPtr );
            }
        }

        private static IUserCenter
            GetUserCenter ( )
        {
            // The state and the object are read together under the lock; the returned RCW is then
            // used after the lock is released.
            lock ( s_syncRoot )
            {
                if (
                    s_initializationState
                               !=
                               InitializationState.Ready
                    || s_userCenter
                               ==
                               null )
                {
                    throw new InvalidOperationException (
                  "360 union vip sdk initialization has "
                    + "not completed." );
                }

                return
                    s_userCenter;
            }
        }

        private static void
            EnsureLoadDll ( )
        {
            // The library is loaded only when the loader reports that it is not loaded.
            if (
                !Qh360SdkLoader.IsLoaded )
            {
                Qh360SdkLoader.LoadDll ( );
            }
        }

        private static long
            GetNextRequestId ( )
        {
            // Atomic, so concurrent senders never share an id; one counter serves both awaited and
            // fire-and-forget requests.
            return
                Interlocked.Increment ( ref s_requestId );
        }

        private static void
            OnInitializeComplete(
            int status )
        {
            TaskCompletionSource<int>
                initializationTcs
                = null;
            int
                initializationStatus
                =
                int.MinValue;

            lock ( s_syncRoot )
            {
                // A status that arrives when no attempt is Initializing, whether after Ready,
                // Failed, cleanup or Uninit, is ignored and leaves LastInitializeStatus unchanged.
                if (
                    s_initializationState
                               !=
                               InitializationState.Initializing )
                {
                    return;
                }

                // Both status fields are written. The attempt completes now only if Initialize has
                // already returned S_OK; otherwise InitCore completes it after Initialize returns.
                LastInitializeStatus
                    =
                    status;
                s_initializeCallbackStatus
                    =
                    status;

                TryCompleteInitializationNoLock (
                    out initializationTcs ,
                    out initializationStatus );
            }

            // Completes the task and raises InitializationCompleted after the lock is released, on
            // the thread that delivered the callback.
            PublishInitializationCompletion (
                initializationTcs ,
                initializationStatus );
        }

        private static bool
            TryCompleteInitializationNoLock(
            out TaskCompletionSource<int>
                initializationTcs ,
            out int initializationStatus )
        {
            // The outputs default to null and int.MinValue, so callers can pass them to
            // PublishInitializationCompletion without checking the return value.
            initializationTcs = null;
            initializationStatus = int.MinValue;

            // Completion needs all three: the state is still Initializing, Initialize was
            // accepted, and a callback status is present. For example, status 0 arriving during
            // Initialize is stored but returns false here; when InitCore then sets the accepted
            // flag, the second call finds all three and moves to Ready.
            if (
                s_initializationState
                           !=
                           InitializationState.Initializing
                || !s_initializeCallAccepted
                || !s_initializeCallbackStatus
                                       .HasValue )
            {
                return false;
            }

            initializationStatus
                =
                s_initializeCallbackStatus
                        .Value;
            initializationTcs
                =
                s_initializationTcs;

            // The sign decides the outcome. A status of 0 or any positive value becomes Ready; a
            // negative one becomes Failed and clears IsInit, while s_userCenter stays stored until
            // Uninit.
            if (
                initializationStatus >= 0 )
            {
                s_initializationState
                    =
                    InitializationState.Ready;
            }
            else
            {
                s_initializationState
                    =
                    InitializationState.Failed;
                IsInit
                    =
                    false;
            }

            // Returning true hands the caller the task and status to publish; the state change is
            // already done under the caller's lock.
            return true;
        }

        private static void
            PublishInitializationCompletion(
            TaskCompletionSource<int>
                initializationTcs ,
            int initializationStatus )
        {
            if (
                initializationTcs == null )
            {
                return;
            }

            // TrySetResult leaves a task already faulted by cleanup or Uninit as it is. The event
            // is raised either way and carries the status, even a negative one.
            initializationTcs
                       .TrySetResult (
                           initializationStatus );

            RaiseEvent (
            InitializationCompleted ,
            new InitializationCompletedEventArgs
            {
                Status
                      =
                      initializationStatus
            } );
        }

        private static void OnSdkInvoke(
          IntPtr lpcszRPC )
        {
            // The pointer is read as zero-terminated UTF-8 and copied into a managed string first.
            // Empty or whitespace-only text is dropped without raising any event.
            string
                rpcJson
                =
                PtrToUtf8String (
                    lpcszRPC );

            if (
                string.IsNullOrWhiteSpace (
                    rpcJson ) )
            {
                return;
            }

            Qh360UnionVipRpcMessage
                message
                = null;

            // Parsing and reply matching sit inside a catch-all because this runs as the SDK's
            // callback. A malformed message leaves message null, so only RpcReceived is raised for
            // it.
            try
            {
                message
                    =
                    ParseMessage (
                        rpcJson );

                CompletePendingRequest (
                    message ,
                    rpcJson );
            }
            catch
            {
                // RPC事件异常不能向SDK回调线程继续抛出
            }

            // RpcReceived always gets the raw text, parsed or not. MessageReceived and then the
            // notification events follow, in that order, only for parsed messages. A waiting
            // request is completed before any of these events runs.
            RaiseEvent (
                RpcReceived ,
                rpcJson );

            if (
                message == null )
            {
                return;
            }

            RaiseEvent (
                MessageReceived ,
                message );

            HandleNotification (
                message );
        }

        private static
            Qh360UnionVipRpcMessage
            ParseMessage(
            string rpc )
        {
            // JObject.Parse requires a JSON object at the top level, and anything else throws into
            // the catch in OnSdkInvoke. RawJson keeps the exact text that was received.
            Qh360UnionVipRpcMessage
                message
                =
                JObject
                    .Parse (
                        rpc )
                    .ToObject<
              Qh360UnionVipRpcMessage> ( );

            message.RawJson
                =
                rpc;

            return
                message;
        }

        private static void
            CompletePendingRequest(
            Qh360UnionVipRpcMessage
                message ,
            string rpc )
        {
            // A message without an id cannot match a pending request, so it is skipped here.
            if (
                message == null
                || message.Id == null )
            {
                return;
            }

            string
                idKey
                =
                GetIdKey (
                    message.Id );

            TaskCompletionSource<string>
                tcs
                = null;

            // Lookup and removal happen in one locked step, so a reply reaches at most one waiter,
            // and a duplicate or late reply finds no entry. The task is completed after the lock
            // is released, with the full raw text.
            lock ( s_syncRoot )
            {
                if (
                    s_pendingRequests
                        .TryGetValue (
                            idKey ,
                            out tcs ) )
                {
                    s_pendingRequests
                        .Remove (
                            idKey );
                }
            }

            tcs?.TrySetResult (
                rpc );
        }

        private static void
            RemovePendingRequest(
            string idKey )
        {
            lock ( s_syncRoot )
            {
                s_pendingRequests
                    .Remove (
                        idKey );
            }
        }

        private static string
            GetIdKey(
            object id )
        {
            // The id becomes text using the invariant culture, so the long 42 and a reply id read
            // as 42 both give "42" whatever the machine's culture.
            return
                Convert.ToString (
              id ,
              CultureInfo
                .InvariantCulture );
        }

        private static void
            HandleNotification(
            Qh360UnionVipRpcMessage
                message )
        {
            // Only messages flagged as notifications raise the specific events; every message has
            // already been reported through MessageReceived.
            if (
                !message
                    .IsNotification )
            {
                return;
            }

            // Names are matched exactly, and an unknown notification raises no specific event.
            switch (
                message.Method )
            {
                case
                    NotificationUserLoginMethod:
                    SetLoginStatus (
                        true ,
                        message );

                    break;

                case
                    NotificationUserLogoutMethod:
                    SetLoginStatus (
                        false ,
                        message );

                    break;

                case
                    NotificationUserInfoUpdateMethod:
                    RaiseEvent (
                        UserInfoUpdated ,
                        message );

                    break;

                // Both function-availability notification names raise the same event.
                case
                    NotificationFunctionAvailabilityMethod:
                case
                    NotificationFunctionAvailableMethod:
                    RaiseEvent (
                        FunctionAvailabilityReady ,
                        message );

                    break;

                case
                    NotificationPayResultMethod:
                    RaiseEvent (
                        PayResultReceived ,
                        message );

                    break;
            }
        }

        private static void
            SetLoginStatus(
            bool isLoggedIn ,
            Qh360UnionVipRpcMessage
                message )
        {
            // The flag is updated before the event so handlers read the new value. It is written
            // here without s_syncRoot and is also cleared by Uninit and failed-init cleanup.
            IsLoggedIn
                =
                isLoggedIn;

            RaiseEvent (
                LoginStatusChanged ,
                new LoginStatusChangedEventArgs
                {
                    IsLoggedIn
                                = isLoggedIn ,
                    Method
                                =
                                message.Method ,
                    Message
                                = message
                } );
        }

        private static string
            PtrToUtf8String(
            IntPtr ptr )
        {
            // A null pointer and an empty string both give string.Empty.
            if (
                ptr == IntPtr.Zero )
            {
                return string.Empty;
            }

            int
                length
                = 0;

            // Scans byte by byte up to the first zero, so two non-zero bytes followed by a zero
            // give length 2. Only those bytes are copied and decoded as UTF-8, which needs a
            // zero-terminated buffer.
            while (
                Marshal
                .ReadByte (
                    ptr ,
                    length )
                    != 0 )
            {
                length++;
            }

            if ( length == 0 )
            {
                return string.Empty;
            }

            byte[]
                buffer
                =
                new byte[length];
            Marshal.Copy (
                ptr ,
                buffer ,
                0 ,
                length );

            return
                Encoding.UTF8
                    .GetString (
                        buffer );
        }

        private static string
            GetDefaultIconPath ( )
        {
            try
            {
                // The running process's main module path is used first; any exception while
                // reading it falls through to the assembly paths.
                ProcessModule
                    mainModule
                    =
                    Process.GetCurrentProcess ( )
                        .MainModule;

                if (
                    !string.IsNullOrEmpty (
                    mainModule?.FileName ) )
                {
                    return
                        mainModule.FileName;
                }
            }
            catch
            {
                // 继续使用entry assembly兜底
            }

            // The entry assembly may be null or have an empty Location, and then the assembly
            // containing this code is used last.
            string
                entryAssemblyPath
                =
                Assembly.GetEntryAssembly ( )
                    ?.Location;

            if (
                !string.IsNullOrEmpty (
                    entryAssemblyPath ) )
            {
                return
                    entryAssemblyPath;
            }

            return
                Assembly.GetExecutingAssembly ( )
                        .Location;
        }

        /// <summary>
        /// 清理初始化失败的状态
        /// </summary>
        /// <param name="initializationException"></param>
        private static void
            CleanupAfterFailedInit(
            Exception
                initializationException )
        {
            TaskCompletionSource<int>
                initializationTcs;

            // Same reset as UninitCore, but used when an attempt fails partway: the state returns
            // to NotStarted, so unlike a failed callback status a later Init can try again.
            lock ( s_syncRoot )
            {
                initializationTcs
                    =
                    s_initializationTcs;
                s_callback
                    =
                    null;
                s_userCenter
                    =
                    null;
                s_initializationTcs
                    =
                    null;
                s_initializationState
                    =
                    InitializationState
                        .NotStarted;
                s_initializeCallAccepted
                    =
                    false;
                s_initializeCallbackStatus
                    =
                    null;
                IsInit
                    =
                    false;
                IsLoggedIn
                    =
                    false;
                s_pendingRequests.Clear ( );
            }

            // Init waiters receive the given exception; null falls back to a generic
            // InvalidOperationException.
            initializationTcs
                       ?.TrySetException (
                           initializationException
                     ?? new InvalidOperationException (
                   "360 union vip sdk initialization failed." ) );

            // SDK360_UnInitEx is called whenever the library is loaded, including after
            // SDK360_InitEx itself failed. Its exceptions are swallowed, so FreeDll still runs.
            if (
                Qh360SdkLoader
                    .IsLoaded )
            {
                try
                {
                    Qh360SdkLoader
                                .GetDelegate<
                      Qh360SdkLoader
                          .SDK360_UnInitEx > ( )
                                .Invoke ( );
                }
                catch
                {
                    // 忽略回滚过程中的二次异常
                }

                Qh360SdkLoader.FreeDll ( );
            }
        }

        private static void
            ReleaseUserCenter(
            IUserCenter userCenter )
        {
            if (
                userCenter == null )
            {
                return;
            }

            try
            {
                // FinalReleaseComObject drops every reference this RCW holds, so the object must
                // not be used afterwards; exceptions are swallowed.
                Marshal.FinalReleaseComObject (
                    userCenter );
            }
            catch
            {
                // SDK可能已经接管并释放COM对象
            }
        }

        private static void RaiseEvent<TEventArgs>(
          EventHandler<TEventArgs>
              handler , TEventArgs args )
        {
            try
            {
                // Handlers are called with a null sender. An exception from one handler is
                // swallowed, but it stops the remaining handlers of that event.
                handler
                    ?.Invoke (
                        null ,
                        args );
            }
            catch
            {
                // 外部事件回调异常不能传回SDK线程
            }
        }

        /// <summary>
        /// Values change only under s_syncRoot, following the transitions described on
        /// s_initializationState.
        /// </summary>
        private enum InitializationState
        {
            NotStarted = 0,
            Initializing = 1,
            Ready = 2,
            Failed = 3,
        }
    }
}

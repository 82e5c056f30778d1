/*
 * Exposes the native SDK exports as plain static methods. Each method first makes sure the library
 * is loaded, choosing the build that matches the process bitness on first use. It then fetches the
 * export as a delegate and forwards its arguments. Methods that return a handle pair with
 * SDK360_GetBody to reach the reply text, which the model classes parse through
 * Qh360SdkResponse.CopyFromIntPtrResponse, and with SDK360_CloseHandle to release the handle.
 */
namespace Torlavex.Qh360Sdk
{
    using Torlavex.Qh360Sdk.Native;

    /// <summary>
    /// 360 SDK 包装.
    /// </summary>
    public static class Qh360SdkWrapper
    {
        /// <summary>
        /// Loads on first use: only the first wrapper call pays the LoadLibrary cost, and later
        /// calls just check the handle. After FreeDll, the next call loads the library again.
        /// </summary>
        private static void EnsureLoaded()
        {
            if (!Qh360SdkLoader.IsLoaded)
            {
                Qh360SdkLoader.LoadDll();
            }
        }

        #region native dll funcs

        /// <summary>
        /// 用于申请授权，成功与否在回调中通知.
        /// </summary>
        /// <param name="pEnvInfo">应用运行环境信息.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        public static int SDK360_Init(EnvInfo pEnvInfo)
        {
            EnsureLoaded();
            // Looked up anew on every call. This keeps the wrapper working after FreeDll and a
            // reload, at the cost of one GetProcAddress per call.
            var init = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_Init>();
            // pEnvInfo is a by-value copy, so the ref hands the native side that copy. Anything
            // the SDK writes into it never reaches the caller's struct.
            return init(ref pEnvInfo);
        }

        /// <summary>
        /// 应用反注册调用.
        /// </summary>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        public static int SDK360_UnInit()
        {
            EnsureLoaded();
            var unInit = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_UnInit>();
            return unInit();
        }

        /// <summary>
        /// 支付.
        /// </summary>
        /// <param name="fpOrderRequest">传入的支付参数结构体.</param>
        /// <param name="fpOrderResponse">传出指针，由用户分配结构体，该函数填充相应参数.</param>
        /// <param name="fnPayStatusCallBack">传入的异步回调函数，用于反馈支付状态信息.</param>
        /// <returns>函数执行结果，如果返回值大于0，则该返回值代表支付唯一标志.</returns>
        /// <remarks>fpOrderResponse是一个传出参数，sdk调用该函数后，填充fpOrderResponse中的相应参数.</remarks>
        public static uint SDK360_Pay(OderRequest fpOrderRequest, ref OderResponse fpOrderResponse, SDK360_PAYSTATUS_CALLBACK fnPayStatusCallBack)
        {
            EnsureLoaded();
            var pay = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_Pay>();
            // The request is a local copy, but fpOrderResponse stays ref all the way to the
            // export, so fields the SDK fills come back to the caller's struct. Build that struct
            // with Qh360SdkOrderResponse.ToOderResponse so dwSize is set, and read it back with
            // CopyFromOderResponse.
            return pay(ref fpOrderRequest, ref fpOrderResponse, fnPayStatusCallBack);
        }

        /// <summary>
        /// 异步支付加载多个二维码，适用商城收银台类场景.
        /// </summary>
        /// <param name="fpOrderRequest">传入的支付参数结构体.</param>
        /// <param name="fnOrderResultCallback">获取生成二维码结果回调函数.</param>
        /// <param name="fnPayStatusCallback">异步支付过程回调支付结果函数.</param>
        /// <returns>返回的ticket，后续查询支付结果时需要传入这个句柄.</returns>
        /// <remarks>
        /// //传入的fpOrderRequest以及函数回调所传出的lpData参数的内存都在sdk内常驻一直不释放，因此要尽量避免重复频繁加载.
        /// //传入的fpOrderRequest(包含数组)，不可使用C#的stackalloc申请栈堆内存，并在该函数return后仍依赖该内存.
        /// //fnCallBack采用stdcall方式，暂时只有个code=0.
        /// </remarks>
        public static uint SDK360_AsyncPay(OderRequest fpOrderRequest, SDK360_ORDERRESULT_CALLBACK fnOrderResultCallback, SDK360_PAYSTATUS_CALLBACK fnPayStatusCallback)
        {
            EnsureLoaded();
            var asyncPay = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_AsyncPay>();
            // Both callbacks go to the SDK as delegates. The caller must keep them referenced
            // until the SDK stops calling back, because the returned ticket only identifies the
            // payment and holds no reference to them.
            return asyncPay(ref fpOrderRequest, fnOrderResultCallback, fnPayStatusCallback);
        }

        /// <summary>
        /// 取消支付.
        /// </summary>
        /// <param name="dwTicket">取消支付ticket.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        /// <remarks>
        /// 获取到dwTicket后，取消功能指即便在后续也不会显示支付界面及支付结果. <br/>
        /// 目前实际并未实现(注意：功能尚未实现). <br/>
        /// </remarks>
        public static int SDK360_CancelPay(uint dwTicket)
        {
            EnsureLoaded();
            var cancelPay = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_CancelPay>();
            // Passes the ticket unchanged to the export.
            return cancelPay(dwTicket);
        }

        /// <summary>
        /// 获取信息
        /// </summary>
        /// <param name="handle">句柄.</param>
        /// <returns>json.</returns>
        public static nint SDK360_GetBody(nint handle)
        {
            EnsureLoaded();
            var getBody = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GetBody>();
            // Qh360SdkResponse.CopyFromIntPtrResponse reads the returned pointer as a
            // null-terminated UTF-16 string. A zero pointer leaves the response object unchanged.
            return getBody(handle);
        }

        /// <summary>
        /// 获取操作码.
        /// </summary>
        /// <param name="handle">句柄.</param>
        /// <returns>所有错误代码统一为负.</returns>
        public static int SDK360_GetErrno(nint handle)
        {
            EnsureLoaded();
            var getErrno = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GetErrno>();
            // Reads from the same handle as SDK360_GetBody, so call it while the handle is still
            // open, before SDK360_CloseHandle.
            return getErrno(handle);
        }

        /// <summary>
        /// 获取错误信息.
        /// </summary>
        /// <param name="handle">句柄.</param>
        /// <returns>错误信息.</returns>
        public static string SDK360_GetErrorMsg(nint handle)
        {
            return string.Empty;
        }

        /// <summary>
        /// 关闭句柄.
        /// </summary>
        /// <param name="handle">句柄.</param>
        public static void SDK360_CloseHandle(nint handle)
        {
            EnsureLoaded();
            var closeHandle = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_CloseHandle>();
            closeHandle(handle);
        }

        /// <summary>
        /// 获取任务列表.
        /// </summary>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务信息 需要 <see cref="SDK360_CloseHandle"/> 释放句柄.</returns>
        public static nint SDK360_GetTaskList(int iSecondTimeOut = 60)
        {
            EnsureLoaded();
            var getTaskList = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GetTaskList>();
            // The 60-second default applies only when the caller leaves out the argument. The
            // value is not checked, so 0 or a negative number reaches the SDK as given.
            return getTaskList(iSecondTimeOut);
        }

        /// <summary>
        /// 用于生成任务订单.
        /// </summary>
        /// <param name="lpcwTaskId">任务ID.</param>
        /// <param name="lpcwFactoryOrderId">唯一订单号.</param>
        /// <param name="lpcwUserId">在应用中标识用户的唯一ID.</param>
        /// <param name="lpcwProductId">商品ID.</param>
        /// <param name="lpcwProductDescription">商品名称.</param>
        /// <param name="lpcwExt">扩展信息字段 应用自定义.</param>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务订单信息 需要 <see cref="SDK360_CloseHandle(nint)"/> 释放句柄.</returns>
        public static nint SDK360_GenTaskOrder(string lpcwTaskId, string lpcwFactoryOrderId, string lpcwUserId, string lpcwProductId, string lpcwProductDescription, string lpcwExt, int iSecondTimeOut)
        {
            EnsureLoaded();
            var genTaskOrder = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GenTaskOrder>();
            // Strings marshal as UTF-16 because the delegate declares CharSet.Unicode. A null
            // string reaches the SDK as a null pointer, while the task-order model's Ext default
            // sends an empty wide string.
            return genTaskOrder(lpcwTaskId, lpcwFactoryOrderId, lpcwUserId, lpcwProductId, lpcwProductDescription, lpcwExt, iSecondTimeOut);
        }

        /// <summary>
        /// 获取支付状态.
        /// </summary>
        /// <param name="i64TaskOrderId">任务订单ID.</param>
        /// <param name="lpcwExt">订单号.</param>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>获取任务订单信息 需要 <see cref="SDK360_CloseHandle(nint)"/> 释放句柄.</returns>
        public static nint SDK360_GetTaskOrderStatus(long i64TaskOrderId, string lpcwExt, int iSecondTimeOut)
        {
            EnsureLoaded();
            var getTaskOrderStatus = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GetTaskOrderStatus>();
            // i64TaskOrderId is 64-bit, the same type as the long OrderId in a SDK360_GenTaskOrder
            // reply, so that value can be passed on without conversion.
            return getTaskOrderStatus(i64TaskOrderId, lpcwExt, iSecondTimeOut);
        }

        /// <summary>
        /// 获取任务中心的任务列表.
        /// </summary>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务信息 需要 <see cref="SDK360_CloseHandle(nint)"/> 释放句柄.</returns>
        public static nint SDK360_GetTaskCenterList(int iSecondTimeOut = 60)
        {
            EnsureLoaded();
            var getTaskCenterList = Qh360SdkLoader.GetDelegate<Qh360SdkLoader.SDK360_GetTaskCenterList>();
            // Same timeout handling as SDK360_GetTaskList. Parse the body with
            // Qh360SdkTaskCenterListResponse.
            return getTaskCenterList(iSecondTimeOut);
        }
        #endregion native dll funcs
    }
}

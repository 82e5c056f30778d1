/*
 * Finds the native SDK library that matches the process bitness in a folder beside this assembly,
 * loads it into one loader shared by the whole process, and turns its exports into delegates the
 * code can call. The nested delegate types give each export's signature and calling convention.
 * GetDelegate looks up the export whose name equals the delegate type's name, so the library must
 * be loaded before any lookup. Callers use either LoadDll, which picks the build by bitness, or
 * one of the loaders that name the build.
 */
namespace Torlavex.Qh360Sdk.Native
{
    using System;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Each nested delegate's type name is also the export name passed to GetProcAddress. Renaming
    /// one, for example SDK360_Pay, therefore compiles fine but fails at call time with
    /// EntryPointNotFoundException. The StdCall attribute must match the export's calling
    /// convention, and CharSet.Unicode makes string parameters marshal as null-terminated UTF-16. A
    /// delegate handed to the SDK as a callback must stay referenced by the caller for as long as
    /// the SDK may call it, because its native thunk lives only while the delegate is reachable.
    /// </summary>
    internal static class Qh360SdkLoader
    {
        #region native dll


        /// <summary>异步支付加载多个二维码，适用商城收银台类场景.</summary>
        /// <param name="fpOrderRequest">传入的支付参数结构体.</param>
        /// <param name="fnOrderResultCallback">获取生成二维码结果回调函数.</param>
        /// <param name="fnPayStatusCallback">异步支付过程回调支付结果函数.</param>
        /// <returns>返回的ticket，后续查询支付结果时需要传入这个句柄.</returns>
        /// <remarks>
        /// //传入的fpOrderRequest以及函数回调所传出的lpData参数的内存都在sdk内常驻一直不释放，因此要尽量避免重复频繁加载.
        /// //传入的fpOrderRequest(包含数组)，不可使用C#的stackalloc申请栈堆内存，并在该函数return后仍依赖该内存.
        /// //fnCallBack采用stdcall方式，暂时只有个code=0.
        /// </remarks>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint SDK360_AsyncPay(ref OderRequest fpOrderRequest, SDK360_ORDERRESULT_CALLBACK fnOrderResultCallback, SDK360_PAYSTATUS_CALLBACK fnPayStatusCallback);

        /// <summary>取消支付.</summary>
        /// <param name="dwTicket">取消支付ticket.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        /// <remarks>
        /// 获取到dwTicket后，取消功能指即便在后续也不会显示支付界面及支付结果. <br/>
        /// 目前实际并未实现(注意：功能尚未实现). <br/>
        /// </remarks>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SDK360_CancelPay(uint dwTicket);

        /// <summary>关闭句柄.</summary>
        /// <param name="handle">句柄.</param>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SDK360_CloseHandle(nint handle);

        /// <summary>.</summary>
        /// <param name="pvoid">传入的回调的结构指针.</param>
        /// <returns>会话句柄.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate nint SDK360_CreateUserCenterInterface(nint pvoid);

        /// <summary>用于生成任务订单 需获取授权.</summary>
        /// <param name="lpcwTaskId">任务ID.</param>
        /// <param name="lpcwFactoryOrderId">唯一订单号.</param>
        /// <param name="lpcwUserId">在应用中标识用户的唯一ID.</param>
        /// <param name="lpcwProductId">商品ID.</param>
        /// <param name="lpcwProductDescription">商品名称.</param>
        /// <param name="lpcwExt">扩展信息字段 应用自定义.</param>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务订单信息 需要 SDK360_CloseHandle 释放句柄.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate nint SDK360_GenTaskOrder(string lpcwTaskId, string lpcwFactoryOrderId, string lpcwUserId, string lpcwProductId, string lpcwProductDescription, string lpcwExt, int iSecondTimeOut);

        /// <summary>获取信息.</summary>
        /// <param name="handle">句柄.</param>
        /// <returns>json.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate nint SDK360_GetBody(nint handle);

        /// <summary>获取操作码.</summary>
        /// <param name="handle">句柄.</param>
        /// <returns>所有错误代码统一为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SDK360_GetErrno(nint handle);

        /// <summary>获取错误信息.</summary>
        /// <param name="handle">句柄.</param>
        /// <returns>错误信息（SDK 持有的 UTF-16 文本指针，不可释放）.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate nint SDK360_GetErrorMsg(nint handle);

        /// <summary>获得任务中心的任务列表.</summary>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务信息 需要 SDK360_CloseHandle 释放句柄.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate nint SDK360_GetTaskCenterList(int iSecondTimeOut);

        /// <summary>获取任务列表 需获取授权.</summary>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务信息 需要 SDK360_CloseHandle 释放句柄.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate nint SDK360_GetTaskList(int iSecondTimeOut);

        /// <summary>获取支付状态 需获取授权.</summary>
        /// <param name="i64TaskOrderId">任务订单ID.</param>
        /// <param name="lpcwExt">订单号.</param>
        /// <param name="iSecondTimeOut">超时时间,单位秒.</param>
        /// <returns>返回任务订单信息 需要 SDK360_CloseHandle 释放句柄.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate nint SDK360_GetTaskOrderStatus(long i64TaskOrderId, string lpcwExt, int iSecondTimeOut);

        /// <summary>用于申请授权，成功与否在回调中通知.</summary>
        /// <param name="pEnvInfo">应用运行环境信息.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SDK360_Init(ref EnvInfo pEnvInfo);

        /// <summary>用于管理中心申请小号权限.</summary>
        /// <param name="appid">管理中心分配的appid.</param>
        /// <param name="qid">小号id.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int SDK360_InitEx([MarshalAs(UnmanagedType.LPWStr)] string appid, ulong qid);

        /// <summary>应用卸载反注册调用.</summary>
        /// <param name="lpcwAppId">应用ID.</param>
        /// <param name="u64Qid">小号QID.</param>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate int SDK360_OnAppUninstall(string lpcwAppId, ulong u64Qid);

        /// <summary>支付.</summary>
        /// <param name="fpOrderRequest">传入的支付参数结构体.</param>
        /// <param name="fpOrderResponse">传出指针，由用户分配结构体，该函数填充相应参数.</param>
        /// <param name="fnPayStatusCallBack">传入的异步回调函数，用于反馈支付状态信息.</param>
        /// <returns>函数执行结果，如果返回值大于0，则该返回值代表支付唯一标志.</returns>
        /// <remarks>fpOrderResponse是一个传出参数，sdk调用该函数后，填充fpOrderResponse中的相应参数.</remarks>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint SDK360_Pay(ref OderRequest fpOrderRequest, ref OderResponse fpOrderResponse, SDK360_PAYSTATUS_CALLBACK fnPayStatusCallBack);

        /// <summary>应用反注册调用.</summary>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SDK360_UnInit();

        /// <summary>应用反注册调用.</summary>
        /// <returns>函数执行结果，返回值等于0表示成功，否则返回值为负.</returns>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int SDK360_UnInitEx();
        #endregion native dll
        
        /// <summary>
        /// One loader for every caller in the process. Its module handle is the only state here, so
        /// IsLoaded, LoadDll, FreeDll and GetDelegate all act on the same library.
        /// </summary>
        private static readonly NativeDllLoader s_r_dll_loader = new NativeDllLoader();

        /// <summary>
        /// True once LoadLibrary has returned a non-zero module handle, and false again after
        /// FreeDll clears it.
        /// </summary>
        public static bool IsLoaded => s_r_dll_loader.IsLoaded;

        public static void LoadDll()
        {
            // Is64BitProcess describes the running process, not the OS. A 32-bit process on 64-bit
            // Windows still takes the x86 branch, because a process can only load a library of its
            // own bitness.
            if (Environment.Is64BitProcess)
            {
                LoadX64Dll();
            }
            else
            {
                LoadX86Dll();
            }
        }

        public static void LoadX64Dll()
        {
            // The directory comes from the executing assembly's location, not from the working
            // directory, so the SDK folder must ship beside this assembly. For an assembly in
            // <dir>, the path is <dir>\Qh360Sdk\x64\360Lysdk64.dll.
            var asm_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LoadDll(Path.Combine(asm_path, "Qh360Sdk", "x64", "360Lysdk64.dll"));
        }

        public static void LoadX86Dll()
        {
            // Same lookup as the x64 loader, but in the x86 subfolder:
            // <dir>\Qh360Sdk\x86\360Lysdk.dll.
            var asm_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            LoadDll(Path.Combine(asm_path, "Qh360Sdk", "x86", "360Lysdk.dll"));
        }

        /// <summary>
        /// Accepts any path, so a caller can load a copy from another folder. A failed load throws
        /// DllNotFoundException from the loader.
        /// </summary>
        public static void LoadDll(string path)
        {
            s_r_dll_loader.LoadDll(path);
        }

        /// <summary>
        /// After this call, any delegate obtained earlier points into an unloaded module and must
        /// not be called. The next wrapper call loads the library again through its EnsureLoaded
        /// check.
        /// </summary>
        public static void FreeDll()
        {
            s_r_dll_loader.FreeDll();
        }

        /// <summary>
        /// Every call runs a fresh GetProcAddress and builds a new marshalling delegate. It throws
        /// InvalidOperationException when nothing is loaded and EntryPointNotFoundException when
        /// the export is absent.
        /// </summary>
        public static T GetDelegate<T>()
            where T : Delegate
        {
            return s_r_dll_loader.GetDelegate<T>();
        }
    }
}

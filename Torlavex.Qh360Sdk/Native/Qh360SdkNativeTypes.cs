/*
 * Native structs and callback signatures of the 360 SDK exports, in the layout the Models/
 * conversions fill: sequential, strings as null-terminated UTF-16 pointers.
 */
namespace Torlavex.Qh360Sdk.Native
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// 应用运行环境信息.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EnvInfo
    {
        public uint dwSize;
        public string wszAppId;
        public ulong u64Qid;
    }

    /// <summary>
    /// 支付参数.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OderRequest
    {
        public uint dwSize;
        public string wszOrderId;
        public uint dwAmount;
        public long tOrderCreateTime;
        public string wszUserId;
        public string wszProductId;
        public string wszProductDescription;
        public uint dwDeductionOnOff;
        public uint dwDeductionType;
        public uint dwDeductionPeriod;
        public uint dwDeductionAmount;
        public string wszFirstDeductionTime;
    }

    /// <summary>
    /// 支付结果，由SDK填充.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OderResponse
    {
        public uint dwSize;
        public uint dwTicket;
        public uint nErrno;
        public string wszMsg;
        public string wszQrCode;
        public uint dwAmount;
        public long tExpireTime;
        public uint dwLive;
        public string wszTraceId;
    }

    /// <summary>
    /// 支付状态回调.
    /// </summary>
    /// <param name="dwTicket">支付唯一ID.</param>
    /// <param name="dwPayStatus">支付状态 <see cref="Sdk360PayStatus"/>.</param>
    /// <param name="dwPayChannel">支付方式 <see cref="Sdk360PayChannel"/>.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SDK360_PAYSTATUS_CALLBACK(uint dwTicket, uint dwPayStatus, uint dwPayChannel);

    /// <summary>
    /// 异步支付生成二维码结果回调.
    /// </summary>
    /// <param name="dwTicket">支付唯一ID.</param>
    /// <param name="nCode">结果码，暂时只有0.</param>
    /// <param name="lpData">SDK常驻的结果数据.</param>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    public delegate void SDK360_ORDERRESULT_CALLBACK(uint dwTicket, int nCode, nint lpData);
}

/*
 * Managed copy of the OderResponse struct that SDK360_Pay fills. ToOderResponse builds a struct
 * with dwSize set, to be passed by ref. CopyFromOderResponse reads back the filled ticket, error
 * code, message, QR code text, amount, expiry, live flag and trace id.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// 订单相应.
    /// </summary>
    public class Qh360SdkOrderResponse
    {
        /// <summary>
        /// 支付唯一ID.
        /// </summary>
        public uint Ticket
        {
            get; set;
        }

        /// <summary>
        /// 该次支付成功与否的错误码，如果生成二维码成功，则返回该值为0.
        /// </summary>
        public uint Errno
        {
            get; set;
        }

        /// <summary>
        /// 错误码对应的错误提示信息.
        /// </summary>
        public string Msg
        {
            get; set;
        }

        /// <summary>
        /// 二维码.
        /// </summary>
        public string Qrcode
        {
            // Holds the QR code content as text, as the SDK returns it; making an image from it is
            // up to the caller.
            get; set;
        }

        /// <summary>
        /// 交易金额.
        /// </summary>
        public uint Amount
        {
            get; set;
        }

        /// <summary>
        /// 二维码失效时间 unix时间戳.
        /// </summary>
        public long ExpireTime
        {
            get; set;
        }

        /// <summary>
        /// sdk生成的判断ticket存活的值，如果为0，则表示此ticket在SDK中不存在，上层应用可认为该ticket的二维码已经过期或者被用户支付，不可用.
        /// </summary>
        public uint Live
        {
            get; set;
        }

        /// <summary>
        /// 服务端分配的交易号 TraceId.
        /// </summary>
        public string TraceId
        {
            get; set;
        }


        /// <summary>
        /// Copies every field one to one with no conversion; dwSize is not kept.
        /// </summary>
        internal void CopyFromOderResponse(Torlavex.Qh360Sdk.Native.OderResponse oderResponse)
        {
            Amount = oderResponse.dwAmount;
            Live = oderResponse.dwLive;
            Ticket = oderResponse.dwTicket;
            Errno = oderResponse.nErrno;
            ExpireTime = oderResponse.tExpireTime;
            Msg = oderResponse.wszMsg;
            Qrcode = oderResponse.wszQrCode;
            TraceId = oderResponse.wszTraceId;
        }

        /// <summary>
        /// On a new instance this gives zero numbers and null strings, with only dwSize set.
        /// </summary>
        internal Torlavex.Qh360Sdk.Native.OderResponse ToOderResponse()
        {
            return new Torlavex.Qh360Sdk.Native.OderResponse()
            {
                dwSize = (uint)Marshal.SizeOf(typeof(Torlavex.Qh360Sdk.Native.OderResponse)),
                dwAmount = Amount,
                dwLive= Live,
                dwTicket=Ticket,
                nErrno=Errno,
                tExpireTime= ExpireTime,
                wszMsg=Msg,
                wszQrCode=Qrcode,
                wszTraceId=TraceId,
            };
        }


    }
}

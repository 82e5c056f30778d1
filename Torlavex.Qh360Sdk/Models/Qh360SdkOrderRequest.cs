/*
 * Managed form of the OderRequest struct passed to SDK360_Pay and SDK360_AsyncPay. ToOderRequest
 * builds the native struct, turning the boolean and the enum into the unsigned fields the SDK
 * takes. CopyFromOderRequest maps such a struct back into the properties.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Runtime.InteropServices;
    using Torlavex.Qh360Sdk.Native;

    /// <summary>
    /// 订单请求.
    /// </summary>
    public class Qh360SdkOrderRequest
    {
        /// <summary>
        /// 唯一订单号 应用自定义.
        /// </summary>
        /// <remarks>
        /// 注：1. 不设置弹窗支付页面，也无法完成（据说是这样，未经测试）.<br/>
        /// 2. 一旦此字段为空字符串时，弹窗支付界面无焦点执行，因此导致回调所获得的支付结果为 "等待用户支付结果..." .<br/>
        /// 3. 微信App支付也需要设置此项（二维码扫码支付可以为空）.
        /// </remarks>
        public string OrderId
        {
            // Goes to wszOrderId unchanged; with no default, an unset OrderId is null.
            get; set;
        }

        /// <summary>
        /// 金额，单位为分.
        /// </summary>
        public uint Amount
        { get; set; }

        /// <summary>
        /// 商品创建时间 unix时间戳.
        /// </summary>
        public long OrderCreateTime
        { get; set; }

        /// <summary>
        /// 在应用中标识用户的唯一ID.
        /// </summary>
        public string UserId
        { get; set; }

        /// <summary>
        /// 商品ID.
        /// </summary>
        public string ProductId
        { get; set; }

        /// <summary>
        /// 商品名称.
        /// </summary>
        public string ProductDescription
        { get; set; }

        /// <summary>
        /// 是否扣费.
        /// </summary>
        public bool DeductionOnOff
        { get; set; }

        /// <summary>
        /// 扣费类型.
        /// </summary>
        public Qh360DeductionType DeductionType
        { get; set; }

        /// <summary>
        /// 扣费周期.
        /// </summary>
        public uint DeductionPeriod
        { get; set; }

        /// <summary>
        /// 扣费金额.
        /// </summary>
        public uint DeductionAmount
        { get; set; }

        /// <summary>
        /// 首次扣费时间.
        /// </summary>
        public string? FirstDeductionTime
        { get; set; }

        /// <summary>
        /// Copies strings and numbers as they are, so a struct built by ToOderRequest maps back to
        /// the same property values.
        /// </summary>
        internal void CopyFromOderRequest(Torlavex.Qh360Sdk.Native.OderRequest oderRequest)
        {
            Amount = oderRequest.dwAmount;
            OrderCreateTime = oderRequest.tOrderCreateTime;
            OrderId = oderRequest.wszOrderId;
            ProductDescription = oderRequest.wszProductDescription;
            ProductId = oderRequest.wszProductId;
            UserId = oderRequest.wszUserId;
            // Only exactly 1 counts as on. 0, or any other value such as 2, reads as false;
            // ToOderRequest only ever writes 1 or 0.
            DeductionOnOff = oderRequest.dwDeductionOnOff == 1;
            // The cast does no check, so a native value of 5 becomes an undefined
            // Qh360DeductionType 5 rather than an error.
            DeductionType = (Qh360DeductionType)oderRequest.dwDeductionType;
            DeductionPeriod = oderRequest.dwDeductionPeriod;
            DeductionAmount = oderRequest.dwDeductionAmount;
            FirstDeductionTime = oderRequest.wszFirstDeductionTime;
        }

        /// <summary>
        /// dwSize is the marshalled struct size. Amount passes through unchanged in fen, so 12.50
        /// yuan goes out as 1250.
        /// </summary>
        internal Torlavex.Qh360Sdk.Native.OderRequest ToOderRequest()
        {
            return new Torlavex.Qh360Sdk.Native.OderRequest()
            {
                dwSize = (uint)Marshal.SizeOf(typeof(Torlavex.Qh360Sdk.Native.OderRequest)),
                dwAmount = Amount,
                tOrderCreateTime = OrderCreateTime,
                wszOrderId = OrderId,
                wszProductDescription = ProductDescription,
                wszProductId = ProductId,
                wszUserId = UserId,
                dwDeductionOnOff = (uint)(DeductionOnOff ? 1 : 0),
                dwDeductionType = (uint)DeductionType,
                dwDeductionPeriod = DeductionPeriod,
                dwDeductionAmount = DeductionAmount,
                wszFirstDeductionTime = FirstDeductionTime,
            };
        }
    }

    /// <summary>
    /// These numbers are what ToOderRequest writes into dwDeductionType, and CopyFromOderRequest
    /// casts them back. They must therefore keep matching the SDK's codes: 0 for days, 1 for
    /// months.
    /// </summary>
    public enum Qh360DeductionType
    {
        Days = 0,     // 按天
        Months = 1,   // 按月
    }
}

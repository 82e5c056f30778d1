/*
 * Carries the automatic-deduction settings an order attaches for a subscription; the QR-code
 * payment copies them into both the server order record and the SDK order request.
 */
using Torlavex.Qh360Sdk.Models;

namespace Torlavex.AppBase.Pay
{
    public class Qh360DeductionParams
    {
        ///<summary>
        ///代扣模式
        ///</summary>
        public Qh360DeductionType DeductionType { get; set; }
        ///<summary>
        ///代扣周期
        ///</summary>
        public uint DeductionPeriod { get; set; }

        ///<summary>
        ///代扣金额
        ///</summary>		
        public uint DeductionAmount { get; set; }
        ///<summary>
        ///服务周期首次扣费时间
        ///</summary>
        public string FirstDeductionTime { get; set; }
    }
}

/*
 * Holds the arguments for SDK360_GetTaskOrderStatus: the 64-bit order id, the Ext string, and a
 * timeout in seconds that is 0 unless set.
 */
namespace Torlavex.Qh360Sdk.Models
{
    public class Qh360SdkTaskOrderStatusRequest
    {
        /// <summary>
        /// 任务订单ID.
        /// </summary>
        public long TaskOrderId
        {
            get; set;
        }

        /// <summary>
        /// 应用自定义数据,默认为空.
        /// </summary>
        public string Ext { get; set; } = string.Empty;

        /// <summary>
        /// 超时时间,单位秒.
        /// </summary>
        public int SecondTimeOut
        {
            get; set;
        }
    }
}

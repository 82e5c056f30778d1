/*
 * Holds the arguments for a task-order creation call: task and product ids, the user id, custom
 * Ext data and a timeout in seconds. Ext starts as an empty string rather than null, and
 * SecondTimeOut starts at 0 unless set.
 */
namespace Torlavex.Qh360Sdk.Models
{
    /// <summary>
    /// 任务订单请求.
    /// </summary>
    public class Qh360SdkTaskOrderRequest
    {
        /// <summary>
        /// 任务ID.
        /// </summary>
        public string TaskId
        {
            get; set;
        }

        /// <summary>
        /// 唯一订单号 应用自定义,如果为空字符串，SDK会以qid和time拼接成订单号.
        /// </summary>
        public string FactoryOrderId
        {
            get; set;
        }

        /// <summary>
        /// 商品创建时间 unix时间戳,留空则SDK会设置该值为当前时间.
        /// </summary>
        public long OrderCreateTime
        {
            get; set;
        }

        /// <summary>
        /// 在应用中标识用户的唯一ID.
        /// </summary>
        public string UserId
        {
            get; set;
        }

        /// <summary>
        /// 商品ID.
        /// </summary>
        public string ProductId
        {
            get; set;
        }

        /// <summary>
        /// 商品名称.
        /// </summary>
        public string ProductDescription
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
            // Passed in seconds. The list calls default to 60 seconds, but an unset value here
            // stays 0.
            get; set;
        }
    }
}

/*
 * Gives the shape of the SDK360_GenTaskOrder JSON reply. data holds the order amount, the order id
 * and optional task info, bound to snake_case keys through data contracts.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// SDK360_GenTaskOrder 响应.
    /// </summary>
    public class Qh360SdkTaskOrderResponse : Qh360SdkResponse
    {
        /// <summary>
        /// 数据.
        /// </summary>
        public Qh360SdkTaskOrder data
        {
            get; set;
        }
    }

    /// <summary>
    /// SDK360_GenTaskOrder 响应 data.
    /// </summary>
    [DataContract]
    public class Qh360SdkTaskOrder
    {
        /// <summary>
        /// 任务金额.
        /// </summary>
        [DataMember(Name = "order_amount")]
        public uint OrderAmount
        {
            get; set;
        }

        /// <summary>
        /// 订单号.
        /// </summary>
        [DataMember(Name = "order_id")]
        public long OrderId
        {
            // A long, like Qh360SdkTaskOrderStatusRequest.TaskOrderId and the
            // SDK360_GetTaskOrderStatus parameter, so the value can be passed on without
            // conversion.
            get; set;
        }

        /// <summary>
        /// 任务信息.
        /// </summary>
        [DataMember(Name = "task_info")]
        public TaskInfo? TaskInfo
        {
            // Null when the reply has no task_info key. TaskInfo is also used by the task center
            // list items.
            get; set;
        }
    }

    /// <summary>
    /// SDK360_GenTaskOrder 响应 data task_info.
    /// </summary>
    [DataContract]
    public class TaskInfo
    {
        /// <summary>
        /// 任务类型.
        /// </summary>
        [DataMember(Name ="task_type")]
        public int TaskType
        {
            // Kept as a raw int; no enum names its values.
            get; set;
        }

        /// <summary>
        /// 任务内容.
        /// </summary>
        [DataMember(Name ="task_content")]
        public string? TaskContent
        {
            get;set;
        }
    }
}

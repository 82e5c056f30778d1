/*
 * Gives the shape of the SDK360_GetTaskCenterList JSON reply for
 * Qh360SdkResponse.CopyFromIntPtrResponse. The response class has no DataContract attribute, so
 * its public properties, such as data, bind by their exact names. Each list item is a data
 * contract, so only its marked members bind, to snake_case keys.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// SDK360_GetTaskCenterList 响应.
    /// </summary>
    public class Qh360SdkTaskCenterListResponse : Qh360SdkResponse
    {
        /// <summary>
        /// 数据.
        /// </summary>
        public List<Qh360SdkTaskCenter> data
        {
            // Left null when the reply has no data key.
            get; set;
        }
    }

    /// <summary>
    /// SDK360_GetTaskCenterList 响应 data.
    /// </summary>
    [DataContract]
    public class Qh360SdkTaskCenter
    {
        /// <summary>
        /// 订单号.
        /// </summary>
        [DataMember(Name = "order_id")]
        public long OrderId
        {
            // A long, so 64-bit order ids fit. A JSON value of the wrong type makes the whole read
            // fail and sets errno to -1.
            get; set;
        }

        /// <summary>
        /// 任务金额.
        /// </summary>
        [DataMember(Name = "task_amount")]
        public uint TaskAmount
        {
            // Unsigned, so a negative task_amount in the reply makes deserialization fail.
            get; set;
        }

        /// <summary>
        /// 任务描述.
        /// </summary>
        [DataMember(Name = "task_desc")]
        public string TaskDesc
        {
            get; set;
        }

        /// <summary>
        /// 任务ID.
        /// </summary>
        [DataMember(Name = "task_id")]
        public string TaskId
        {
            get; set;
        }

        /// <summary>
        /// 任务信息.
        /// </summary>
        [DataMember(Name = "task_info")]
        public TaskInfo TaskInfo
        {
            // Uses the same TaskInfo class as the task order reply.
            get; set;
        }

        /// <summary>
        /// 任务名称.
        /// </summary>
        [DataMember(Name = "task_name")]
        public string TaskName
        {
            get; set;
        }

        /// <summary>
        /// 任务状态.
        /// </summary>
        [DataMember(Name = "task_status")]
        public int TaskStatus
        {
            get; set;
        }
    }
}

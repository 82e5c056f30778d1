/*
 * Gives the shape of the SDK360_GetTaskOrderStatus JSON reply, whose data object carries only a
 * task_status number.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Runtime.Serialization;

    /// <summary>
    /// SDK360_GetTaskOrderStatus 响应.
    /// </summary>
    public class Qh360SdkTaskOrderStatusResponse : Qh360SdkResponse
    {
        /// <summary>
        /// 数据.
        /// </summary>
        public Qh360SdkTaskStatus data
        {
            get; set;
        }
    }

    /// <summary>
    /// SDK360_GetTaskOrderStatus 响应 data.
    /// </summary>
    [DataContract]
    public class Qh360SdkTaskStatus
    {
        /// <summary>
        /// 任务状态.
        /// </summary>
        [DataMember(Name = "task_status")]
        public int TaskStatus
        {
            // Stays 0 when the reply has data but no task_status key.
            get; set;
        }
    }
}

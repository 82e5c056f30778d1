/*
 * Gives the shape of the SDK360_GetTaskList JSON reply. data is a list of tasks whose members bind
 * by their snake_case DataMember names; errno and errmsg come from Qh360SdkResponse.
 */
namespace Torlavex.Qh360Sdk.Models
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// SDK360_GetTaskList 响应.
    /// </summary>
    public class Qh360SdkTaskListResponse : Qh360SdkResponse
    {
        /// <summary>
        /// 数据.
        /// </summary>
        public List<Qh360SdkTask> data
        {
            // Null when the reply has no data key, and an empty list when it holds an empty array.
            get; set;
        }
    }

    /// <summary>
    /// SDK360_GetTaskList 响应 data.
    /// </summary>
    [DataContract]
    public class Qh360SdkTask
    {
        /// <summary>
        /// 任务金额.
        /// </summary>
        [DataMember(Name = "task_amount")]
        public uint TaskAmount
        {
            // Unsigned, so a negative task_amount makes the whole read fail with errno -1.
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
        /// 任务Icon.
        /// </summary>
        [DataMember(Name = "task_icon")]
        public string TaskIcon
        {
            // Kept as the raw string from the reply; loading it is up to the caller.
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
        /// 任务名称.
        /// </summary>
        [DataMember(Name = "task_name")]
        public string TaskName
        {
            get; set;
        }
    }
}

/*
 * Models JSON-RPC 2.0 messages serialized with Newtonsoft.Json, along with the typed results of
 * member-center calls. Outgoing calls use JsonRpcRequest and typed replies use
 * JsonRpcResponse<TResult>. Any incoming text can first be read as Qh360UnionVipRpcMessage, and
 * its untyped Params and Result tokens are later converted, for example to UserInfoResult.
 */
namespace Torlavex.Qh360Sdk.Models.UnionVip
{
    using System.Collections.Generic;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class JsonRpcRequest
    {
        [JsonProperty("jsonrpc")]
        public string JsonRpc { get; set; } = "2.0";

        /// <summary>
        /// Left out of the JSON when null. In JSON-RPC 2.0 a request without an id is a
        /// notification, and no reply is expected.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public object? Id { get; set; }

        [JsonProperty("method")]
        public string? Method { get; set; }

        /// <summary>
        /// Also left out when null, so a call without arguments sends no params key at all.
        /// </summary>
        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public object? Params { get; set; }
    }

    public class JsonRpcResponse<TResult>
    {
        [JsonProperty("jsonrpc")]
        public string? JsonRpc { get; set; }

        [JsonProperty("id")]
        public object? Id { get; set; }

        [JsonProperty("result")]
        public TResult? Result { get; set; }

        [JsonProperty("error")]
        public JsonRpcError? Error { get; set; }

        /// <summary>
        /// Checks only Error, so a reply with neither result nor error also counts as success.
        /// </summary>
        [JsonIgnore]
        public bool IsSuccess => Error == null;
    }

    public class JsonRpcError
    {
        [JsonProperty("code")]
        public int Code { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        [JsonProperty("data")]
        public JToken? Data { get; set; }
    }

    public class Qh360UnionVipRpcMessage
    {
        [JsonProperty("jsonrpc")]
        public string? JsonRpc { get; set; }

        [JsonProperty("id")]
        public object? Id { get; set; }

        [JsonProperty("method")]
        public string? Method { get; set; }

        /// <summary>
        /// Kept as a JToken so the type can be chosen once Method is known, for example with
        /// ToObject&lt;T&gt;().
        /// </summary>
        [JsonProperty("params")]
        public JToken? Params { get; set; }

        [JsonProperty("result")]
        public JToken? Result { get; set; }

        [JsonProperty("error")]
        public JsonRpcError? Error { get; set; }

        /// <summary>
        /// Deserialization never fills this; the caller stores the original text here.
        /// </summary>
        [JsonIgnore]
        public string? RawJson { get; set; }

        /// <summary>
        /// For example, {"method":"x"} with no id is a notification. A message with an id and a
        /// method but no result or error is neither a notification nor a response.
        /// </summary>
        [JsonIgnore]
        public bool IsNotification => Id == null && !string.IsNullOrEmpty(Method);

        [JsonIgnore]
        public bool IsResponse => Id != null && (Result != null || Error != null);
    }

    public class CommonResult
    {
        [JsonProperty("code")]
        public int Code { get; set; }
    }

    public class UserInfoResult : CommonResult
    {
        [JsonProperty("account")]
        public UserAccount? Account { get; set; }

        /// <summary>
        /// Starts as an empty list, so a reply with no member key gives an empty list. An explicit
        /// null in the JSON sets it to null.
        /// </summary>
        [JsonProperty("member")]
        public List<UserMember>? Member { get; set; } = new List<UserMember>();
    }

    public class UserAccount
    {
        [JsonProperty("id")]
        public string? Id { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("portrait")]
        public string? Portrait { get; set; }
    }

    public class UserMember
    {
        [JsonProperty("vip_type")]
        public int VipType { get; set; }

        [JsonProperty("is_vip")]
        public bool IsVip { get; set; }

        /// <summary>
        /// Kept as the text from the reply, not parsed.
        /// </summary>
        [JsonProperty("expiration")]
        public string? Expiration { get; set; }
    }

    public class FunctionAvailabilityResult : CommonResult
    {
        [JsonProperty("availability")]
        public int Availability { get; set; }
    }

    public class Qh360UnionVipRect
    {
        [JsonProperty("left")]
        public int Left { get; set; }

        [JsonProperty("top")]
        public int Top { get; set; }

        [JsonProperty("right")]
        public int Right { get; set; }

        [JsonProperty("bottom")]
        public int Bottom { get; set; }

        /// <summary>
        /// Newtonsoft.Json uses this parameterless constructor and then sets the four properties.
        /// </summary>
        public Qh360UnionVipRect()
        {
        }

        public Qh360UnionVipRect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }
}

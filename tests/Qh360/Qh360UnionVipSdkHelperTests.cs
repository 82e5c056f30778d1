/*
 * Drives Qh360UnionVipSdkHelper's incoming side without the native user center. Send encodes a
 * JSON-RPC text as a null-terminated UTF-8 buffer and hands its pointer to the helper's private
 * static callback. Pending plants a TaskCompletionSource in the private pending table, under the
 * helper's own lock, as a sent request would. Replies carrying an id complete the matching entry
 * with their raw text. Method messages raise the helper's static events.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Torlavex.Qh360Sdk;
using Torlavex.Qh360Sdk.Models.UnionVip;
using Torlavex.Qh360Sdk.Native.UnionVip;
using Xunit;

namespace VoiceChanger.Tests.Qh360
{
    /// <summary>
    /// Texts reach the helper the way the SDK calls back: through its callback object, as UTF-8.
    /// Requests are awaited in its pending table, where SendRequestAsync puts them; sending itself
    /// needs the native user center (and Dispatcher.Invoke&lt;T&gt;, which Mono lacks).
    /// </summary>
    public class Qh360UnionVipSdkHelperTests
    {
        /// <summary>
        /// Reads private static fields of the helper by name through reflection, so a rename there
        /// breaks these tests at run time, not at compile time.
        /// </summary>
        private static object Field(string name) =>
            typeof(Qh360UnionVipSdkHelper).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static void Send(string rpc)
        {
            // The trailing null ends the text for a reader that walks the pointer as a C string.
            byte[] bytes = Encoding.UTF8.GetBytes(rpc + "\0");
            IntPtr p = Marshal.AllocHGlobal(bytes.Length);
            try
            {
                // The buffer is freed in finally right after Invoke returns, so the helper must
                // have read the text during the call.
                Marshal.Copy(bytes, 0, p, bytes.Length);
                ((IUserCenterCallback)Field("callback")).Invoke(p);
            }
            finally { Marshal.FreeHGlobal(p); }
        }

        private static Task<string> Pending(string id)
        {
            var tcs = new TaskCompletionSource<string>();
            // The key is the id as a string, while the replies carry it as a JSON number. Matching
            // therefore depends on the helper turning the numeric id into this text form. Taking
            // s_syncRoot mirrors how the helper guards the table.
            lock (Field("s_syncRoot")) ((Dictionary<string, TaskCompletionSource<string>>)Field("s_pendingRequests"))[id] = tcs;
            return tcs.Task;
        }

        [Fact]
        public async Task RepliesAreMatchedToTheirRequestById()
        {
            var userInfo = Pending("9001");
            var availability = Pending("9002");
            // The second request's reply arrives first. The first task staying incomplete shows
            // replies are matched by id, not by arrival order.
            Send("{\"jsonrpc\":\"2.0\",\"id\":9002,\"error\":{\"code\":-104,\"message\":\"no auth\"}}");
            Assert.False(userInfo.IsCompleted);
            Send("{\"jsonrpc\":\"2.0\",\"id\":9001,\"result\":{\"code\":0,\"account\":{\"id\":\"q-42\",\"name\":\"张三\"},\"member\":[{\"vip_type\":32768,\"is_vip\":true}]}}");

            // The completed task yields the raw reply text, and the caller picks the result type
            // when deserialising.
            var reply = JsonConvert.DeserializeObject<JsonRpcResponse<UserInfoResult>>(await userInfo);
            Assert.Equal(("q-42", "张三", 32768), (reply.Result.Account.Id, reply.Result.Account.Name, reply.Result.Member[0].VipType));
            var refused = JsonConvert.DeserializeObject<JsonRpcResponse<FunctionAvailabilityResult>>(await availability);
            // An error reply still completes its task normally. The error is found in the
            // deserialised Error, not as an exception.
            Assert.False(refused.IsSuccess);
            Assert.Equal(-104, refused.Error.Code);
        }

        [Fact]
        public void NotificationsAreRaisedAsTheirEvents()
        {
            var seen = new List<string>();
            EventHandler<LoginStatusChangedEventArgs> login = (s, e) => seen.Add("login:" + e.IsLoggedIn);
            // Every handler appends a tag to one list, so the final assertion checks both which
            // events fired and their order.
            EventHandler<Qh360UnionVipRpcMessage> info = (s, e) => seen.Add("info"), availability = (s, e) => seen.Add("availability"), pay = (s, e) => seen.Add("pay:" + e.Params["code"]);
            EventHandler<string> raw = (s, e) => seen.Add("raw");
            Qh360UnionVipSdkHelper.LoginStatusChanged += login;
            Qh360UnionVipSdkHelper.UserInfoUpdated += info;
            Qh360UnionVipSdkHelper.FunctionAvailabilityReady += availability;
            Qh360UnionVipSdkHelper.PayResultReceived += pay;
            Qh360UnionVipSdkHelper.RpcReceived += raw;
            try
            {
                // Four notifications go out with empty params. The login one is what turns
                // IsLoggedIn on.
                foreach (var method in new[] { Qh360UnionVipSdkHelper.NotificationUserLoginMethod, Qh360UnionVipSdkHelper.NotificationUserInfoUpdateMethod,
                    Qh360UnionVipSdkHelper.NotificationFunctionAvailabilityMethod, Qh360UnionVipSdkHelper.NotificationFunctionAvailableMethod })
                {
                    Send($"{{\"jsonrpc\":\"2.0\",\"method\":\"{method}\",\"params\":{{}}}}");
                }
                Assert.True(Qh360UnionVipSdkHelper.IsLoggedIn);
                Send($"{{\"jsonrpc\":\"2.0\",\"method\":\"{Qh360UnionVipSdkHelper.NotificationPayResultMethod}\",\"params\":{{\"code\":0}}}}");
                // The logout notification has no params member at all, and it must still be
                // handled.
                Send($"{{\"jsonrpc\":\"2.0\",\"method\":\"{Qh360UnionVipSdkHelper.NotificationUserLogoutMethod}\"}}");
                // Text that is not JSON still raises RpcReceived, as the final raw tag shows, but
                // no typed event.
                Send("not json");
                Assert.False(Qh360UnionVipSdkHelper.IsLoggedIn);
                // Each message raises RpcReceived before its typed event. Both availability method
                // names raise FunctionAvailabilityReady, and the pay handler reads code 0 from the
                // params.
                Assert.Equal(new[] { "raw", "login:True", "raw", "info", "raw", "availability", "raw", "availability", "raw", "pay:0", "raw", "login:False", "raw" }, seen);
            }
            finally
            {
                // The events are static, so handlers left attached would keep firing into this
                // list during later tests.
                Qh360UnionVipSdkHelper.LoginStatusChanged -= login;
                Qh360UnionVipSdkHelper.UserInfoUpdated -= info;
                Qh360UnionVipSdkHelper.FunctionAvailabilityReady -= availability;
                Qh360UnionVipSdkHelper.PayResultReceived -= pay;
                Qh360UnionVipSdkHelper.RpcReceived -= raw;
            }
        }
    }
}

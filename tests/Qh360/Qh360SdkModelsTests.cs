/*
 * Checks the managed 360 SDK models against their native structs. Each model is converted to its
 * struct, passed through unmanaged memory by Marshalled as a real SDK call would pass it, and
 * copied back into a new model. The round trip must reproduce every public property. A second test
 * pins how the deduction flag and type are read from raw values.
 */
using System;
using System.Runtime.InteropServices;
using Torlavex.Qh360Sdk.Models;
using Torlavex.Qh360Sdk.Native;
using Xunit;

namespace VoiceChanger.Tests.Qh360
{
    public class Qh360SdkModelsTests
    {
        // Passes a struct through unmanaged memory, as the SDK call does.
        private static T Marshalled<T>(T value) where T : struct
        {
            // The block is sized from the marshalled layout, not the managed one, so string and
            // fixed-size fields get the room the native side expects.
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            try
            {
                // fDeleteOld is false because the block is freshly allocated and holds no earlier
                // structure whose strings would need freeing.
                Marshal.StructureToPtr(value, p, false);
                var back = Marshal.PtrToStructure<T>(p);
                // PtrToStructure has already copied everything into managed fields, so the native
                // strings StructureToPtr allocated inside the block can be released before
                // FreeHGlobal releases the block itself.
                Marshal.DestroyStructure<T>(p);
                return back;
            }
            finally { Marshal.FreeHGlobal(p); }
        }

        [Fact]
        public void ConversionModelsRoundTripThroughTheirNativeStructs()
        {
            var request = new Qh360SdkOrderRequest
            {
                OrderId = "202612180101010001234", Amount = 1990, OrderCreateTime = 1766000000, UserId = "u-1",
                ProductId = "g-1", ProductDescription = "年度会员", DeductionOnOff = true, DeductionType = Qh360DeductionType.Months,
                DeductionPeriod = 1, DeductionAmount = 1500, FirstDeductionTime = "2027-01-18",
            };
            OderRequest nativeRequest = Marshalled(request.ToOderRequest());
            // dwSize must equal the struct's marshalled size; this is how the conversion stamps
            // the version-style size field.
            Assert.Equal((uint)Marshal.SizeOf(typeof(OderRequest)), nativeRequest.dwSize);
            // A true DeductionOnOff is written as exactly 1.
            Assert.Equal(1u, nativeRequest.dwDeductionOnOff);
            var requestBack = new Qh360SdkOrderRequest();
            requestBack.CopyFromOderRequest(nativeRequest);
            // Comparing the JSON of both objects checks every public property at once without an
            // equality method on the model.
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(request), Newtonsoft.Json.JsonConvert.SerializeObject(requestBack));

            var response = new Qh360SdkOrderResponse
            {
                Ticket = 7, Errno = 0, Msg = "ok", Qrcode = "weixin://wxpay/bizpayurl?pr=abc", Amount = 1990,
                ExpireTime = 1766000600, Live = 1, TraceId = "t-9",
            };
            var responseBack = new Qh360SdkOrderResponse();
            responseBack.CopyFromOderResponse(Marshalled(response.ToOderResponse()));
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(response), Newtonsoft.Json.JsonConvert.SerializeObject(responseBack));

            // The Qid 123456789012 is larger than 4294967295, so the round trip only passes if the
            // native field keeps all 64 bits.
            var env = new Qh360SdkEnv { AppId = "app-1", Qid = 123456789012UL };
            EnvInfo nativeEnv = Marshalled(env.ToEnvInfo());
            Assert.Equal((uint)Marshal.SizeOf(typeof(EnvInfo)), nativeEnv.dwSize);
            var envBack = new Qh360SdkEnv();
            envBack.CopyFromEnvInfo(nativeEnv);
            Assert.Equal(("app-1", 123456789012UL), (envBack.AppId, envBack.Qid));
        }

        [Fact]
        public void OnlyDeductionFlagOneReadsAsOn()
        {
            var request = new Qh360SdkOrderRequest();
            // A raw flag of 2 reads as off, so only 1 counts as on. A raw type of 1 maps to
            // Months.
            request.CopyFromOderRequest(new OderRequest { dwDeductionOnOff = 2, dwDeductionType = 1 });
            Assert.False(request.DeductionOnOff);
            Assert.Equal(Qh360DeductionType.Months, request.DeductionType);
            // A default request writes the flag as 0.
            Assert.Equal(0u, new Qh360SdkOrderRequest().ToOderRequest().dwDeductionOnOff);
        }
    }
}

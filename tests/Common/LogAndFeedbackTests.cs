/*
 * Checks today's log file and the MD5 request signing. A logged error must land in today's file.
 * The signed text lists the non-empty fields by name in alphabetical order, joined by &, with key=
 * and the app key appended last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Torlavex.AppBase;
using Torlavex.Server.Models;
using VoiceChanger.Common.Help;
using VoiceChanger.Common.Helper;
using Xunit;

namespace VoiceChanger.Tests.Common
{
    public class LogAndFeedbackTests
    {
        [Fact]
        public void LogLineIsWritten()
        {
            string path = Path.Combine(LogHelper.GetLogDirectory(), $"log_{DateTime.Now:yyyyMMdd}.txt");
            // -1 marks a file that did not exist yet. The finally block then deletes it; otherwise
            // it truncates the file back to this length, so only the test's lines are removed.
            long before = File.Exists(path) ? new FileInfo(path).Length : -1;
            string message = "test " + Guid.NewGuid();
            try
            {
                LogHelper.Error(message, new InvalidOperationException("boom"));
                string text = File.ReadAllText(path);
                Assert.Contains($"[ERROR] {message}", text);
                Assert.Contains("Exception: InvalidOperationException", text);
            }
            finally
            {
                if (before < 0) File.Delete(path);
                else using (var fs = File.Open(path, FileMode.Open)) fs.SetLength(before);
            }
        }

        [Fact]
        public void FeedbackRequestIsSigned()
        {
            var info = AppManager.Current.AppInfo;
            var (name, package, key) = (info.AppName, info.Package, info.TorlavexApiKey);
            // The app info is shared, so its name, package and key are swapped for fixed values
            // and restored in finally. This lets the expected signed text be written out in full.
            try
            {
                (info.AppName, info.Package, info.TorlavexApiKey) = ("VC", "pkg", "K");
                var model = new FeedBackModel { reasons = "too quiet", phoneNo = "a@b.c" };
                Assert.Same(model, new LantanexRequestBaseModel().InitRequestModel(model));
                Assert.Equal(Md5($"appName=VC&noncestr={model.noncestr}&packageName=pkg&phoneNo=a@b.c&reasons=too quiet&systemType=win&timestamp={model.timestamp}&key=K"), model.sign);
                // An empty value is left out of the signed text.
                model = new FeedBackModel { reasons = "x" };
                new LantanexRequestBaseModel().InitRequestModel(model);
                Assert.Equal(Md5($"appName=VC&noncestr={model.noncestr}&packageName=pkg&reasons=x&systemType=win&timestamp={model.timestamp}&key=K"), model.sign);
            }
            finally { (info.AppName, info.Package, info.TorlavexApiKey) = (name, package, key); }
        }

        [Fact]
        public void SignNormalisesValuesAndNeedsKey()
        {
            var request = new LantanexRequestBaseModel();
            var data = request.CreateInternationalSign(new ServerAppConfig { AppKey = "K", Package = "p" }, "n", 5,
                new Dictionary<string, object> { ["price"] = 9.90m, ["auto"] = true });
            // The bool true is written in lower case, and the decimal 9.90 keeps its two places.
            // The test expects MD5 signing of a dictionary holding only one ordinary entry to
            // throw KeyNotFoundException.
            Assert.Equal(Md5("auto=true&noncestr=n&packageName=p&price=9.90&timestamp=5&key=K"), data.Sign);
            Assert.Throws<KeyNotFoundException>(() => request.CreateInternationalMD5Sign(new Dictionary<string, string> { ["a"] = "1" }));
        }

        private static string Md5(string text)
        {
            // Produces upper-case hex of the UTF-8 bytes, two digits per byte; for example, a byte
            // 0x0A gives "0A".
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("X2")));
        }
    }
}

/*
 * Builds the signed fields shared by server requests, used here for feedback. Creating any
 * instance, a FeedBackModel included, stamps a fresh random nonce and the current Unix time in
 * milliseconds. InitRequestModel signs that model's nonce and timestamp together with app name,
 * system type, reasons and phone number. It does so through CreateInternationalSign and
 * CreateInternationalMD5Sign and writes the resulting hash into sign. GetSign instead hashes only
 * nonce, timestamp and key.
 */
using Torlavex.AppBase;
using Torlavex.Server.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VoiceChanger.Common.Help
{
    public class LantanexRequestBaseModel
    {
        /// <summary>
        /// Read from AppManager when each instance is built, so it reflects AppManager's state at
        /// that moment.
        /// </summary>
        public string packageName = AppManager.Current.AppInfo.Package;
        public LantanexRequestBaseModel()
        {
            // Every new instance gets its own nonce and timestamp, so a rebuilt request never
            // carries an earlier request's values.
            noncestr = GetNoncestr();
            timestamp = GetTimestamp(DateTime.Now);
        }
        public string sign { get; set; }
        /// <summary>
        /// 服务器时戳
        /// </summary>
        public long timestamp { get; set; }
        /// <summary>
        /// 随机字符串
        /// </summary>
        public string noncestr { get; set; }
        /// <summary>
        /// 获取时间戳
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public long GetTimestamp(DateTime dateTime)
        {
            // DateTime.Now is local, so its UTC offset is applied before counting milliseconds
            // since the Unix epoch.
            return new DateTimeOffset(dateTime).ToUnixTimeMilliseconds();
        }
        /// <summary>
        /// 获取随机字符串
        /// </summary>
        /// <returns></returns>
        public string GetNoncestr()
        {
            // The N format gives 32 lowercase hex digits without hyphens.
            return Guid.NewGuid().ToString("N");
        }
        /// <summary>
        /// 获取唯一签名
        /// </summary>
        /// <returns></returns>
        public string GetSign()
        {
            //1.字典序排序
            string args = $"noncestr={noncestr}&timestamp={timestamp}&key={AppManager.Current.AppInfo.TorlavexApiKey}";
            //2.拼接生成
            //3.MD5生成
            args = GetMD5WithString(args).ToUpper();
            // Uppercase hex MD5 of noncestr, timestamp and key in that fixed order; packageName
            // and the other fields are not part of this hash.
            return args;
        }
        /// <summary>
        /// MD5方式生成签名
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public string GetMD5WithString(string source)
        {
            // Each of the 16 hash bytes becomes two lowercase hex digits, 0x0a as 0a, giving 32
            // characters, so the final PadLeft never adds anything.
            var MD5 = new MD5CryptoServiceProvider();
            byte[] result = Encoding.UTF8.GetBytes(source);
            byte[] output = MD5.ComputeHash(result, 0, result.Length);
            MD5.Clear();
            string md5Str = string.Empty;
            for (int i = 0; i < output.Length; i++)
            {
                md5Str += Convert.ToString(output[i], 16).PadLeft(2, '0');
            }
            md5Str = md5Str.PadLeft(32, '0');
            return md5Str;
        }
        public string CreateInternationalMD5Sign(IDictionary<string, string> keyValues)
        {
            // The default string comparer orders keys culture-aware; for feedback this gives
            // appName, noncestr, packageName, phoneNo, reasons, systemType, timestamp.
            var param = new SortedDictionary<string, string>(keyValues);
            // Null or empty values are left out, and key is held back so it is appended last,
            // giving a=1&b=2&key=K.
            var strs = param.Where(p => !string.IsNullOrEmpty(p.Value) && p.Key != "key")
                .Select(p => p.Key + "=" + p.Value).ToList();
            // A dictionary without a key entry throws KeyNotFoundException here.
            strs.Add("key=" + param["key"]);
            var ss = string.Join("&", strs);
            byte[] bytes = Encoding.UTF8.GetBytes(ss);
            using (var md5 = MD5.Create())
            {
                bytes = md5.ComputeHash(bytes);
                // X2 writes uppercase hex, matching the case of GetSign's output.
                return string.Join("", bytes.Select(p => p.ToString("X2")));
            }
        }

        public SignData CreateInternationalSign(ServerAppConfig serverAppConfig, string Noncestr, long Timestamp, Dictionary<string, object> extendedSignParams = null)
        {
            // The caller passes nonce and timestamp, so the hash covers exactly the values sent
            // with the request.
            SignData signData = new SignData
            {
                Noncestr = Noncestr,
                Timestamp = Timestamp,
                Package = serverAppConfig.Package,
            };

            // 基础参数
            var parameters = new Dictionary<string, string>
            {
                ["noncestr"] = signData.Noncestr,
                ["timestamp"] = signData.Timestamp.ToString(),
                ["key"] = serverAppConfig.AppKey,
                ["packageName"] = serverAppConfig.Package
            };

            // 合并扩展参数（带类型转换）
            if (extendedSignParams?.Count > 0)
            {
                // Extended entries are written after the base ones, so one with the same name,
                // such as key, replaces the base value.
                foreach (var param in extendedSignParams)
                {
                    // 根据参数类型进行标准化处理
                    if (param.Value?.GetType() == typeof(decimal))
                    {
                        // Invariant culture keeps a dot separator: 9.99 stays 9.99 even under a
                        // comma culture.
                        parameters[param.Key] = ((decimal)param.Value).ToString(CultureInfo.InvariantCulture);
                    }
                    else if (param.Value?.GetType() == typeof(bool))
                    {
                        // bool.ToString gives True or False, lowered here to true or false.
                        parameters[param.Key] = param.Value?.ToString().ToLower();
                    }
                    else
                    {
                        // A null value becomes an empty string, which CreateInternationalMD5Sign
                        // then leaves out of the hash.
                        parameters[param.Key] = param.Value?.ToString() ?? string.Empty;
                    }
                }
            }


            signData.Sign = CreateInternationalMD5Sign(parameters);

            return signData;
        }
        public FeedBackModel InitRequestModel(FeedBackModel feedBackModel)
        {
            LantanexRequestBaseModel lantanexRequestBaseModel = new LantanexRequestBaseModel();
            var serverAppConfig = new ServerAppConfig { AppKey = AppManager.Current.AppInfo.TorlavexApiKey, Package = AppManager.Current.AppInfo.Package };
            var dict = new Dictionary<string, object>();
            dict.Add("appName", AppManager.Current.AppInfo.AppName);
            dict.Add("systemType", "win");
            dict.Add("reasons", feedBackModel.reasons);
            dict.Add("phoneNo", feedBackModel.phoneNo);
            // Uses the nonce and timestamp stamped by feedBackModel's constructor. The signed
            // appName and systemType come from AppManager and the literal win, not from the
            // model's own properties.
            var sing = CreateInternationalSign(serverAppConfig, feedBackModel.noncestr, feedBackModel.timestamp, dict);
            sign = sing.Sign;
            lantanexRequestBaseModel.sign = sign;
            // The model is changed in place and also returned, so the caller's reference and the
            // return value are the same object.
            feedBackModel.sign = sign;
            return feedBackModel;
        }

    }
    /// <summary>
    /// Plain holder for version code, package name and flavor name, with lowercase property names.
    /// </summary>
    public class Head
    {
        public string versioncode { get; set; }
        public string packagename { get; set; }
        public string flavorName { get; set; }
    }
    /// <summary>
    /// Inherits the constructor that sets noncestr and timestamp, so creating the model fixes the
    /// values that InitRequestModel later signs.
    /// </summary>
    public class FeedBackModel : LantanexRequestBaseModel
    {
        public string appName { get; set; }
        public string systemType { get; set; }
        public string reasons { get; set; }
        public string userId { get; set; }
        public string orderNo { get; set; }
        public string phoneNo { get; set; }
        public string images { get; set; }
    }
}

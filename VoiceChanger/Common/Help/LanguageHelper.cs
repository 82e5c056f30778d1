/*
 * Holds the interface language and looks up localised texts. Texts come from the language tables
 * shipped inside this assembly (Lang/<code>.json, one key-to-text object each); a code without a
 * table reads the English one, and a key missing from the table is returned as it is. The voice
 * and sound group names downloaded at startup are kept here too.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using VoiceChanger.Shell.Models;

namespace VoiceChanger.Common.Help
{
    public static class LanguageHelper
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _tables = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 界面语言的文化名称，如 zh-CN
        /// </summary>
        public static string UICulture_Name { get; set; } = CultureInfo.CurrentUICulture.Name;

        /// <summary>
        /// 语言代码，如 zh、en
        /// </summary>
        public static string LangCode { get; set; } = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

        /// <summary>
        /// 配置是否需要重新下载
        /// </summary>
        public static bool IsNeedUpLoad { get; set; }

        public static DynamicVoiceGroups Real_langItems { get; set; }

        public static DynamicVoiceGroups Sound_langItems { get; set; }

        public static string GetValue(string key)
        {
            Dictionary<string, string> table = GetTable(LangCode) ?? GetTable("en");
            return key != null && table.TryGetValue(key, out string text) ? text : key;
        }

        /// <summary>
        /// Reads an EncryptHelp-encrypted JSON file into T; a missing or unreadable file gives default(T).
        /// </summary>
        public static T FileExcelParseData<T>(string path)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(EncryptHelp.Decrypt(File.ReadAllText(path)));
            }
            catch (Exception)
            {
                return default;
            }
        }

        private static Dictionary<string, string> GetTable(string code)
        {
            lock (_tables)
            {
                if (!_tables.TryGetValue(code ?? "", out var table))
                {
                    using (Stream stream = typeof(LanguageHelper).Assembly.GetManifestResourceStream($"Lang.{code}.json"))
                    {
                        table = stream == null ? null : JsonConvert.DeserializeObject<Dictionary<string, string>>(new StreamReader(stream).ReadToEnd());
                    }
                    _tables[code ?? ""] = table;
                }
                return table;
            }
        }
    }
}

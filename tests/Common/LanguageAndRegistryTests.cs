/*
 * Checks the language table lookup and the app's registry values: a key read in English and
 * through the English fallback, a value written and read back under the app's registry key, and a
 * saved UI culture name loaded back into the language helper. Each test puts back the static
 * language state or registry value it changed.
 */
using System;
using Microsoft.Win32;
using VoiceChanger.Common;
using VoiceChanger.Common.Help;
using Xunit;

namespace VoiceChanger.Tests.Common
{
    public class LanguageAndRegistryTests
    {
        [Fact]
        public void LanguageKeyIsLookedUpInShippedTable()
        {
            string code = LanguageHelper.LangCode;
            try
            {
                LanguageHelper.LangCode = "en";
                Assert.Equal("Settings", LanguageHelper.GetValue("Main_item6"));
                // A code without its own table reads English; an unknown key comes back as it is.
                LanguageHelper.LangCode = "ja";
                Assert.Equal("Settings", LanguageHelper.GetValue("Main_item6"));
                Assert.Equal("no_such_key", LanguageHelper.GetValue("no_such_key"));
            }
            finally { LanguageHelper.LangCode = code; }
        }

        [Fact]
        public void RegistryValueRoundTripsUnderAppKey()
        {
            string name = "test_" + Guid.NewGuid().ToString("N");
            try
            {
                // The empty path and the app's own path are expected to reach the same value.
                // Before the write the default "none" comes back, and after it the typed read
                // turns "7" into 7.
                Assert.Equal("none", RegistryHelper.GetValue(name, "none", ""));
                RegistryHelper.SetValue(name, "7");
                Assert.Equal("7", RegistryHelper.GetValue(name, "", AppInfo.Current.AppRegPath));
                Assert.Equal(7, RegistryHelper.GetValue(name, 0, ""));
            }
            finally { DeleteAppValue(name); }
        }

        [Fact]
        public void SavedLanguageIsRestored()
        {
            const string name = "maunChangeLanguage";
            string saved = RegistryHelper.GetValue<string>(name, null, "");
            string culture = LanguageHelper.UICulture_Name, code = LanguageHelper.LangCode;
            try
            {
                RegistryHelper.SetValue(name, "zh-Hant");
                AppInfo.Current.LoadChangeLanuage();
                Assert.Equal("zh-Hant", LanguageHelper.UICulture_Name);
                Assert.Equal("zh", LanguageHelper.LangCode);
                Assert.Equal("设置", LanguageHelper.GetValue("Main_item6")); // both Chinese choices read Lang/zh.json
                // A name the table lacks is applied but leaves the code as it was.
                RegistryHelper.SetValue(name, "nl-NL");
                AppInfo.Current.LoadChangeLanuage();
                Assert.Equal("nl-NL", LanguageHelper.UICulture_Name);
                Assert.Equal("zh", LanguageHelper.LangCode);
            }
            finally
            {
                LanguageHelper.UICulture_Name = culture;
                LanguageHelper.LangCode = code;
                // The value is deleted when the user had none, so the test leaves no setting
                // behind for a later start to load.
                if (saved == null) DeleteAppValue(name); else RegistryHelper.SetValue(name, saved);
            }
        }

        private static void DeleteAppValue(string name)
        {
            // AppRegPath holds the hive name in front. That prefix is cut off so the rest can be
            // opened under Registry.CurrentUser with write access.
            string sub = AppInfo.Current.AppRegPath.Substring(@"HKEY_CURRENT_USER\".Length);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sub, true))
            {
                key?.DeleteValue(name, false);
                // For a missing key, key?.ValueCount is null, so the comparison is false and
                // key.SubKeyCount is never read. An app key left with no values and no subkeys is
                // removed.
                if (key?.ValueCount == 0 && key.SubKeyCount == 0) Registry.CurrentUser.DeleteSubKey(sub, false);
            }
        }
    }
}

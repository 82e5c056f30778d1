/*
 * Picks a .NET culture name for the UI from a Steam language code, or from the Windows UI culture
 * when no code is given. It then folds Chinese and Russian variants into the cultures the app
 * uses. Unknown codes and empty results fall back to en-US.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace VoiceChanger.Infrastructure
{
    public static class SteamLocalizationAdapter
    {
        private const string DefaultCulture = "en-US";
        /// <summary>
        /// Keys are Steam API language names, compared without regard to case; "latam" shares es-ES
        /// with "spanish".
        /// </summary>
        private static readonly Dictionary<string, string> SteamLanguageMap = new(StringComparer.OrdinalIgnoreCase)
        {
            {"arabic", "ar-SA" },
            {"bengali", "bn-BD" },
            {"danish", "da-DK" },
            {"german", "de-DE" },
            {"english", "en-US" },
            {"spanish", "es-ES" },
            {"french", "fr-FR" },
            {"hindi", "hi-IN" },
            {"indonesian", "id-ID" },
            {"italian", "it-IT" },
            {"japanese", "ja-JP" },
            {"koreana", "ko-KR" },
            {"portuguese", "pt-PT" },
            {"russian", "ru-RU" },
            {"swedish", "sv-SE" },
            {"thai", "th-TH" },
            {"turkish", "tr-TR" },
            {"vietnamese", "vi-VN" },
            {"schinese", "zh-CN" },
            {"tchinese", "zh-TW" },
            {"latam", "es-ES" },
            {"brazilian", "pt-BR" }
        };
        /// <summary>
        /// Examples: "TChinese" maps to zh-TW and is then normalized to zh-Hant; "polish" is not in
        /// the map and stays en-US. With no code and a UI culture of zh-SG, the result is zh-CN.
        /// </summary>
        public static string GetTargetCulture(string? steamLanguage = null)
        {
            string langKey = DefaultCulture;
            if (!string.IsNullOrEmpty(steamLanguage))
            {
                if (SteamLanguageMap.TryGetValue(steamLanguage, out var mappedCulture))
                {
                    langKey = mappedCulture;
                }
            }
            else
            {
                langKey = CultureInfo.CurrentUICulture.Name;
            }
            // Mapped values are normalized as well, which is why tchinese never comes back as
            // zh-TW.
            langKey = NormalizeCulture(langKey);
            if (string.IsNullOrEmpty(langKey))
            {
                langKey = DefaultCulture;
            }
            return langKey;
        }

        /// <summary>
        /// Simplified variants fold to zh-CN, traditional ones, including zh-TW, fold to the
        /// neutral zh-Hant, and any name starting with "ru" becomes ru-RU. The zh-SG, zh-HK and
        /// zh-MO checks are exact and case-sensitive, unlike the prefix checks.
        /// </summary>
        private static string NormalizeCulture(string cultureName)
        {
            var name = string.Empty;
            if (cultureName.StartsWith("zh-Hans", StringComparison.OrdinalIgnoreCase) || cultureName == "zh-SG")
                name = "zh-CN";
            else if (cultureName.StartsWith("zh-Hant", StringComparison.OrdinalIgnoreCase) ||cultureName == "zh-HK" || cultureName == "zh-MO" || cultureName.StartsWith("zh-TW", StringComparison.OrdinalIgnoreCase))
                name = "zh-Hant";
            else if (cultureName.StartsWith("ru", StringComparison.OrdinalIgnoreCase))
                name = "ru-RU";
            else
                name = cultureName;
     
            return name;

        }

    }
}

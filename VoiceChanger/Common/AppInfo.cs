/*
 * Holds process-wide app details and restores the saved interface language. One instance is built
 * lazily on the first read of Current and shared by every caller. Product name, publisher, version
 * and executable path values come from the entry assembly on first use and are cached in private
 * fields, so later reads return the same string. LoadChangeLanuage reads a stored culture name
 * from the registry path built from a fixed prefix. It then maps that name through the table from
 * GetLaunageChangeLocationData to a short language code.
 */
using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.Server;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using VoiceChanger.Common.Help;

namespace VoiceChanger.Common
{
    public class AppInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// The true argument makes Lazy thread-safe, so concurrent first reads of Current still
        /// build exactly one AppInfo and all receive it.
        /// </summary>
        private static readonly Lazy<AppInfo> _instance =
            new Lazy<AppInfo>(() => new AppInfo(), true);

        /// <summary>
        /// Backing caches for the entry-assembly properties below; null means not yet read, and
        /// each getter fills its field on its first access.
        /// </summary>
        private string _productName;
        private string _publisher;
        private string _version;
        private string _exeAssemblyName;
        private string _exePath;
        private string _exeName;
        private string _exeDirectory;
        public event PropertyChangedEventHandler PropertyChanged;
        public static AppInfo Current => _instance.Value;
        public bool IsShowVipWindow { get; set; } = false;
        public string PriceGroupName { get; set; } = "MS_0829";
        /// <summary>
        /// Runs the caller's setup action on this instance and reports whether it threw. A throwing
        /// action gives false with the exception discarded, and anything it assigned before
        /// throwing stays in place. A null action is skipped and gives true.
        /// </summary>
        public bool Init(Action<AppInfo> initAction)
        {
            try
            {
                initAction?.Invoke(this);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取产品名称
        /// </summary>
        public string ProductName
        {
            get
            {
                if (_productName == null)
                {
                    // The attribute is only looked up while the cache is null; two racing first
                    // calls may both read it, but they store the same value.
                    _productName = Assembly.GetEntryAssembly()
                        .GetCustomAttribute<AssemblyProductAttribute>()
                        .Product;
                }
                return _productName;
            }
        }

        /// <summary>
        /// 获取发行人名称
        /// </summary>
        public string Publisher
        {
            get
            {
                if (_publisher == null)
                {
                    _publisher = Assembly.GetEntryAssembly()
                        .GetCustomAttribute<AssemblyCompanyAttribute>()
                        .Company;
                }
                return _publisher;
            }
        }

        /// <summary>
        /// 产品发布平台
        /// </summary>
        public PublishPlatform Platform { get => AppManager.Current.AppInfo.Platform; }

        /// <summary>
        /// 统计用的产品类型
        /// </summary>
        public string GAName { get => AppManager.Current.AppName; }

        /// <summary>
        /// ProgId 前缀
        /// </summary>
        private string ProgIdPrefix => "VoiceChanger" + PublishPlatformEx.GetPaymentSuffix(PublishPlatform.MicrosoftStore);

        /// <summary>
        /// 应用程序注册表路径
        /// </summary>
        public string AppRegPath => $@"HKEY_CURRENT_USER\Software\TorlaVex\{ProgIdPrefix}";

        /// <summary>
        /// 获取程序版本
        /// </summary>
        public string Version
        {
            get
            {
                if (_version == null)
                {
                    _version = Assembly.GetEntryAssembly().GetName().Version.ToString(4);
                }
                return _version;
            }
        }
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, so a call from a
        /// setter raises PropertyChanged for that property without passing a string.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// 可执行程序名称，不带 .exe 部分
        /// </summary>
        public string ExeAssemblyName
        {
            get
            {
                if (_exeAssemblyName == null)
                {
                    _exeAssemblyName = Assembly.GetEntryAssembly().GetName().Name;
                }
                return _exeAssemblyName;
            }
        }

        /// <summary>
        /// 可执行程序的完整路径
        /// </summary>
        public string ExePath
        {
            get
            {
                if (_exePath == null)
                {
                    // Location is the full path the entry assembly was loaded from; ExeName and
                    // ExeDirectory below split that same path into file name and folder.
                    _exePath = Assembly.GetEntryAssembly().Location;
                }
                return _exePath;
            }
        }

        /// <summary>
        /// 可执行程序文件名，包含后缀
        /// </summary>
        public string ExeName
        {
            get
            {
                if (_exeName == null)
                {
                    _exeName = Path.GetFileName(Assembly.GetEntryAssembly().Location);
                }
                return _exeName;
            }
        }

        /// <summary>
        /// 可执行程序所在目录
        /// </summary>
        public string ExeDirectory
        {
            get
            {
                if (_exeDirectory == null)
                {
                    _exeDirectory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                }
                return _exeDirectory;
            }
        }


        /// <summary>
        /// 日志存放目录
        /// </summary>
        public string LogPath { get; set; }
        /// <summary>
        /// 是否第一次安装
        /// </summary>
        public bool IsFirstInstall { get; set; } = false;
        /// <summary>
        /// 是否第一次安装该版本
        /// </summary>
        public bool IsFirstVersion { get; set; } = false;

        /// <summary>
        /// 加载上次的多语言切换
        /// </summary>
        public void LoadChangeLanuage()
        {
            try
            {
                // Reads the culture name stored under the value maunChangeLanguage at AppRegPath;
                // an empty string is the default when nothing is stored.
                string savedLanguage = RegistryHelper.GetValue<string>("maunChangeLanguage", "", AppRegPath);
                // An empty or missing saved value leaves both UICulture_Name and LangCode
                // untouched, so the current language stays.
                if (!string.IsNullOrEmpty(savedLanguage))
                {
                    // The saved name is applied even when the table lacks it; then the loop below
                    // finds no match and LangCode keeps its previous value.
                    LanguageHelper.UICulture_Name = savedLanguage;
                    List<ArchiveLanguage> languageModels = GetLaunageChangeLocationData();
                    // Stops at the first full-name match: a saved ja-JP sets LangCode to ja, and
                    // both zh-CN and zh-Hant give zh.
                    foreach (var item in languageModels)
                    {
                        if (item.Language == savedLanguage)
                        {
                            LanguageHelper.LangCode = item.Code;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a new list on every call, so a caller may change the returned list without
        /// affecting later calls. Codes are not unique, because both Chinese rows share zh, so the
        /// table maps culture name to code but not back.
        /// </summary>
        public List<ArchiveLanguage> GetLaunageChangeLocationData()
        {
            return new List<ArchiveLanguage>
            {
                  new ArchiveLanguage(){ Code="ar",Language="ar-SA" },
                  new ArchiveLanguage(){ Code="bn",Language="bn-BD" },
                  new ArchiveLanguage(){ Code="de",Language="de-DE" },
                  new ArchiveLanguage(){ Code="en",Language="en-US" },
                  new ArchiveLanguage(){ Code="es",Language="es-ES" },
                  new ArchiveLanguage(){ Code="fr",Language="fr-FR" },
                  new ArchiveLanguage(){ Code="hi",Language="hi-IN" },
                  new ArchiveLanguage(){ Code="id",Language="id-ID" },
                  new ArchiveLanguage(){ Code="it",Language="it-IT" },
                  new ArchiveLanguage(){ Code="ja",Language="ja-JP" },
                  new ArchiveLanguage(){ Code="ko",Language="ko-KR" },
                  new ArchiveLanguage(){ Code="pt",Language="pt-PT" },
                  new ArchiveLanguage(){ Code="ru",Language="ru-RU" },
                  new ArchiveLanguage(){ Code="th",Language="th-TH" },
                  new ArchiveLanguage(){ Code="tr",Language="tr-TR" },
                  new ArchiveLanguage(){ Code="vi",Language="vi-VN" },
                  new ArchiveLanguage(){ Code="zh",Language="zh-CN" },
                  new ArchiveLanguage(){ Code="zh",Language="zh-Hant" },
            };
        }
    }

    /// <summary>
    /// One table row: Code is what goes into LanguageHelper.LangCode, and Language is the culture
    /// name compared with the saved setting.
    /// </summary>
    public class ArchiveLanguage
    {
        public string Code { get; set; }
        public string Language { get; set; }
    }
}

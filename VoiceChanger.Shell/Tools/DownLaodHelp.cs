/*
 * Downloads the app's data files from the bucket into their cache files and parses them. The
 * catalogue and language files are stored as EncryptHelp text, both in the bucket and in the
 * cache, and FileExcelParseData reads them back; the version file is plain JSON. DownLangConfig compares the bucket's version
 * file with the cached one: a new version sets LanguageHelper.IsNeedUpLoad, so the catalogues are
 * fetched again instead of read from the cache, and the language tables are refreshed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VoiceChanger.Common.Help;
using VoiceChanger.Shell.Models;

namespace VoiceChanger.Shell.Tools
{
    public static class DownLaodHelp
    {
        public static string VersionDownURL = "Config/version.json";
        public static string RealLangDownURL = "Config/Real_lang_other.bin";
        public static string SoundLangDownURL = "Config/Sound_lang_other.bin";

        /// <summary>Reads an encrypted JSON file into T; a missing or unreadable file gives default(T).</summary>
        public static T FileExcelParseData<T>(string path) => LanguageHelper.FileExcelParseData<T>(path);

        /// <summary>Downloads key of bucketName into cachePath and parses it; default(T) when the download fails.</summary>
        public static async Task<T> DownloadParseData<T>(string bucketName, string key, string cachePath)
        {
            return await VoiceOssHelp.DownloadAsync(key, cachePath, bucketName: bucketName) ? FileExcelParseData<T>(cachePath) : default;
        }

        public static async Task DownLangConfig()
        {
            string versionPath = PathUtils.CreatUserFilePath(ConsTrans.Version_Name, ConsTrans.VersionDirctName);
            string realPath = PathUtils.CreatUserFilePath(ConsTrans.Real_langName, ConsTrans.VoiceDirctName);
            string soundPath = PathUtils.CreatUserFilePath(ConsTrans.Sound_langName, ConsTrans.VoiceDirctName);
            string cachedVersion = File.Exists(versionPath) ? JsonConvert.DeserializeObject<VersionModel>(File.ReadAllText(versionPath))?.version : null;
            if (await VoiceOssHelp.DownloadAsync(VersionDownURL, versionPath + ".new"))
            {
                string version = JsonConvert.DeserializeObject<VersionModel>(File.ReadAllText(versionPath + ".new"))?.version;
                LanguageHelper.IsNeedUpLoad = version != cachedVersion;
                if (File.Exists(versionPath))
                    File.Delete(versionPath);
                File.Move(versionPath + ".new", versionPath);
            }
            LanguageHelper.Real_langItems = !LanguageHelper.IsNeedUpLoad && File.Exists(realPath)
                ? FileExcelParseData<DynamicVoiceGroups>(realPath)
                : await DownloadParseData<DynamicVoiceGroups>(VoiceOssHelp.BucketName, RealLangDownURL, realPath);
            LanguageHelper.Sound_langItems = !LanguageHelper.IsNeedUpLoad && File.Exists(soundPath)
                ? FileExcelParseData<DynamicVoiceGroups>(soundPath)
                : await DownloadParseData<DynamicVoiceGroups>(VoiceOssHelp.BucketName, SoundLangDownURL, soundPath);
        }
    }
}

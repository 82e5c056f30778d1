/*
 * Reaches the app's storage bucket: catalogues, cover pictures, sound effects, voice models, the
 * control sounds and feedback pictures. Every file is downloaded to a ".tmp" file first and moved
 * to its place when complete, so progress 100 is reported only once the file is there. Failures
 * are reported through the callbacks (isFail, or 0 percent) instead of being thrown. The local
 * folders all sit under the app folder that PathUtils builds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Aliyun.OSS;
using Aliyun.OSS.Common;
using Torlavex.AppBase;
using VoiceChanger.Common.Help;
using VoiceChanger.Common.Helper;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.Enums;

namespace VoiceChanger.Shell.Tools
{
    public static class VoiceOssHelp
    {
        public delegate void DownloadProgressHandler(string key, long downloaded, long total, bool isFail);

        public static string Endpoint = "https://oss-cn-hangzhou.aliyuncs.com";
        public static string AccessKeyId = "YOUR_OSS_ACCESS_KEY_ID";
        public static string BucketName = "windows-voicechange";
        public static string UploadBucketName = "windows-voicechange-feedback";

        public static string LocalDownloadPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoicePicDirctName);
        public static string LocalDownAIloadPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceAIPicDirctName);
        public static string mp3DownloadPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceMp3DirctName);
        public static string MusicDownloadPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceMusicDirctName);
        public static string OnnxDownloadPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName);
        public static string OnnxTempDownloadPath = PathUtils.CreateFileDirectoryIfNeed(Path.Combine(ConsTrans.VoiceOnnxDirctName, ConsTrans.VoiceOnnxTempDirctName));
        public static string OnnxTempCopyDownloadPath = PathUtils.CreateFileDirectoryIfNeed(Path.Combine(ConsTrans.VoiceOnnxDirctName, ConsTrans.VoiceOnnxCopyTempDirctName));

        private static IOss _client;

        /// <summary>The client is made on first use with the secret the framework hands out.</summary>
        public static async Task<IOss> GetClientAsync()
        {
            if (_client == null)
            {
                string secret = await AppManager.Current.GetAliOssAccessSecretKeyAsync(AccessKeyId, "YOUR_APP_SECRET");
                _client = new OssClient(Endpoint, AccessKeyId, secret, new ClientConfiguration());
            }
            return _client;
        }

        /// <summary>
        /// Downloads one object to localPath, reporting (downloaded, total) on the way; returns false
        /// on any failure and leaves no file behind.
        /// </summary>
        public static async Task<bool> DownloadAsync(string key, string localPath, Action<long, long> progress = null, string bucketName = null)
        {
            bucketName ??= BucketName;
            string tempPath = localPath + ".tmp";
            try
            {
                var client = await GetClientAsync();
                long total = client.GetObjectMetadata(bucketName, key).ContentLength;
                Directory.CreateDirectory(Path.GetDirectoryName(localPath));
                using (var obj = client.GetObject(new GetObjectRequest(bucketName, key)))
                using (var file = File.Create(tempPath))
                {
                    var buffer = new byte[81920];
                    long done = 0;
                    int read;
                    while ((read = await obj.Content.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await file.WriteAsync(buffer, 0, read);
                        done += read;
                        if (done < total)
                            progress?.Invoke(done, total);
                    }
                }
                if (File.Exists(localPath))
                    File.Delete(localPath);
                File.Move(tempPath, localPath);
                progress?.Invoke(total, total);
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error($"OSS_DOWNLOAD_FAILED | {key}", ex);
                if (File.Exists(tempPath))
                    File.Delete(tempPath);
                return false;
            }
        }

        /// <summary>
        /// Fetches the cover of each item into LocalDownloadPath and points the item's Cover at it.
        /// </summary>
        public static async Task DownloadPicToCacheAsync(List<VoiceItem> items)
        {
            foreach (var item in items.ToArray())
            {
                if (string.IsNullOrEmpty(item.Cover) || Path.IsPathRooted(item.Cover))
                    continue;
                string localPath = Path.Combine(LocalDownloadPath, item.Cover);
                if (File.Exists(localPath) || await DownloadAsync("web/VoiceChanage/icon/" + item.Cover, localPath))
                    item.Cover = localPath;
            }
        }

        /// <summary>Fetches each icon named by its Id from prefix into localFolder.</summary>
        public static async Task PublishDownloadPicToCacheAsync(List<VoiceIconItem> items, string prefix, string localFolder)
        {
            foreach (var item in items)
                await DownloadAsync(prefix + item.Id, Path.Combine(localFolder, item.Id));
        }

        /// <summary>Fetches the control sounds that are not in the music folder yet.</summary>
        public static async Task DownLoadControlMusic()
        {
            foreach (ControlMusicType type in Enum.GetValues(typeof(ControlMusicType)))
            {
                string localPath = ControlMusicPath(type);
                if (!File.Exists(localPath))
                    await DownloadAsync("Music/" + Path.GetFileName(localPath), localPath);
            }
        }

        public static string ControlMusicPath(ControlMusicType type) => Path.Combine(MusicDownloadPath, type + ".wav");

        /// <summary>
        /// Sound effects: key "SoundEffect/&lt;name&gt;" goes to mp3DownloadPath under the rewritten
        /// base name that PathUtils.IsNeedToDown looks for (the item's RealFileName).
        /// </summary>
        public static async Task DownloadFileWithProgressAsync(string key, DownloadProgressHandler handler)
        {
            bool ok = await DownloadAsync(key, Path.Combine(mp3DownloadPath, StoredName(key)),
                (done, total) => handler?.Invoke(key, done, total, false));
            if (!ok)
                handler?.Invoke(key, 0, 0, true);
        }

        /// <summary>
        /// Voice model archives go to OnnxTempDownloadPath under the rewritten base name that
        /// PathUtils.IsNeedToDownZip looks for; a failure reports 0 percent.
        /// </summary>
        public static Task DownloadOnnxFileWithProgressAsync(string key, Action<StreamTransferProgressArgs> progress) =>
            DownloadWithArgsAsync(key, Path.Combine(OnnxTempDownloadPath, StoredName(key)), progress);

        private static string StoredName(string key) => AlphaNumericObfuscator.subObfuscate(key) + Path.GetExtension(key).ToLower();

        /// <summary>The base model archive goes to OnnxDownloadPath under its own name.</summary>
        public static Task DownloadOnnxBaseFileWithProgressAsync(string key, Action<StreamTransferProgressArgs> progress) =>
            DownloadWithArgsAsync(key, Path.Combine(OnnxDownloadPath, Path.GetFileName(key)), progress);

        private static async Task DownloadWithArgsAsync(string key, string localPath, Action<StreamTransferProgressArgs> progress)
        {
            long last = 0;
            bool ok = await DownloadAsync(key, localPath, (done, total) =>
            {
                progress?.Invoke(new StreamTransferProgressArgs(done - last, done, total));
                last = done;
            });
            if (!ok)
                progress?.Invoke(new StreamTransferProgressArgs(0, 0, 0));
        }

        /// <summary>Uploads a feedback picture under a new unique name.</summary>
        public static async Task<OssUploadResult> UpLoadPicToOss(string filePath)
        {
            string objectName = $"feedback/{Guid.NewGuid():N}{Path.GetExtension(filePath).ToLower()}";
            try
            {
                var client = await GetClientAsync();
                using (var file = File.OpenRead(filePath))
                    client.PutObject(UploadBucketName, objectName, file);
                return new OssUploadResult { Success = true, ObjectName = objectName };
            }
            catch (Exception ex)
            {
                return new OssUploadResult { Success = false, ErrorMessage = ex.Message };
            }
        }
    }
}

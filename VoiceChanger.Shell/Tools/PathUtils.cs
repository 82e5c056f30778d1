/*
 * Keeps the user's voice lists as JSON arrays that are encrypted and written to files under a
 * folder in the roaming application-data directory, and finds where a sound or model file already
 * sits on disk. Every save method runs the same cycle: check the file, parse the whole list,
 * change it in memory, then serialize, encrypt and rewrite the entire file. The getters parse the
 * same files back, and all but the hotkey getter pass each entry through a resolve helper. Readers
 * and savers swallow every exception, so a failure shows up only as an empty list or an unchanged
 * file. The two path resolvers try a fixed order of download folders and return an empty string
 * when no existing file is found.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Utils;

namespace VoiceChanger.Shell.Tools
{
    /// <summary>
    /// All members are static and hold no state between calls; the file path for each list is
    /// always supplied by the caller.
    /// </summary>
    public class PathUtils
    {
        /// <summary>
        /// Name of the subfolder under the application-data root that holds everything this class
        /// creates, e.g. %AppData%\TorlavexVoiceChange.
        /// </summary>
        public static readonly string AppName = "TorlavexVoiceChange";
        #region 创建对应成品文件夹
        /// <summary>
        /// Returns the roaming application-data folder of the current Windows user, the base for
        /// every path built here.
        /// </summary>
        public static string GetRootFolder()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        }

        /// <summary>
        /// Builds an absolute path for a file inside the app folder. The directory is created first
        /// even when no file name is given, so a call with only a directory name still makes sure
        /// it exists.
        /// </summary>
        public static string CreatUserFilePath(string fileName, string directoryName)
        {
            string absoluteDirectoryPath = CreateFileDirectoryIfNeed(directoryName);
            // A null or empty file name yields an empty string rather than the bare directory
            // path.
            if (string.IsNullOrEmpty(fileName))
                return "";
            return Path.Combine(absoluteDirectoryPath, fileName);
        }

        /// <summary>
        /// Ensures that the app folder, or a subfolder of it, exists and returns its absolute path.
        /// Example: "Images" gives %AppData%\TorlavexVoiceChange\Images, and null or "" gives the
        /// app folder itself.
        /// </summary>
        public static string CreateFileDirectoryIfNeed(string directoryName)
        {
            string rootFolder = GetRootFolder();
            var voiceFileDirectory = Path.Combine(rootFolder, AppName);

            // Without a directory name the path stays at the app folder level.
            if (!string.IsNullOrEmpty(directoryName))
            {
                voiceFileDirectory = Path.Combine(voiceFileDirectory, directoryName);
            }
            // Directory.CreateDirectory does nothing when the folder already exists. If creation
            // fails, the path is still returned, so callers cannot tell whether the folder is
            // really there.
            try
            {
                Directory.CreateDirectory(voiceFileDirectory);
                return voiceFileDirectory;
            }
            catch (Exception e)
            {
                return voiceFileDirectory;
            }
        }

        /// <summary>
        /// Copies a file into a subfolder of the app folder and keeps its file name. On success it
        /// returns the new full path; on any failure, such as a missing source or an invalid path,
        /// it returns null.
        /// </summary>
        public static string CopyToTempFolder(string sourcePath, string copyDir)
        {
            try
            {
                string rootFolder = CreateFileDirectoryIfNeed(copyDir);
                var fileName = Path.GetFileName(sourcePath);
                var targetPath = Path.Combine(rootFolder, fileName);
                // The true argument overwrites an existing copy with the same name, so repeated
                // calls always leave the latest source in place.
                File.Copy(sourcePath, targetPath, true);
                return targetPath;
            }
            catch (Exception e)
            {
                return null;
            }
        }


        // 获取用户当前路径下的所有图片，并返回文件名列表
        public static List<string> GetAllImageNamesInFolder(string folderPath, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {

            // A missing folder yields null rather than an empty list, so callers must check for
            // both.
            if (!Directory.Exists(folderPath))
            {
                return null;
            }
            // Extensions are compared after lower-casing, so "photo.PNG" matches ".png". A file
            // with no extension gives "" and is skipped.
            var imageExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

            // Only bare file names are returned. With SearchOption.AllDirectories, files of the
            // same name in different subfolders appear as separate, identical entries, and their
            // folders are lost.
            return Directory.EnumerateFiles(folderPath, "*.*", searchOption)
                .Where(file => imageExtensions.Contains(Path.GetExtension(file).ToLower()))
                .Select(file => Path.GetFileName(file))
                .ToList();
        }
        #endregion

        #region 收藏逻辑和最近使用逻辑
        /// <summary>
        /// Adds the item to the favourites file or removes it, depending on its IsFavour flag, and
        /// rewrites the whole encrypted list.
        /// </summary>
        public static void SaveFavourtyData(VoiceItem item, string locationPath)
        {
            try
            {
                // When the file is missing or empty (a write below that failed after truncating
                // it), a new file is written only for an item that is being favourited;
                // un-favouriting creates nothing.
                if (File.Exists(locationPath) && new FileInfo(locationPath).Length > 0)
                {
                    string jsonString = File.ReadAllText(locationPath);
                    // The text read here only serves as an emptiness check.
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        // The list is parsed from the path by the helper, not from the text just
                        // read. A null result is replaced by an empty list so the add or remove
                        // below still works.
                        List<VoiceItem> voiceItems = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        if (voiceItems == null)
                            voiceItems = new List<VoiceItem>();
                        // A favourite is appended at the end, so the file keeps the order in which
                        // items were favourited.
                        if (item.IsFavour)
                        {
                            voiceItems.Add(item);
                        }
                        else
                        {
                            // Only the first entry with a matching Id is removed. The break ends
                            // the loop before the enumerator sees the changed list, which would
                            // otherwise throw.
                            if (voiceItems.Count() > 0)
                            {
                                foreach (var voiceItem in voiceItems)
                                {
                                    if (voiceItem.Id.Equals(item.Id))
                                    {
                                        voiceItems.Remove(voiceItem);
                                        break;
                                    }
                                }
                            }
                        }
                        // FileMode.Create empties an existing file as soon as it opens, before the
                        // list is serialized and encrypted, so an exception in either step leaves
                        // an empty file. FileShare.None blocks other opens of the file until the
                        // write ends.
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
                else
                {
                    List<VoiceItem> voiceItems = new List<VoiceItem>();
                    // Un-favouriting an item when no file exists has nothing to remove, so no
                    // write happens.
                    if (item.IsFavour)
                    {
                        voiceItems.Add(item);
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Reads the favourites back. A missing file, an empty file and any failure all give an
        /// empty list, so the caller never receives null.
        /// </summary>
        public static List<VoiceItem> getFaviourtyData(string locationPath)
        {
            try
            {
                if (File.Exists(locationPath))
                {
                    string str = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(str))
                    {
                        // If the parser returns null, the Select call below throws and the catch
                        // turns that into an empty list.
                        var dtos = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        // Each stored item is passed through
                        // VoiceItemResolveHelp.CreatVoiceItemResolve, so callers get the resolved
                        // form and not the raw deserialized object.
                        return dtos.Select(dto => VoiceItemResolveHelp.CreatVoiceItemResolve(dto)).ToList();
                    }
                    else
                    {
                        return new List<VoiceItem>();
                    }
                }
                else
                {
                    return new List<VoiceItem>();
                }
            }
            catch (Exception e)
            {
                return new List<VoiceItem>();
            }
        }
        /// <summary>
        /// Records the item as the most recently used one. It keeps a list of at most six entries,
        /// newest first, and marks the item as the selected entry.
        /// </summary>
        public static void SaveRecentlyUsedData(VoiceItem item, string locationPath)
        {
            try
            {
                // The flag is set on the caller's object itself, so it is also changed outside
                // this method and is saved with the item.
                item.IsSelected = true;
                // An empty file (a write below that failed after truncating it) is started anew
                // like a missing one.
                if (File.Exists(locationPath) && new FileInfo(locationPath).Length > 0)
                {
                    string jsonString = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<VoiceItem> voiceItems = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        if (voiceItems == null)
                            voiceItems = new List<VoiceItem>();
                        // The loop clears IsSelected on each entry it visits until the matching Id
                        // stops it, then removes that one entry so the item can be placed at the
                        // front.
                        if (voiceItems.Count > 0)
                        {
                            foreach (var voiceItem in voiceItems)
                            {
                                voiceItem.IsSelected = false;
                                if (voiceItem.Id.Equals(item.Id))
                                {
                                    voiceItems.Remove(voiceItem);
                                    break;
                                }
                            }
                            // Move-to-front and cap: with [A,B,C,D,E,F], saving C gives
                            // [C,A,B,D,E,F]. Saving a new G gives [G,A,B,C,D,E,F], and taking the
                            // first six drops F. Add and Insert(0) give the same result on an
                            // empty list.
                            if (voiceItems.Count() > 0)
                            {
                                voiceItems.Insert(0, item);
                            }
                            else
                            {
                                voiceItems.Add(item);
                            }
                            // 取前六个数据
                            voiceItems = voiceItems.Take(6).ToList();
                        }
                        else
                        {
                            // A stored empty array skips the cap step; one item cannot exceed six
                            // anyway.
                            voiceItems.Add(item);
                        }
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
                else
                {
                    // Without a file, or with an empty one, a new file is started that holds only
                    // this item.
                    List<VoiceItem> voiceItems = new List<VoiceItem>();
                    voiceItems.Add(item);
                    using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                        var targetStr = EncryptHelp.Encrypt(str);
                        byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                        stream.Write(dataToWrite, 0, dataToWrite.Length);
                    }
                }
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Reads the recently used list in the stored order, newest first. Like the favourites
        /// getter, it resolves each entry and falls back to an empty list on a missing file, an
        /// empty file or any error.
        /// </summary>
        public static List<VoiceItem> getRecentlyUsedData(string locationPath)
        {
            try
            {
                if (File.Exists(locationPath))
                {
                    string str = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(str))
                    {
                        var dtos = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        return dtos.Select(dto => VoiceItemResolveHelp.CreatVoiceItemResolve(dto)).ToList();
                    }
                    else
                    {
                        return new List<VoiceItem>();
                    }
                }
                else
                {
                    return new List<VoiceItem>();
                }
            }
            catch (Exception e)
            {
                return new List<VoiceItem>();
            }
        }

        // 删除我的声音数据
        public static void DeletMineUsedData(VoiceItem item, string locationPath)
        {
            // Removes the first entry whose Id equals the item's Id and rewrites the file. If no
            // entry matches, the list is written back unchanged.
            try
            {
                // When the file is missing, an encrypted empty array is written, so the file
                // exists after the call even though nothing was deleted.
                if (File.Exists(locationPath))
                {
                    string jsonString = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<VoiceItem> voiceItems = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        if (voiceItems == null)
                            voiceItems = new List<VoiceItem>();
                        if (voiceItems.Count > 0)
                        {
                            foreach (var voiceItem in voiceItems)
                            {
                                // The stored entry's Id is the receiver of Equals, so a stored
                                // entry with a null Id throws here and the catch leaves the file
                                // unwritten.
                                if (voiceItem.Id.Equals(item.Id))
                                {
                                    voiceItems.Remove(voiceItem);
                                    break;
                                }
                            }
                        }
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
                else
                {
                    List<VoiceItem> voiceItems = new List<VoiceItem>();
                    using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                        var targetStr = EncryptHelp.Encrypt(str);
                        byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                        stream.Write(dataToWrite, 0, dataToWrite.Length);
                    }
                }
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Adds or re-adds a custom voice at the front of its list. Unlike the recently used list
        /// there is no limit, so the file grows with each new Id.
        /// </summary>
        public static void SaveMineUsedData(VoiceItem item, string locationPath)
        {
            try
            {
                // An empty file is started anew like a missing one.
                if (File.Exists(locationPath) && new FileInfo(locationPath).Length > 0)
                {
                    string jsonString = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<VoiceItem> voiceItems = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        if (voiceItems == null)
                            voiceItems = new List<VoiceItem>();
                        if (voiceItems.Count > 0)
                        {
                            // An existing entry with the same Id is removed first, so saving an
                            // item twice moves it to the front instead of duplicating it. Its
                            // stored data is replaced by the new object.
                            foreach (var voiceItem in voiceItems)
                            {
                                if (voiceItem.Id.Equals(item.Id))
                                {
                                    voiceItems.Remove(voiceItem);
                                    break;
                                }
                            }
                            // Either branch puts the item first: Insert(0) ahead of the remaining
                            // entries, or Add into an empty list.
                            if (voiceItems.Count() > 0)
                            {
                                voiceItems.Insert(0, item);
                            }
                            else
                            {
                                voiceItems.Add(item);
                            }
                        }
                        else
                        {
                            voiceItems.Add(item);
                        }
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
                else
                {
                    List<VoiceItem> voiceItems = new List<VoiceItem>();
                    voiceItems.Add(item);
                    using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                        var targetStr = EncryptHelp.Encrypt(str);
                        byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                        stream.Write(dataToWrite, 0, dataToWrite.Length);
                    }
                }
            }
            catch (Exception e)
            {

            }

        }
        /// <summary>
        /// Same move-to-front save as the custom voice list, but for VoiceAddKeyItem entries.
        /// Re-saving an Id replaces its old entry and places it first; there is no limit on length.
        /// </summary>
        public static void SaveAddKeyData(VoiceAddKeyItem item, string locationPath)
        {
            try
            {
                // An empty file is started anew like a missing one.
                if (File.Exists(locationPath) && new FileInfo(locationPath).Length > 0)
                {
                    string jsonString = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        List<VoiceAddKeyItem> voiceItems = DownLaodHelp.FileExcelParseData<List<VoiceAddKeyItem>>(locationPath);
                        if (voiceItems == null)
                            voiceItems = new List<VoiceAddKeyItem>();
                        if (voiceItems.Count > 0)
                        {
                            foreach (var voiceItem in voiceItems)
                            {
                                // The match uses only Id. A hotkey item whose other fields changed
                                // still replaces its predecessor.
                                if (voiceItem.Id.Equals(item.Id))
                                {
                                    voiceItems.Remove(voiceItem);
                                    break;
                                }
                            }
                            if (voiceItems.Count() > 0)
                            {
                                voiceItems.Insert(0, item);
                            }
                            else
                            {
                                voiceItems.Add(item);
                            }
                        }
                        else
                        {
                            voiceItems.Add(item);
                        }
                        using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                            var targetStr = EncryptHelp.Encrypt(str);
                            byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                            stream.Write(dataToWrite, 0, dataToWrite.Length);
                        }
                    }
                }
                else
                {
                    List<VoiceAddKeyItem> voiceItems = new List<VoiceAddKeyItem>();
                    voiceItems.Add(item);
                    using (FileStream stream = new FileStream(locationPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        string str = JsonConvert.SerializeObject(voiceItems, Formatting.Indented);
                        var targetStr = EncryptHelp.Encrypt(str);
                        byte[] dataToWrite = Encoding.UTF8.GetBytes(targetStr);
                        stream.Write(dataToWrite, 0, dataToWrite.Length);
                    }
                }
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Reads the hotkey list. It returns the parser's result as it is, without the per-item
        /// resolve step or the null replacement used elsewhere.
        /// </summary>
        public static List<VoiceAddKeyItem> getAddKeyData(string locationPath, bool isVoiceItemResolve = true)
        {
            try
            {
                if (File.Exists(locationPath))
                {
                    string str = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(str))
                    {
                        // A null parse result is passed straight to the caller here, since nothing
                        // is called on it that could throw and reach the catch.
                        return DownLaodHelp.FileExcelParseData<List<VoiceAddKeyItem>>(locationPath);
                    }
                    else
                    {
                        return new List<VoiceAddKeyItem>();
                    }
                }
                else
                {
                    return new List<VoiceAddKeyItem>();
                }
            }
            catch (Exception e)
            {
                return new List<VoiceAddKeyItem>();
            }
        }
        /// <summary>
        /// Reads the custom voice list, newest first. Each entry is resolved like the favourites
        /// and recently used entries, and every failure gives an empty list.
        /// </summary>
        public static List<VoiceItem> getMineUsedData(string locationPath, bool isVoiceItemResolve = true)
        {
            try
            {
                if (File.Exists(locationPath))
                {
                    string str = File.ReadAllText(locationPath);
                    if (!string.IsNullOrEmpty(str))
                    {
                        var dtos = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(locationPath);
                        // A null parse result makes Select throw, and the catch below turns that
                        // into an empty list.
                        return dtos.Select(dto => VoiceItemResolveHelp.CreatVoiceItemResolve(dto)).ToList();
                    }
                    else
                    {
                        return new List<VoiceItem>();
                    }
                }
                else
                {
                    return new List<VoiceItem>();
                }
            }
            catch (Exception e)
            {
                return new List<VoiceItem>();
            }
        }
        #endregion

        #region 复制图片
        /// <summary>
        /// 复制图片
        /// </summary>
        /// <param name="sourceImagePath">源文件路径</param>
        /// <param name="targetPath">目标文件路径</param>
        /// <param name="overwriteIfExists">如果目标文件已存在是否覆盖，默认为false，不覆盖</param>
        public static bool CopyImageToDirectory(string sourceImagePath, string targetPath, bool overwriteIfExists = false)
        {
            // Returns true when the image is in place at targetPath and false after showing a
            // localized error. Both failure cases report to the user themselves, so callers only
            // need the result.
            try
            {
                if (!File.Exists(sourceImagePath))
                {
                    MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error6"), true);
                    return false;
                }
                // An existing target is replaced when overwriteIfExists is set; otherwise it is
                // kept as it is and still counts as success.
                if (!File.Exists(targetPath) || overwriteIfExists)
                {
                    File.Copy(sourceImagePath, targetPath, overwriteIfExists);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any copy failure, such as a missing target folder or a denied access, shows the
                // second localized error message.
                MsgHelper.ShowError(LanguageHelper.GetValue("RealTime_music_up_error7"), true);
                return false;
            }
        }

        #endregion

        #region 共用的私有方法

        /// <summary>
        /// Maps a stored value, either a full path or a bare file name, to an existing local file,
        /// and returns "" when none is found. Folders are tried in this order: mp3 download, Onnx
        /// download, local custom voice, then the older naming scheme. The first existing file
        /// wins.
        /// </summary>
        public static string IsNeedToDown(string videoPath)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                // A value that already contains the folder path is accepted as it is if the file
                // exists. Otherwise the value is joined to the folder as a relative name.
                // Path.Combine returns its second argument when that argument is rooted, so an
                // absolute path that exists anywhere is returned by this fallback.
                if (videoPath.Contains(VoiceOssHelp.mp3DownloadPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.mp3DownloadPath, videoPath)))
                {
                    return Path.Combine(VoiceOssHelp.mp3DownloadPath, videoPath);
                }

                // 此路径保存的是zip格式
                if (videoPath.Contains(VoiceOssHelp.OnnxDownloadPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.OnnxDownloadPath, videoPath)))
                {
                    return Path.Combine(VoiceOssHelp.OnnxDownloadPath, videoPath);
                }

                // Custom voice recordings are checked last among the direct lookups, so a file of
                // the same name in either download folder takes priority.
                if (videoPath.Contains(FavourtyHelp.LocalMineVideoPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(FavourtyHelp.LocalMineVideoPath, videoPath)))
                {
                    return Path.Combine(FavourtyHelp.LocalMineVideoPath, videoPath);
                }


                #region 这里判断是为了是兼容之前的mp3数据的，让此次离线不白离线

                // Only values with ".mp3" or ".wav" are tried under the older naming scheme, and
                // only if they lie outside both folders. Contains is case-sensitive, so
                // "Voice.MP3" does not enter this branch.
                if ((videoPath.Contains(".mp3") || videoPath.Contains(".wav")) && !videoPath.Contains(VoiceOssHelp.mp3DownloadPath) && !videoPath.Contains(FavourtyHelp.LocalMineVideoPath))
                {
                    // Both parts are lower-cased before use. For "C:\x\Song.mp3", the extension is
                    // ".mp3" and the base name is "song", without its folder.
                    var extension = Path.GetExtension(videoPath.ToLower());
                    var realFileName = Path.GetFileNameWithoutExtension(videoPath.ToLower());
                    // The base name is rewritten by the helper. The result plus the original
                    // extension is the file name looked for, first in the mp3 download folder.
                    var fileName = AlphaNumericObfuscator.Obfuscate(realFileName);
                    var mp3FilePath = Path.Combine(VoiceOssHelp.mp3DownloadPath, fileName + extension);
                    if (File.Exists(mp3FilePath))
                    {
                        return mp3FilePath;
                    }
                    // The same rewritten name is then tried in the custom voice folder.
                    var mineFilePath = Path.Combine(FavourtyHelp.LocalMineVideoPath, fileName + extension);
                    if (File.Exists(mineFilePath))
                    {
                        return mineFilePath;
                    }
                }

                #endregion
            }
            // An empty string, rather than null, means no local copy exists; a null or empty input
            // also ends here.
            return "";
        }
        /// <summary>
        /// Resolves a stored path or name to an existing local file, as IsNeedToDown does, but
        /// checks the temporary Onnx folders instead of the Onnx download folder. The order is: mp3
        /// download, Onnx temp, Onnx temp copy, the rewritten name in both temp folders, then the
        /// custom voice folder. It returns "" when nothing exists.
        /// </summary>
        public static string IsNeedToDownZip(string videoPath)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                #region 这里判断是为了是兼容之前的mp3数据的，让此次离线不白离线
                // The mp3 download folder is checked first, so a sound file with the same name
                // wins over a model file in the temp folders.
                if (videoPath.Contains(VoiceOssHelp.mp3DownloadPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.mp3DownloadPath, videoPath)))
                {
                    return Path.Combine(VoiceOssHelp.mp3DownloadPath, videoPath);
                }

                #endregion

                // As with the other lookups, an absolute path that exists is returned by the
                // joined-name fallback as well, because Path.Combine keeps a rooted second
                // argument.
                if (videoPath.Contains(VoiceOssHelp.OnnxTempDownloadPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, videoPath)))
                {
                    return Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, videoPath);
                }

                // 如果是预存的formate的路径
                if (videoPath.Contains(VoiceOssHelp.OnnxTempCopyDownloadPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.OnnxTempCopyDownloadPath, videoPath)))
                {
                    return Path.Combine(VoiceOssHelp.OnnxTempCopyDownloadPath, videoPath);
                }

                // Unlike IsNeedToDown, the rewritten-name step applies to every extension, not
                // only .mp3 and .wav. For "Model.ZIP", ".zip" and "model" are used.
                var extension = Path.GetExtension(videoPath.ToLower());
                var realFileName = Path.GetFileNameWithoutExtension(videoPath.ToLower());
                // The rewritten base name plus the lower-cased extension is tried in the temp
                // folder first, then in the temp copy folder.
                var fileName = AlphaNumericObfuscator.Obfuscate(realFileName);
                if (File.Exists(Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, fileName + extension)))
                {
                    return Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, fileName + extension);
                }
                else if (File.Exists(Path.Combine(VoiceOssHelp.OnnxTempCopyDownloadPath, fileName + extension)))
                {
                    return Path.Combine(VoiceOssHelp.OnnxTempCopyDownloadPath, fileName + extension);
                }

                // The custom voice folder comes last, after the rewritten-name lookups, so those
                // take priority over a direct match here.
                if (videoPath.Contains(FavourtyHelp.LocalMineVideoPath) && File.Exists(videoPath))
                {
                    return videoPath;
                }
                else if (File.Exists(Path.Combine(FavourtyHelp.LocalMineVideoPath, videoPath)))
                {
                    return Path.Combine(FavourtyHelp.LocalMineVideoPath, videoPath);
                }
            }
            // Reached for a null or empty input, or when no folder holds the file.
            return "";
        }

        #endregion
    }
}

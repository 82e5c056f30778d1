/*
 * Wraps PathUtils storage calls for the favourite, recently used and user-added sound lists and
 * the user-added keyword list, and holds the per-user paths those lists live in. Each method
 * passes its item and path straight to one PathUtils method. The path argument decides which file
 * is read or written, not the method name. Callers pair a setter with the getter of the same list
 * and give both the same path field.
 */
using System.Collections.Generic;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools
{
    /// <summary>
    /// All paths are static field initializers, so PathUtils builds every one of them the first
    /// time any member of this class is used. The fields are not readonly, so any code can point
    /// them elsewhere.
    /// </summary>
    public static class FavourtyHelp
    {
        /// <summary>
        ///音色的本地路径
        /// </summary>
        public static string SoundLocalDownloadPath = PathUtils.CreatUserFilePath(ConsTrans.SoundFaviourtyFileName, ConsTrans.faviousDirctName);

        /// <summary>
        /// Favourites file for voice-change items; it uses the same favourites directory as the
        /// sound file and differs only in file name.
        /// </summary>
        public static string VoiceLocalDownloadPath = PathUtils.CreatUserFilePath(ConsTrans.voiceFaviourtyFileName, ConsTrans.faviousDirctName);

        /// <summary>
        /// 最近使用的xml路径
        /// </summary>
        public static string SoundRecentlyUsedPath = PathUtils.CreatUserFilePath(ConsTrans.SoundRecentlyFileName, ConsTrans.RecentlyDirctName);

        /// <summary>
        /// Recently used file for voice items, in the same recently used directory as the sound
        /// file.
        /// </summary>
        public static string VoiceRecentlyUsedPath = PathUtils.CreatUserFilePath(ConsTrans.VoiceRecentlyFileName, ConsTrans.RecentlyDirctName);

        /// <summary>
        /// 我的音效
        /// </summary>
        public static string SoundMineUsedPath = PathUtils.CreatUserFilePath(ConsTrans.SoundMineFileName, ConsTrans.MineDirctName);

        /// <summary>
        /// User-added keyword file, read by GetAddKeyData and through it by
        /// JudgeSameKeyWord.HasSameInputKeyWord.
        /// </summary>
        public static string AddKeyPath = PathUtils.CreatUserFilePath(ConsTrans.AddKeyFileName, ConsTrans.VoiceDirctName);

        /// <summary>
        /// These two hold whatever PathUtils.CreateFileDirectoryIfNeed returns for a directory name
        /// alone, with no file name joined to it.
        /// </summary>
        public static string LocalMineIconPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.MineIconDirctName);
        public static string LocalMineVideoPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.MineVideoDirctName);

        /// <summary>
        /// 设置变声收藏列表
        /// </summary>
        /// <param name="voiceItem">变声</param>
        public static void SetRealVoiceFavourty(VoiceItem voiceItem, string path)
        {
            // Both favourite setters forward to the same PathUtils.SaveFavourtyData call. Passing
            // SoundLocalDownloadPath or VoiceLocalDownloadPath is what keeps sound and voice
            // favourites in separate files.
            PathUtils.SaveFavourtyData(voiceItem, path);
        }

        /// <summary>
        /// 设置音效收藏列表
        /// </summary>
        /// <param name="voiceItem">音效</param>
        public static void SetSoundFavourty(VoiceItem voiceItem, string path)
        {
            PathUtils.SaveFavourtyData(voiceItem, path);
        }

        /// <summary>
        /// 获取收藏列表
        /// </summary>
        /// <param name="path">路径 </param>
        /// <returns>列表</returns>
        public static List<VoiceItem> GetFaviourtyData(string path)
        {
            // Read side of the favourite setters; pass the same path that was used when saving.
            return PathUtils.getFaviourtyData(path);
        }

        /// <summary>
        /// 设置最近使用列表
        /// </summary>
        /// <param name="voiceItem">音效</param>
        public static void SetSoundRecently(VoiceItem voiceItem, string path)
        {
            // Read back with GetRecentlyData using the same path, for example
            // SoundRecentlyUsedPath or VoiceRecentlyUsedPath.
            PathUtils.SaveRecentlyUsedData(voiceItem, path);
        }

        /// <summary>
        /// 获取最近使用数据
        /// </summary>
        /// <param name="path">路径 </param>
        /// <returns>列表</returns>
        public static List<VoiceItem> GetRecentlyData(string path)
        {
            return PathUtils.getRecentlyUsedData(path);
        }

        /// <summary>
        /// 设置自己音乐列表
        /// </summary>
        /// <param name="voiceItem">音效</param>
        public static void SetSoundMineMusic(VoiceItem voiceItem, string path)
        {
            PathUtils.SaveMineUsedData(voiceItem, path);
        }

        /// <summary>
        /// 设置自己添加的关键词
        /// </summary>
        /// <param name="voiceItem"></param>
        /// <param name="path"></param>
        public static void SetAddKeyData(VoiceAddKeyItem voiceItem, string path)
        {
            PathUtils.SaveAddKeyData(voiceItem, path);
        }

        /// <summary>
        /// 获取自己添加的热词
        /// </summary>
        /// <param name="path"></param>
        /// <param name="isVoiceItemResolve"></param>
        /// <returns></returns>
        public static List<VoiceChanger.Core.Models.VoiceAddKeyItem> GetAddKeyData(string path, bool isVoiceItemResolve = true)
        {
            return PathUtils.getAddKeyData(path, false);
        }

        /// <summary>
        /// 获取我的音乐数据
        /// </summary>
        /// <param name="path">路径 </param>
        /// <returns>列表</returns>
        public static List<VoiceItem> GetMineData(string path)
        {
            return PathUtils.getMineUsedData(path, true);
        }

        /// <summary>
        /// 删除数据
        /// </summary>
        /// <param name="voiceItem"></param>
        /// <param name="path"></param>
        public static void DeletVoiceItem(VoiceItem voiceItem, string path)
        {
            // Removal always goes through PathUtils.DeletMineUsedData, whatever list path is
            // passed.
            PathUtils.DeletMineUsedData(voiceItem, path);
        }
    }
}

/*
 * Keeps app-wide values as public static fields: two shared settings in ConstainHelp, and in
 * ConsTrans the event labels, stored value names, file names and folder names. None of them is
 * const or readonly. Any code can reassign them at run time, and every reader after that sees the
 * new value.
 */
using AnalysisReport;

namespace VoiceChanger.Common.Help
{
    public static class ConstainHelp
    {
        /// <summary>
        /// One process-wide flag that starts false and keeps whatever value was last assigned until
        /// the process exits.
        /// </summary>
        public static bool IsClickDeletToInput = false;
        /// <summary>
        /// A single VipParmModel created when ConstainHelp is first used; every caller reads and
        /// changes this same object.
        /// </summary>
        public static VipParmModel VipParm = new VipParmModel();
    }

    public class ConsTrans
    {
        /// <summary>
        /// The stored strings are the values, not the field names: File_Compass_event carries
        /// File_Comprass.
        /// </summary>
        public static string File_Download_event = "File_Download";
        public static string File_Compass_event = "File_Comprass";
        public static string Onnx_Id = "base_Vector";
        public static string Down_Model = "Icon";
        /// <summary>
        /// State labels kept as strings separate from the event names above.
        /// </summary>
        public static string event_state_begin = "start";
        public static string event_state_succ = "success";
        public static string event_state_fail = "fail";

        /// <summary>
        /// Names under which values are stored; changing one leaves values saved under the old name
        /// out of reach.
        /// </summary>
        public static string ExeDownSerectName = "DownSerectName";
        public static string Regist_score_Name = "scoreShow";
        public static string Regist_score_CurrentName = "scoreDayTime";
        public static string Regist_click_score_Name = "click_score";
        public static string Free_active_Name = "free_active_time";
        public static string Regist_float_Show = "floatShow";
        public static string Regist_float_AskShow = "floatAskShow";
        /// <summary>
        /// 微软商店领取免费试用次数注册项标识
        /// </summary>
        public static string MicrosoftTrialClaimed = "microsoft_trial_claimed";

        public static string OtherGroupId = "OtherGroupId";
        
        /// <summary>
        /// Data file names include their .bin or .json extension, so code joining them to a folder
        /// adds none.
        /// </summary>
        public static string VoiceFileName = "voiceChangeData_other.bin";
        public static string VoiceAIFileName = "voiceChangeData_AI.bin";
        public static string SoundAIFileName = "voiceChangeData_Sound_other.bin";
        public static string AmbientFileName = "sceneData.bin";//场景文件名
        public static string SoundFaviourtyFileName = "soundfaviourty.bin";
        public static string voiceFaviourtyFileName = "voicefaviourty.bin";
        public static string Real_langName = "Real_lang_other.bin";
        public static string Sound_langName = "Sound_lang_other.bin";
        public static string Version_Name = "version.json";
        public static string Free_ActiveName = "freeActive.bin";
        /// <summary>
        /// 音等最近使用的数据
        /// </summary>
        public static string SoundRecentlyFileName = "soundRecently.bin";
        /// <summary>
        /// 变音等最近使用的数据
        /// </summary>
        public static string VoiceRecentlyFileName = "voiceRecently.bin";
        /// <summary>
        /// 音效 我的
        /// </summary>
        public static string SoundMineFileName = "soundMine.bin";

        public static string AddKeyFileName = "addKey.bin";
        public static string VoiceIconName = "voiceChangeData_icons.json";
        public static string VoiceAIIconName = "voiceChangeData_AIicons.json";
        public static string OnnxFileName = "local_dmVjLTc2OC";

        /// <summary>
        /// Folder names only, with no separators or parent path.
        /// </summary>
        public static string VoicePicDirctName = "soundThumb";
        public static string VoiceAIPicDirctName = "AIThumb";
        public static string VoiceMusicDirctName = "Music";
        public static string VoiceMp3DirctName = "NetVi";

        public static string VoiceOnnxDirctName = "NetOx";
        /// <summary>
        /// 存放文件目录名
        /// </summary>
        public static string VoiceOnnxTempDirctName = "Temp";

        public static string VoiceOnnxCopyTempDirctName = "CopyTemp";
        /// <summary>
        /// 场景图片存放
        /// </summary>
        public static string AmbientDirctName = "Ambient";
        /// <summary>
        /// 本地资源存放目录
        /// </summary>
        public static string VoiceDirctName = "voiceChangeData";

        public static string VersionDirctName = "version";
        /// <summary>
        /// 收藏的文件名
        /// </summary>
        public static string faviousDirctName = "favious";
        /// <summary>
        /// 最近使用的文件名
        /// </summary>
        public static string RecentlyDirctName = "recently";
        /// <summary>
        /// 用户导入已验证可用的音效目录
        /// </summary>
        public static string MineDirctName = "Mine";
        /// <summary>
        /// 用户自定义图标 未验证可用的音效目录
        /// </summary>
        public static string MineIconDirctName = "MineIcon";

        public static string MineVideoDirctName = "MineVideo";
    }
}

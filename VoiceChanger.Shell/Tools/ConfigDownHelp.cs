/*
 * Builds the app's in-memory voice, sound and free-trial catalogs, and fetches the icon lists and
 * the AI model archive. Each catalog is read from its cached user file when present; otherwise it
 * is downloaded from the storage bucket with that cache path passed along, and the download
 * outcome is reported as an analytics event. DownConfigInit must load the free-trial map before
 * the voice list, because the voice pass joins against LimitActiveList. Favourites and extra
 * keywords from FavourtyHelp are merged into every voice and sound item. Results live in static
 * properties shared by the whole app, and DownSystemOnnx reports download and unpack progress
 * through BaseOnnxProgressAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using VoiceChanger.AnalysisReport;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Zip;
using Application = System.Windows.Application;

namespace VoiceChanger.Shell.Tools;

public static class ConfigDownHelp
{
    /// <summary>
    /// Raised with (percent, ok) by DownSystemOnnx. Progress below 100 is posted through the UI
    /// dispatcher. The call at 100 arrives only after extraction, with ok false if unpacking or the
    /// cleanup after it fails.
    /// </summary>
    public static event Action<int, bool> BaseOnnxProgressAction;
    /// <summary>
    /// Voice and sound items whose cover image is not yet in VoiceOssHelp.LocalDownloadPath;
    /// DownConfigInit only appends here, so each run adds its uncovered items again.
    /// </summary>
    public static List<VoiceItem> ConverItem { get; set; } = new List<VoiceItem>();
    public static List<VoiceItem> VoiceItems { get; set; }
    public static List<VoiceItem> VoiceAIItems { get; set; }
    public static List<VoiceItem> SoundItems { get; set; }

    public static DynamicActiveVoiceItem? FreeActiveItems { get; set; }

    /// <summary>
    /// First holds the raw "Free" entries from the free-trial map, then DownConfigInit swaps it for
    /// the matching objects from VoiceItems.
    /// </summary>
    public static List<VoiceItem>? LimitActiveList { get; set; }

    public static List<VoiceIconItem>? VoiceIconItems { get; set; }
    public static List<VoiceIconItem>? VoiceAIIconItems { get; set; }
    public static List<AmbientSound> AmbientSounds { get; set; } = new List<AmbientSound>();

    public static ObservableCollection<VoiceItem> RealTimeVoiceObser = new();

    /// <summary>
    /// Object keys inside BucketName; each is paired with a cache file under the user voice
    /// directory when it is downloaded.
    /// </summary>
    public static string VoiceDownURL = "Config/voiceChangeData_other_New.bin";
    public static string Voice_AI_DownURL = "web/VoiceChanage/Config/voiceChangeData_AI.json";
    public static string SoundDownURL = "Config/voiceChangeData_Sound_other_New.bin";
    public static string FreeActiveURL = "Config/freeActive.bin";
    public static string Voice_Icon_DownURL = "web/VoiceChanage/Config/voiceChangeData_icons.json";
    public static string Voice_AIIcon_DownURL = "web/VoiceChanage/Config/voiceChangeData_AIicons.json";
    public static string BucketName = "windows-voicechange";
    public static string SceneDownURL = "Config/sceneData.bin";


    public static string OnnxURL = "web/VoiceChanage/Onnx/vec-768-layer-12.onnx";


    /// <summary>
    /// Loads the free-trial map, the voice catalog and the sound catalog in that order. A voice or
    /// sound catalog that comes back null leaves VoiceItems or SoundItems as they were.
    /// </summary>
    public static async Task DownConfigInit()
    {

        DynamicActiveVoiceItem ActiveVoiceItemDic = new DynamicActiveVoiceItem();
        // The cache is used only when the file exists and LanguageHelper.IsNeedUpLoad is false;
        // otherwise the catalog is downloaded again even if a cached copy exists.
        if (File.Exists(PathUtils.CreatUserFilePath(ConsTrans.Free_ActiveName, ConsTrans.VoiceDirctName))
           && !LanguageHelper.IsNeedUpLoad)
        {
            ActiveVoiceItemDic = LanguageHelper.FileExcelParseData<DynamicActiveVoiceItem>(PathUtils.CreatUserFilePath(ConsTrans.Free_ActiveName, ConsTrans.VoiceDirctName));
        }
        else
        {
            ActiveVoiceItemDic = await DownLaodHelp.DownloadParseData<DynamicActiveVoiceItem>(BucketName, FreeActiveURL, PathUtils.CreatUserFilePath(ConsTrans.Free_ActiveName, ConsTrans.VoiceDirctName));
            if (ActiveVoiceItemDic != null)
            {
                // Success and failure events are sent only on the download path, never when the
                // cache is read.
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_Free_Active", "succ", "", "");
            }
            else
            {
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_Free_Active", "fail", "", "");
            }
        }
        FreeActiveItems = ActiveVoiceItemDic;

        // Only the "Free" key is read; other keys stay in FreeActiveItems but are not used here.
        if (FreeActiveItems != null && FreeActiveItems.Count() > 0)
        {
            if (FreeActiveItems.Keys.Contains("Free"))
            {
                LimitActiveList = FreeActiveItems["Free"];
            }
        }

        List<VoiceItem> VoiceItems_org = new List<VoiceItem>();
        if (File.Exists(PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName))
            && !LanguageHelper.IsNeedUpLoad)
        {
            VoiceItems_org = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName));
        }
        else
        {
            VoiceItems_org = await DownLaodHelp.DownloadParseData<List<VoiceItem>>(BucketName, VoiceDownURL, PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName));
            if (VoiceItems_org != null)
            {
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_RealData", "succ", "", "");
            }
            else
            {
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_RealData", "fail", "", "");
            }
        }

        // ToDictionary throws ArgumentException if two saved favourites share an Id, which aborts
        // the whole load.
        List<VoiceItem> faviourtyList_voice = FavourtyHelp.GetFaviourtyData(FavourtyHelp.VoiceLocalDownloadPath);
        var faviourtyList_voiceDict = faviourtyList_voice.ToDictionary(item => item.Id);
        // Extra keywords are matched to items by Id in CompareAddKey; the same list serves voices
        // and sounds.
        List<VoiceAddKeyItem> addkeyList = FavourtyHelp.GetAddKeyData(FavourtyHelp.AddKeyPath, false);
        if (VoiceItems_org != null)
        {
            VoiceItems = VoiceItems_org.Select(dto =>
            {
                var item = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);
                if (addkeyList != null && addkeyList.Count() > 0)
                {
                    var result = CompareAddKey(dto, addkeyList);
                    // An empty result means no match, so the AddKeyWord set by the resolver is
                    // kept.
                    if (!string.IsNullOrEmpty(result))
                    {
                        item.AddKeyWord = result;
                    }
                }
                item.IsFavour = faviourtyList_voiceDict.ContainsKey(item.Id);
                // If the cover file is already cached, Cover is replaced by its full local path;
                // otherwise Cover keeps the catalog value and the item is queued in ConverItem.
                var imagename = dto.Cover; 
                var imagepaht = Path.Combine(VoiceOssHelp.LocalDownloadPath, imagename); 
                if (!File.Exists(imagepaht))
                {
                    ConverItem.Add(item);
                }
                else
                {
                    item.Cover = imagepaht;
                }
                return item;
            }).ToList();

            if (LimitActiveList != null)
            {
                // Inner join on Id: free entries without a matching voice are dropped, and an Id
                // listed twice yields the same voice twice. Example: voices 1, 2, 3 with free
                // entries 2, 5 give a list holding only voice 2, which is then flagged
                // IsFreeActive.
                var result = VoiceItems.Join(LimitActiveList, v => v.Id, l => l.Id, (v, l) => v).ToList();
                if (result != null)
                {
                    foreach (var item_free in result)
                    {
                        item_free.IsFreeActive = true;
                    }
                }
                // From here LimitActiveList holds the same objects as VoiceItems, so a later
                // change to an item shows in both lists.
                LimitActiveList = result;
            }
        }

        List<VoiceItem> SoundItems_org = new List<VoiceItem>();
        // Sounds follow the same cache-or-download rule as voices but get no free-trial flag.
        if (File.Exists(PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName)) && !LanguageHelper.IsNeedUpLoad)
        {
            SoundItems_org = DownLaodHelp.FileExcelParseData<List<VoiceItem>>(PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName));
        }
        else
        {
            SoundItems_org = await DownLaodHelp.DownloadParseData<List<VoiceItem>>(BucketName, SoundDownURL, PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName));
            if (SoundItems_org != null)
            {
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_SoundData", "succ", "", "");
            }
            else
            {
                AnalysisReportHelper.ReportPageCustomEvent("downLoad_SoundData", "fail", "", "");
            }
        }
        // Sound favourites come from a store separate from voice favourites, and the same
        // duplicate-Id rule applies.
        List<VoiceItem> faviourtyList = FavourtyHelp.GetFaviourtyData(FavourtyHelp.SoundLocalDownloadPath);
        var faviourtyDict = faviourtyList.ToDictionary(item => item.Id);
        if (SoundItems_org != null)
        {
            SoundItems = SoundItems_org.Select(dto =>
                    {
                        var item = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);

                        if (addkeyList != null && addkeyList.Count() > 0)
                        {
                            var result = CompareAddKey(dto, addkeyList);
                            if (!string.IsNullOrEmpty(result))
                            {
                                item.AddKeyWord = result;
                            }
                        }
                        item.IsFavour = faviourtyDict.ContainsKey(item.Id);

                        var imagename = dto.Cover; 
                        var imagepaht = Path.Combine(VoiceOssHelp.LocalDownloadPath, imagename); 
                        if (!File.Exists(imagepaht))
                        {
                            ConverItem.Add(item);
                        }
                        else
                        {
                            item.Cover = imagepaht;
                        }
                        return item;
                    })
            .ToList();
        }
    }

    /// <summary>
    /// Linear search by Id, where the first matching entry wins and an empty string means no match.
    /// Example: entries for Id 7 with keywords "a" then "b" return "a".
    /// </summary>
    public static string CompareAddKey(VoiceItem orgItem, List<VoiceAddKeyItem> list)
    {
        foreach (var item in list)
        {
            if (item.Id.Equals(orgItem.Id))
            {
                return item.AddKeyWord;
            }
        }
        return "";
    }

    /// <summary>
    /// Loads the voice and AI icon lists, then downloads AI icons missing from the local folder.
    /// Unlike DownConfigInit, it always uses a cached list when its file exists, whatever
    /// IsNeedUpLoad says.
    /// </summary>
    public static async Task DownIconInit()
    {
        if (File.Exists(PathUtils.CreatUserFilePath(ConsTrans.VoiceIconName, ConsTrans.VoiceDirctName)))
        {
            VoiceIconItems = DownLaodHelp.FileExcelParseData<List<VoiceIconItem>>(PathUtils.CreatUserFilePath(ConsTrans.VoiceIconName, ConsTrans.VoiceDirctName));
        }
        else
        {
            VoiceIconItems = await DownLaodHelp.DownloadParseData<List<VoiceIconItem>>(BucketName, Voice_Icon_DownURL, PathUtils.CreatUserFilePath(ConsTrans.VoiceIconName, ConsTrans.VoiceDirctName));
        }

        if (File.Exists(PathUtils.CreatUserFilePath(ConsTrans.VoiceAIIconName, ConsTrans.VoiceDirctName)))
        {
            VoiceAIIconItems = DownLaodHelp.FileExcelParseData<List<VoiceIconItem>>(PathUtils.CreatUserFilePath(ConsTrans.VoiceAIIconName, ConsTrans.VoiceDirctName));
        }
        else
        {
            VoiceAIIconItems = await DownLaodHelp.DownloadParseData<List<VoiceIconItem>>(BucketName, Voice_AIIcon_DownURL, PathUtils.CreatUserFilePath(ConsTrans.VoiceAIIconName, ConsTrans.VoiceDirctName));
        }

        // Each item Id is checked against the names returned by the folder scan, so a local file
        // counts only if that name equals the Id. The voice icon list is loaded but not checked
        // here.
        if (VoiceAIIconItems != null && VoiceAIIconItems.Count() != 0)
        {
            var imageNames = PathUtils.GetAllImageNamesInFolder(VoiceOssHelp.LocalDownAIloadPath,SearchOption.TopDirectoryOnly);
            var missingInLocal = VoiceAIIconItems
             .Where(item => !imageNames.Contains(item.Id))
             .ToList();

            if (missingInLocal != null && missingInLocal.Count > 0)
            {
                // Only the missing items are passed, each fetched from the AIicon prefix into
                // LocalDownAIloadPath.
                await VoiceOssHelp.PublishDownloadPicToCacheAsync(missingInLocal, "web/VoiceChanage/AIicon/", VoiceOssHelp.LocalDownAIloadPath);
            }
        }
    }

    /// <summary>
    /// archiveName names the archive: it is fetched from Onnx/&lt;name&gt;, looked for under the
    /// ONNX directory and unpacked there. Nothing happens when the extracted model file already
    /// exists, so a run whose extraction failed starts over on the next call.
    /// </summary>
    public static async Task DownSystemOnnx(string archiveName)
    {
        var resultPath = PathUtils.CreatUserFilePath(ConsTrans.OnnxFileName, ConsTrans.VoiceOnnxDirctName);

        if (!File.Exists(resultPath))
        {
            AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, "AiModel", ConsTrans.event_state_begin, ConsTrans.OnnxFileName);
            await VoiceOssHelp.DownloadOnnxBaseFileWithProgressAsync($"Onnx/{archiveName}", (args) =>
            {

                int progress = args.PercentDone;
                // Below 100 the percentage is only forwarded; at 100 the archive is unpacked, and
                // the final event call carries the unpack result instead.
                if (progress >= 100)
                {
                    AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Download_event, "AiModel", ConsTrans.event_state_succ, ConsTrans.OnnxFileName);
                    var TempPath = PathUtils.CreatUserFilePath(archiveName, ConsTrans.VoiceOnnxDirctName);
                    var extractPath = PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName);

                    // Extraction is started on the UI dispatcher, and its completion callback
                    // raises BaseOnnxProgressAction without posting again.
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        var archiveFile = new Zip.SevenZipWarpper.ArchiveFile { FilePath = TempPath };

                        AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, "AiModel", ConsTrans.event_state_begin, ConsTrans.OnnxFileName);

                        Zip.SevenZipWarpper.SevenZip.TryDecompress(archiveFile, extractPath, null, null, null, (issuccecc) =>
                        {
                            if (issuccecc == true)
                            {
                                // A throw from the delete or from a subscriber turns the result
                                // into a failure, so a failure event can follow the success event
                                // already sent for the same extraction.
                                try
                                {
                                    AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, "AiModel", ConsTrans.event_state_succ, ConsTrans.OnnxFileName);
                                    BaseOnnxProgressAction?.Invoke(progress, true);
                                    if (File.Exists(TempPath))
                                    {
                                        File.Delete(TempPath);
                                    }
                                }
                                catch (Exception e)
                                {
                                    AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, "AiModel", ConsTrans.event_state_fail, ConsTrans.OnnxFileName);
                                    BaseOnnxProgressAction?.Invoke(progress, false);
                                }
                            }
                            else
                            {
                                AnalysisReportHelper.SendDownFileCustomEvent(ConsTrans.File_Compass_event, "AiModel", ConsTrans.event_state_fail, ConsTrans.OnnxFileName);
                                BaseOnnxProgressAction?.Invoke(progress, false);
                            }
                        });
                    });
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(() =>
                    {
                        BaseOnnxProgressAction?.Invoke(progress, true);
                    });
                }
            });
        }
    }
}

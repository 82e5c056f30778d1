/*
 * Loads the voice catalogue and the sound-effect catalogue, and turns them into category groups
 * for the UI. Each catalogue is downloaded once and cached in ConfigDownHelp.VoiceItems or
 * ConfigDownHelp.SoundItems, so later calls reuse the list without downloading again. While
 * loading, each item passes through VoiceItemResolveHelp, gets its cover joined to the local
 * download folder, and takes a hotkey label from the add-key file by matching Id. Every list
 * handed out passes through FilterRiskElements first, which hides risky items unless the remote
 * configuration allows them. GetTotleList and GetSoundTotleList build the group lists, each headed
 * by a default group that the search filters treat as show-all.
 */
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Models;
using VoiceChanger.Shell.ViewModels;

namespace VoiceChanger.Shell.Tools
{
    public static class RealsTimesHelp
    {
        /// <summary>
        /// Both paths are built from the application base directory, so they point inside the
        /// install folder's Tools subfolder rather than a per-user location.
        /// </summary>
        public static string DataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Tools", "RealTimesData.json"));
        public static string SortPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Tools", "RealTimeSort.json"));
        /// <summary>
        /// Only downloads when the shared voice cache is empty; GetRealTimeDataAsync fills the same
        /// cache, so whichever runs first does the download. Any exception returns null here, while
        /// the async loaders return an empty list, so callers must check for null. A null download
        /// result also ends up here, because Select on a null source throws.
        /// </summary>
        public static async Task<List<VoiceItem>> GetClassicData()
        {
            try
            {
                List<VoiceItem> totalList = new List<VoiceItem>();
                if (ConfigDownHelp.VoiceItems == null)
                {
                    var VoiceItems = await DownLaodHelp.DownloadParseData<List<VoiceItem>>(ConfigDownHelp.BucketName, ConfigDownHelp.VoiceDownURL, PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName));
                    ConfigDownHelp.VoiceItems = VoiceItems.Select(dto =>
                  {
                      var result = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);
                      result.Cover = System.IO.Path.Combine(VoiceOssHelp.LocalDownloadPath, dto.Cover);
                      result.IsSelected = false;
                      return result;
                  }).ToList();
                }
                // The add-key labels are reapplied to the cached items on every call, so a label
                // added since the last call is picked up without downloading again.
                var addkeyList = FavourtyHelp.GetAddKeyData(FavourtyHelp.AddKeyPath, false);
                if (ConfigDownHelp.VoiceItems != null)
                {
                    ConfigDownHelp.VoiceItems = ConfigDownHelp.VoiceItems.Select(dto =>
                    {
                        if (addkeyList != null && addkeyList.Count() > 0)
                        {
                            var addKeyWord = CompareAddKey(dto, addkeyList);
                            // Only a non-empty match overwrites, so an item whose Id has been
                            // removed from the add-key file keeps its old label.
                            if (!string.IsNullOrEmpty(addKeyWord))
                            {
                                dto.AddKeyWord = addKeyWord;
                            }
                        }
                        return dto;
                    }).ToList();
                }
                // Copying into a fresh list means the caller never receives the cache instance
                // itself, even when FilterRiskElements returns its input unfiltered.
                totalList.AddRange(ConfigDownHelp.VoiceItems);
                return FilterRiskElements(totalList);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// The work runs on the thread pool through Task.Run. ToDictionary throws if the favourites
        /// file holds two entries with the same Id; the catch then returns an empty list and the
        /// cache stays null, so the next call tries again.
        /// </summary>
        public static async Task<List<VoiceItem>> GetRealTimeDataAsync()
        {
            try
            {
                return await Task.Run(async () =>
                {
                    if (ConfigDownHelp.VoiceItems == null)
                    {
                        var voiceList = await DownLaodHelp.DownloadParseData<List<VoiceItem>>(ConfigDownHelp.BucketName, ConfigDownHelp.VoiceDownURL, PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName));
                        var faviourtyList = FavourtyHelp.GetFaviourtyData(FavourtyHelp.VoiceLocalDownloadPath);
                        var faviourtyDict = faviourtyList.ToDictionary(item => item.Id);
                        var addkeyList = FavourtyHelp.GetAddKeyData(FavourtyHelp.AddKeyPath, false);
                        ConfigDownHelp.VoiceItems = voiceList.Select(dto =>
                        {
                            var result = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);
                            result.Cover = Path.Combine(VoiceOssHelp.LocalDownloadPath, dto.Cover);
                            if (addkeyList !=null && addkeyList.Count()>0)
                            {
                                var addKeyWord = CompareAddKey(dto, addkeyList);
                                if (!string.IsNullOrEmpty(addKeyWord)) {
                                    result.AddKeyWord = addKeyWord;
                                }
                             }
                            result.IsFavour = faviourtyDict.ContainsKey(result.Id);
                            return result;
                        }).ToList();
                    }
                    // When risky items are allowed, FilterRiskElements returns the cached list
                    // itself, so changes the caller makes to the returned list also change
                    // ConfigDownHelp.VoiceItems.
                    return FilterRiskElements(ConfigDownHelp.VoiceItems)??new List<VoiceItem>();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取音效数据失败：" + ex.Message);
                return new List<VoiceItem>();
            }
        }

        /// <summary>
        /// Prefers a model already downloaded as "&lt;Id&gt;.onnx" in OnnxDownloadPath and
        /// otherwise falls back to the configured ModelFilePath. For example, Id "abc" first checks
        /// OnnxDownloadPath\abc.onnx. Items without AI inference settings get null.
        /// </summary>
        public static string GetFullModelFilePath(VoiceItem dto)
        {
            if (dto.AiInferSettings != null)
            {
                string localPath = Path.Combine(VoiceOssHelp.OnnxDownloadPath, $"{dto.Id}.onnx");
                if (File.Exists(localPath))
                {
                    return localPath;
                }
                else
                {
                    return dto.AiInferSettings.ModelFilePath;
                }
            }
            return null;
        } 

        /// <summary>
        /// Linear scan in which the first entry with a matching Id wins, so duplicate Ids in the
        /// add-key list use the earliest label. It returns an empty string rather than null when
        /// nothing matches, which is why callers test with IsNullOrEmpty.
        /// </summary>
        public static string CompareAddKey(VoiceItem orgItem, List<VoiceAddKeyItem> list)
        {
            foreach (var item in list)
            {
                if(item.Id.Equals(orgItem.Id))
                {
                    return item.AddKeyWord;
                }
            }
            return "";
        }


        /// <summary>
        /// Items grouped under "Original" are left out. One group is made per distinct
        /// Grouptitleid, in order of first appearance. For example, ids A, B, A, Original give the
        /// groups group_default, A, B. Returns null on any failure, such as a null list.
        /// </summary>
        public static VoiceCategoryModel GetTotleList(List<VoiceItem> voiceItems)
        {
            try
            {
                VoiceCategoryModel model = new VoiceCategoryModel();
                List<SortGroup> groups = new List<SortGroup>() { new SortGroup() { Id = "group_default", Name = LanguageHelper.GetValue("Sound_01"), IsSelected = false } };
                // The query is deferred and only runs when AddRange enumerates it below, which
                // still happens inside the try.
                var itemGroups = voiceItems.Where(item => item.Grouptitleid != "Original").
                                      GroupBy(item => item.Grouptitleid).Select(group => new SortGroup
                                      {
                                          Id = group.Key,
                                          /*以防万一出现空白，取第一个*/
                                          Name = group.FirstOrDefault()?.Grouptitle ?? string.Empty,
                                      IsSelected = false,
                                  });

                groups.AddRange(itemGroups);
                model.Classic = groups;
                return model;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Adds items one at a time, so each raises its own CollectionChanged. A null sequence adds
        /// nothing. If an add throws partway, the exception is swallowed and the items already
        /// added stay in the collection.
        /// </summary>
        public static void AddRange<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, IEnumerable<T> items)
        {
            try
            {
                if (items == null) return;
                foreach (T item in items)
                {
                    collection.Add(item);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Same flow as GetRealTimeDataAsync, but it uses the sound cache, the sound download URL
        /// and file, and the sound favourites file. Labels and favourite flags are set on the
        /// resolved item that goes into the cache.
        /// </summary>
        public static async Task<List<VoiceItem>> GetSoundDataAsync()
        {
            try
            {
                return await Task.Run(async () =>
                {
                    if (ConfigDownHelp.SoundItems == null)
                    {
                        List<VoiceItem> soundList = await DownLaodHelp.DownloadParseData<List<VoiceItem>>(ConfigDownHelp.BucketName, ConfigDownHelp.SoundDownURL, PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName));
                        List<VoiceItem> faviourtyList = FavourtyHelp.GetFaviourtyData(FavourtyHelp.SoundLocalDownloadPath);
                        var faviourtyDict = faviourtyList.ToDictionary(item => item.Id);
                        var addkeyList = FavourtyHelp.GetAddKeyData(FavourtyHelp.AddKeyPath, false);
                        ConfigDownHelp.SoundItems = soundList.Select(dto =>
                        {
                            var result = VoiceItemResolveHelp.CreatVoiceItemResolve(dto);
                            result.Cover = Path.Combine(VoiceOssHelp.LocalDownloadPath, dto.Cover);
                            if (addkeyList != null && addkeyList.Any())
                            {
                                var addKeyWord = CompareAddKey(dto, addkeyList);
                                if (!string.IsNullOrEmpty(addKeyWord))
                                {
                                    result.AddKeyWord = addKeyWord;
                                }
                            }
                            result.IsFavour = faviourtyDict.ContainsKey(result.Id);
                            return result;
                        }).ToList();
                    }
                    return FilterRiskElements(ConfigDownHelp.SoundItems) ?? new List<VoiceItem>();
                });
            }
            catch (Exception ex)
            {
                Console.WriteLine("获取音效数据失败：" + ex.Message);
                return new List<VoiceItem>();
            }
        }

        /// <summary>
        /// These three read the stored favourite and recently-used lists straight from their local
        /// files, without the risk filter or the cache.
        /// </summary>
        public static List<VoiceItem> GetSoundFaviourtyData()
        {
            return FavourtyHelp.GetFaviourtyData(FavourtyHelp.SoundLocalDownloadPath);
        }

         public static List<VoiceItem> GetSoundMineData()
        {
            return FavourtyHelp.GetMineData(FavourtyHelp.SoundMineUsedPath);
        }

        public static List<VoiceItem> GetVoiceListRecnyFaviourtyData()
        {
            return FavourtyHelp.GetFaviourtyData(FavourtyHelp.VoiceLocalDownloadPath);
        }

        /// <summary>
        /// Unlike GetTotleList, it keeps the "Original" group, uses the default id
        /// "group_Sound_default", fills model.Sound, and returns an empty model instead of null on
        /// failure.
        /// </summary>
        public static VoiceCategoryModel GetSoundTotleList(List<VoiceItem> voiceItems)
        {
            try
            {
                VoiceCategoryModel model = new VoiceCategoryModel();
                var groups = new List<SortGroup>() { new SortGroup() { Id = "group_Sound_default", Name = LanguageHelper.GetValue("Sound_01"), IsSelected = false } };
                var itemGroups = voiceItems.GroupBy(item => item.Grouptitleid)
                    .Select(group => new SortGroup
                    {
                        Id = group.Key,
                        Name = group.FirstOrDefault()?.Grouptitle ?? string.Empty,
                        IsSelected = false,
                    });
                groups.AddRange(itemGroups);
                model.Sound = groups;
                return model;
            }
            catch (Exception)
            {
                return new VoiceCategoryModel();
            }
        }

        public static void SetAddKeyToItem(VoiceItem voiceItem)
        {
            List<VoiceItem> voiceItems = new List<VoiceItem>();
        }

        /// <summary>
        /// The configuration service is resolved from the Prism container on every call. When risky
        /// items are disabled, only items whose Risk is exactly "0" are kept, so null or any other
        /// value is hidden. If the container or service throws, the list is returned unfiltered.
        /// </summary>
        private static List<VoiceItem> FilterRiskElements(List<VoiceItem> sourceList)
        {
            try
            {
                var remoteConfigService = Container.Resolve<IRemoteConfigurationService>();
                if (!remoteConfigService.IsShowRiskElementsEnabled())
                {
                    return sourceList.Where(item => item.Risk == "0").ToList();
                }
                else
                {
                    return sourceList;
                }
            }
            catch (Exception)
            {
                return sourceList;
            }
        }

        /// <summary>
        /// Reads ContainerLocator.Container on each access, so it depends on the Prism container
        /// having been set up before the first filter call.
        /// </summary>
        private static IContainerProvider Container => ContainerLocator.Container;
    }
}

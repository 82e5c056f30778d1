/*
 * Wraps the Facepunch UGC (workshop) calls used for voice packs: querying result pages,
 * subscribing, unsubscribing, downloading, refreshing one item, and publishing or updating an
 * item. Each public method first confirms that the platform service reports a live Steam client,
 * and then converts Steam items into WorkshopVoicePack models. Errors are caught, written to the
 * console, and turned into neutral results: an empty list, false, null or item id 0. Callers must
 * therefore treat those values as failures. Only invalid submission paths throw.
 */
using Steamworks;
using Steamworks.Ugc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Models;
using Item = Steamworks.Ugc.Item;

namespace VoiceChanger.Infrastructure
{
    /// <summary>
    /// Steam 创意工坊服务的具体实现。
    /// </summary>
    public class SteamWorkshopService : ISteamWorkshopService
    {
        private readonly ISteamPlatformService _platformService;
        public SteamWorkshopService(ISteamPlatformService platformService)
        {
            _platformService = platformService;
        }
        /// <summary>
        /// Checks IsInitialized only, so an offline start admitted through the auth cache still
        /// counts as not ready.
        /// </summary>
        private bool IsSteamReady()
        {
            if (!_platformService.IsInitialized)
            {
                Console.WriteLine("错误：Steam尚未初始化，无法执行创意工坊操作。");
                return false;
            }
            return true;
        }

        /// <summary>
        /// page is 1-based and passed on as an int. With no query given, all items ranked by vote
        /// are requested.
        /// </summary>
        public async Task<WorkshopQueryResult> QueryItemsAsync(uint page = 1, Query? query = null)
        {
            if (!IsSteamReady()) return new WorkshopQueryResult { Items = new List<WorkshopVoicePack>(), TotalResults = 0 };

            try
            {
                var finalQuery = query ?? Query.All.RankedByVote();
                var resultPage = await finalQuery.GetPageAsync((int)page);

                // A missing page, a page with no entries and an exception all end in the same
                // empty result. For example, asking for a page past the last one gives
                // TotalResults 0, not the real total.
                if (resultPage.HasValue && resultPage.Value.Entries.Any())
                {
                    var items = resultPage.Value.Entries.Select(WorkshopVoicePack.FromSteam).ToList();
                    // TotalResults is Steam's count across every page, not the number of items in
                    // this page.
                    return new WorkshopQueryResult { Items = items, TotalResults = (uint)resultPage.Value.TotalCount };
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"查询创意工坊物品时发生异常: {ex.Message}");
            }

            return new WorkshopQueryResult { Items = new List<WorkshopVoicePack>(), TotalResults = 0 };
        }

        public async Task<bool> SubscribeItemAsync(ulong itemId)
        {
            if (!IsSteamReady()) return false;

            try
            {
                // The Item is built from the id alone; Subscribe returns Steam's success flag.
                var item = new Item(itemId);
                return await item.Subscribe();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"订阅物品 {itemId} 时发生错误: {ex.Message}");
                return false;
            }
        }

        public async Task<bool> UnsubscribeItemAsync(ulong itemId)
        {
            if (!IsSteamReady()) return false;

            try
            {
                var item = new Item(itemId);
                return await item.Unsubscribe();
            }
            catch (Exception ex)
            {
                Console.WriteLine($"取消订阅物品 {itemId} 时发生错误: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// progress, the polling delay and the cancellation token go straight through to
        /// Facepunch's Item.DownloadAsync.
        /// </summary>
        public async Task<bool> DownloadAsync(ulong itemId, Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default)
        {
            if (!IsSteamReady()) return false;

            try
            {
                var item = new Item(itemId);
                return await item.DownloadAsync(progress, milisecondsUpdateDelay, ct);

            }
            catch (Exception ex)
            {
                Console.WriteLine($"下载物品 {itemId} 时发生错误: {ex.Message}");
                return false;
            }
        }

        public async Task<WorkshopVoicePack> GetItemStateAsync(ulong itemId)
        {
            // Returns null both when Steam is not ready and when the item cannot be fetched.
            // Exceptions here are swallowed without logging.
            if (!IsSteamReady()) return null;

            try
            {
                // Fetches fresh details for this one id, so the returned state reflects Steam now
                // rather than an earlier query page.
                var refreshedItem = await SteamUGC.QueryFileAsync(itemId);
                if (refreshedItem.HasValue)
                {
                    return WorkshopVoicePack.FromSteam(refreshedItem.Value);
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// itemIdToUpdate 0 creates a new community file, and any other value edits that existing
        /// item. The result is the item id on success and 0 on any failure.
        /// </summary>
        public async Task<ulong> PublishItemAsync(VoicePackSubmission submission, ulong itemIdToUpdate = 0, IProgress<float> progress = null)
        {
            // The readiness check comes before path validation, so when Steam is down no
            // ArgumentException is thrown even for bad paths.
            if (!IsSteamReady()) return default;

            // 验证输入
            if (string.IsNullOrWhiteSpace(submission.ContentFolderPath) || !Directory.Exists(submission.ContentFolderPath))
            {
                // These throws sit outside the try block below, so unlike every other failure they
                // reach the caller.
                throw new ArgumentException("内容文件夹路径无效或不存在。", nameof(submission.ContentFolderPath));
            }
            if (string.IsNullOrWhiteSpace(submission.PreviewImagePath) || !File.Exists(submission.PreviewImagePath))
            {
                throw new ArgumentException("预览图路径无效或不存在。", nameof(submission.PreviewImagePath));
            }

            try
            {
                var editor = itemIdToUpdate != default
                    ? new Editor(itemIdToUpdate)
                    : Editor.NewCommunityFile;

                // Each With* call returns the updated editor, so the result is assigned back
                // before the next step.
                editor = editor
                    .WithTitle(submission.Title)
                    .WithDescription(submission.Description)
                    .WithContent(new DirectoryInfo(submission.ContentFolderPath))
                    .WithPreviewFile(submission.PreviewImagePath)
                    .WithChangeLog(submission.ChangeLog);

                // Tags are optional; null leaves the item untagged.
                if (submission.Tags != null)
                {
                    foreach (var tag in submission.Tags)
                    {
                        editor = editor.WithTag(tag);
                    }
                }

                // 调用 Steam API 提交
                var result = await editor.SubmitAsync(progress);

                if (result.Success)
                {
                    Console.WriteLine($"发布成功！物品ID: {result.FileId}");
                    return result.FileId;
                }
                else
                {
                    // On failure, result.Result holds Steam's result code for the log, and 0 is
                    // returned in place of an id.
                    Console.WriteLine($"发布失败。Steam返回的结果: {result.Result}");
                    return default;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"发布过程中发生严重异常: {ex.Message}");
                return default;
            }
        }
    }
}

/*
 * Steam workshop operations on voice packs: query a result page, subscribe, unsubscribe,
 * download, refresh one item, and publish or update a pack. Failures come back as an empty page,
 * false, null or item id 0.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Ugc;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Core.Abstractions;

public interface ISteamWorkshopService
{
    Task<WorkshopQueryResult> QueryItemsAsync(uint page = 1, Query? query = null);
    Task<bool> SubscribeItemAsync(ulong itemId);
    Task<bool> UnsubscribeItemAsync(ulong itemId);
    Task<bool> DownloadAsync(ulong itemId, Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default);
    Task<WorkshopVoicePack> GetItemStateAsync(ulong itemId);
    Task<ulong> PublishItemAsync(VoicePackSubmission submission, ulong itemIdToUpdate = 0, IProgress<float> progress = null);
}

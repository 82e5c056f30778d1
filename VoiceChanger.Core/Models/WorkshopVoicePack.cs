/*
 * Holds one Steam workshop voice pack as plain settable properties, built by FromSteam from a
 * Steamworks UGC item.
 */
namespace VoiceChanger.Core.Models;

public class WorkshopVoicePack
{
    public ulong Id { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string AuthorName { get; set; }
    public ulong AuthorId { get; set; }
    public string PreviewImageUrl { get; set; }
    public string[] Tags { get; set; }
    public bool IsInstalled { get; set; }
    public bool IsDownloading { get; set; }
    public bool IsSubscribed { get; set; }
    public double DownloadProgress { get; set; }
    public bool NeedsUpdate { get; set; }
    public string LocalContentPath { get; set; }

    /// <summary>
    /// Copies every field once, at the moment of the call, so the result is a snapshot: later
    /// download, install or subscription changes on the Steam item do not reach it.
    /// LocalContentPath is set only when the item reports installed; otherwise it is null.
    /// </summary>
    public static WorkshopVoicePack FromSteam(Steamworks.Ugc.Item steamItem)
    {
        return new WorkshopVoicePack
        {
            Id = steamItem.Id,
            Title = steamItem.Title,
            Description = steamItem.Description,
            AuthorName = steamItem.Owner.Name,
            AuthorId = steamItem.Owner.Id,
            PreviewImageUrl = steamItem.PreviewImageUrl,
            Tags = steamItem.Tags,
            IsInstalled = steamItem.IsInstalled,
            IsDownloading = steamItem.IsDownloading,
            IsSubscribed = steamItem.IsSubscribed,
            DownloadProgress = steamItem.DownloadAmount,
            NeedsUpdate = steamItem.NeedsUpdate,
            LocalContentPath = steamItem.IsInstalled ? steamItem.Directory : null
        };
    }
}

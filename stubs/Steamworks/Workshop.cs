// Stand-in for Facepunch.Steamworks UGC (workshop) API: no Steam client here, so queries find
// nothing, and subscribe, download and publish fail.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Steamworks.Ugc;

namespace Steamworks
{
    public static partial class SteamUGC
    {
        public static Task<Item?> QueryFileAsync(ulong fileId) => Task.FromResult<Item?>(null);
    }
}

namespace Steamworks.Ugc
{
    public partial struct Query
    {
        public static Query All => default;
        public Query RankedByVote() => this;
        public Task<ResultPage?> GetPageAsync(int page) => Task.FromResult<ResultPage?>(null);
    }

    // Further members of Item are in Ugc.cs.
    public partial struct Item
    {
        public Item(ulong id) => Id = id;
        public Task<bool> Subscribe() => Task.FromResult(false);
        public Task<bool> Unsubscribe() => Task.FromResult(false);
        public Task<bool> DownloadAsync(Action<float> progress = null, int milisecondsUpdateDelay = 60, CancellationToken ct = default) => Task.FromResult(false);
    }

    public partial struct ResultPage
    {
        public Item[] Entries { get; set; }
        public int TotalCount { get; set; }
    }

    public partial struct PublishResult
    {
        public bool Success => Result == Result.OK;
        public ulong FileId { get; set; }
        public Result Result { get; set; }
    }

    public partial struct Editor
    {
        /// <summary>
        /// The id is dropped, giving the same default editor as NewCommunityFile.
        /// </summary>
        public Editor(ulong fileId) { }
        public static Editor NewCommunityFile => default;
        /// <summary>
        /// Each With method ignores its argument and returns the editor unchanged; Facepunch's
        /// stores it for submission.
        /// </summary>
        public Editor WithTitle(string t) => this;
        public Editor WithDescription(string t) => this;
        public Editor WithContent(DirectoryInfo folder) => this;
        public Editor WithPreviewFile(string path) => this;
        public Editor WithChangeLog(string t) => this;
        public Editor WithTag(string tag) => this;
        public Task<PublishResult> SubmitAsync(IProgress<float> progress = null) => Task.FromResult(new PublishResult { Result = Result.Fail });
    }
}

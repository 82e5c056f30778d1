// Stand-in for Facepunch.Steamworks: the workshop item's details and its owner, as
// WorkshopVoicePack.FromSteam reads them. No Steam client here, so no item is ever filled in.
namespace Steamworks
{
    public partial struct Friend
    {
        public ulong Id { get; internal set; }
        public string Name { get; internal set; }
    }
}

namespace Steamworks.Ugc
{
    public partial struct Item
    {
        public ulong Id { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public Friend Owner { get; internal set; }
        public string PreviewImageUrl { get; internal set; }
        public string[] Tags { get; internal set; }
        public bool IsInstalled { get; internal set; }
        public bool IsDownloading { get; internal set; }
        public bool IsSubscribed { get; internal set; }
        public float DownloadAmount { get; internal set; }
        public bool NeedsUpdate { get; internal set; }
        public string Directory { get; internal set; }
    }
}

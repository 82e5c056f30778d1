/*
 * Download priorities whose numeric values order the manager's queue, lowest first.
 */
namespace VoiceChanger.Down
{
    public enum ExeDownloadPriority
    {
        High = 0,
        Normal = 1,
        Low = 2
    }
}

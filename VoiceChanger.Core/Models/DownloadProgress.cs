/*
 * One progress record the download helper process sends over its pipe as a JSON line: the
 * voice item id and its percent done.
 */
namespace VoiceChanger.Core.Models;

public class DownloadProgress
{
    public string Id { get; set; }
    public double Progress { get; set; }
}

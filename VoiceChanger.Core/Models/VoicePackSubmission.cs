/*
 * Plain data for a voice-pack submission and a workshop query page; Tags starts as an empty list,
 * so callers can add tags without a null check.
 */
using System.Collections.Generic;

namespace VoiceChanger.Core.Models;

public class VoicePackSubmission
{
    public string Title { get; set; }
    public string Description { get; set; }
    public string ContentFolderPath { get; set; }
    public string PreviewImagePath { get; set; }
    public List<string> Tags { get; set; } = new List<string>();
    public string ChangeLog { get; set; }
}

public class WorkshopQueryResult
{
    public List<WorkshopVoicePack> Items { get; set; }
    public uint TotalResults { get; set; }
}

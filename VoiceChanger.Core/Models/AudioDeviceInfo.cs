/*
 * One audio endpoint as saved in the settings: its friendly name and Core Audio id, the matching
 * NAudio (WinMM) and FMOD device indexes, and whether it is hidden from the device lists.
 */
namespace VoiceChanger.Core.Models;

public class AudioDeviceInfo
{
    public string Name { get; set; }
    public string MMDeviceID { get; set; }
    public int NAudioIndex { get; set; }
    public int? FMODIndex { get; set; }
    public bool Hidden { get; set; }
}

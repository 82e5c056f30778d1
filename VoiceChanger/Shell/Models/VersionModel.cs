/*
 * Holds a single version string, null until assigned.
 */
namespace VoiceChanger.Shell.Models
{
    public class VersionModel
    {
        public string version { get; set; }=null;
    }
}

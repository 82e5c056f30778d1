/*
 * Plain data holder for a voice entry: numeric id, title, cover, category tags, and file and
 * download paths, with no behaviour of its own.
 */
namespace VoiceChanger.Shell.ViewModels
{
    public class VoiceItemViewModel : VoiceChanger.Core.Primitives.ViewModelBase
    {
        public int Id { get; set; } = 0;

        public string Title { get; set; } = null;

        public string Cover { get; set; }

        public string[] Categories { get; set; }

        public string FilePath { get; set; } = null;
        public string DownloadPath { get; set; } = null;
    }
}

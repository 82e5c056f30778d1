/*
 * AddRange for the view models' lists: the extension form the device, settings and workshop view
 * models call and the plain form RealTimeVoiceChangeViewModel calls, both adding through
 * RealsTimesHelp.AddRange.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VoiceChanger.Shell.Tools;

namespace VoiceChanger.Shell
{
    public static class ObservableCollectionEx
    {
        public static void AddRange<T>(this ObservableCollection<T> collection, IEnumerable<T> items) => RealsTimesHelp.AddRange(collection, items);
    }
}

namespace VoiceChanger.Shell.ViewModels
{
    public partial class RealTimeVoiceChangeViewModel
    {
        private static void AddRange<T>(ObservableCollection<T> collection, IEnumerable<T> items) => RealsTimesHelp.AddRange(collection, items);
    }
}

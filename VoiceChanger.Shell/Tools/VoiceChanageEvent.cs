/*
 * Newtonsoft.Json fills VoiceJsonData's dictionary with every JSON property, keyed by name, each
 * holding a list of strings.
 */
using System.Collections.Generic;
using Prism.Events;
using VoiceChanger.Core.Models;

namespace VoiceChanger.Shell.Tools;

public class VoiceChanageEvent
{
}

public class VoiceJsonData
{
  [Newtonsoft.Json.JsonExtensionData]
  public Dictionary<string, List<string>> Categories { get; set; } = new();
}

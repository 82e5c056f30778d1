/*
 * Reports whether the model file is already in the app's roaming AppData folder, using a plain
 * existence check, so callers can tell whether it still has to be fetched.
 */
using System;
using System.IO;
using VoiceChanger.Core.Abstractions;

namespace VoiceChanger.Infrastructure
{
    public class OnnxFileService : IOnnxFileService
    {
        public bool CheckDownloadVec762Onnx()
        {
            var folderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TorlavexVoiceChange", "NetOx");
            var filePath = Path.Combine(folderPath, "local_dmVjLTc2OC");
            if (!File.Exists(filePath))
                return false;
            return true;
        }
    }
}

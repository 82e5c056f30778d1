/*
 * Loads installer-written ad data from the roaming AppData folder once, on first access to
 * Current, through a thread-safe lazy singleton. A text file holds the base name of a JSON file in
 * the same folder. When that JSON exists, hasAds is set and its contents are parsed into data.
 * Failures are recorded as an AdsSendFail event in eventData instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Torlavex.Analysis.Models;

namespace VoiceChanger.Shell
{
    public class AdvertisementDataService
    {
        private const string VoiceChangerADVERTISEMENT = "VoxMagic_Advertisement";
        private const string DIRName = "WonderfulVoxMagicInstaller";
        public List<CustomEventData> eventData = new List<CustomEventData>();
        public bool hasAds = false;
        public Dictionary<string, object> data = new Dictionary<string, object>();

        private static readonly Lazy<AdvertisementDataService> _instance = new Lazy<AdvertisementDataService>(() => new AdvertisementDataService(), isThreadSafe: true);

        private string _fileSavePath;

        public static AdvertisementDataService Current => _instance.Value;

        private AdvertisementDataService()
        {
            GetAdvertisementData();
        }

        private void GetAdvertisementData()
        {
            try
            {
                string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                _fileSavePath = Path.Combine(appDataFolder, DIRName);
                var voiceChangerAdTextFile = Path.Combine(_fileSavePath, $"{VoiceChangerADVERTISEMENT}.txt");
                string adFile = string.Empty;

                if (File.Exists(voiceChangerAdTextFile))
                {
                    adFile = File.ReadAllText(voiceChangerAdTextFile);
                }

                // The folder is spelled out here but matches DIRName, so both files are looked up
                // in the same directory.
                string jsonPath = Path.Combine(appDataFolder, $"WonderfulVoxMagicInstaller\\{adFile}.json");

                if (File.Exists(jsonPath))
                {
                    hasAds = true;
                    string voiceChangerAdJson = File.ReadAllText(jsonPath);
                    data = JsonConvert.DeserializeObject<Dictionary<string, object>>(voiceChangerAdJson);
                }
            }
            catch (Exception ex)
            {

                try
                {
                    // Records the failing method and the exception message; the catch around it
                    // keeps even this step from throwing out of the constructor.
                    eventData.Add(new CustomEventData() { EventName = "AdsSendFail", Params = new CustomEventParams() { { "Location", "GetAdvertisementData" }, { "Reason", ex.Message } } });
                }
                catch (Exception ex2)
                {
                }
            }

        }
    }


}

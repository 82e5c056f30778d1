/*
 * Lists active Windows Core Audio capture and render endpoints and pairs each with its index in
 * NAudio's wave-device list and FMOD's driver list by name, because each library numbers devices
 * on its own. The results are cached per direction, behind a placeholder entry, and are read again
 * by the availability check and the index lookups. GetOutputDevice only works after OutputDevices
 * has filled its cache. The class also checks for the virtual sound card by name, runs a bundled
 * installer with elevation, and queries WMI video controllers once to find a usable GPU, switching
 * the AI inference setting to CPU when none is found.
 */
using FMOD;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Torlavex.AppBase;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using VoiceChanger.Common.Help;
using VoiceChanger.Core;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure.Manager;

namespace VoiceChanger.Infrastructure
{
    public class DeviceService:IDeviceService
    {
        private DeviceSettings _settings => AppSettings.Instance.DeviceSettings;
        /// <summary>
        /// Null until the first InputDevices call; after that it keeps the placeholder and the
        /// mapped devices until a forced refresh.
        /// </summary>
        private List<AudioDeviceInfo> _inputDeviceCache;
        private List<AudioDeviceInfo> _outputDeviceCache;
        private List<string> _graphicsNames;
        /// <summary>
        /// Null means the query has not run yet; -1 means it ran and found no usable adapter.
        /// </summary>
        private int? _nvidiaGraphicsIndex;
       
        #region 公开方法

        /// <summary>
        /// True only when the virtual card's name marker appears on at least one active capture
        /// endpoint and at least one active render endpoint; a card present on one side only gives
        /// false.
        /// </summary>
        public bool VerifyVirtualSoundCard()
        {
            MMDeviceEnumerator deviceEnumerator = MMDeviceManager.Instance.DeviceEnumerator;
            MMDeviceCollection capDevices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);
            MMDeviceCollection renderDevices = deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            var hasCapVirtualDevice = capDevices.Any(x => x.FriendlyName.IndexOf("Dorrovan Virtual Audio", StringComparison.OrdinalIgnoreCase)>=0);
            var hasRenVirtualDevice = renderDevices.Any(x => x.FriendlyName.IndexOf("Dorrovan Virtual Audio", StringComparison.OrdinalIgnoreCase)>=0);
            if (hasCapVirtualDevice && hasRenVirtualDevice) 
                return true;
            else 
                return false;

        }

        /// <summary>
        /// Blocks the caller until the installer exits; the code it returns can be passed to
        /// GetInstallDescription.
        /// </summary>
        public int InstallVirtualSoundCard()
        {
            return RunVirtualCardInstallProcess();
        }

        /// <summary>
        /// -1 is what RunVirtualCardInstallProcess returns when the launch fails; any code outside
        /// -1..4, such as 7, gives "Unkown".
        /// </summary>
        public string GetInstallDescription(int key)
        {
            return key switch
                {
                    -1 => "ProcessException",
                    0 => "Success",
                    1 => "InstallFail",
                    2 => "RegistryFail",
                    3 => "RenameFail",
                    4 => "RefreshFail",
                    _ => "Unkown",
                };
        }

        /// <summary>
        /// Index 0 is always a placeholder that has only a localized name and no MMDeviceID.
        /// Without forceRefresh the cached list is returned even if devices were added or removed
        /// since.
        /// </summary>
        public List<AudioDeviceInfo> InputDevices(bool forceRefresh = false)
        {
            if (_inputDeviceCache != null && !forceRefresh)
                return _inputDeviceCache;

            var devices = new List<AudioDeviceInfo>()
            {
                new AudioDeviceInfo()
                {
                    Name = LanguageHelper.GetValue("key_device_choose"),
                }
            };
            var result = GetAudioDeviceMapping(true);
            devices.AddRange(result);
            _inputDeviceCache = devices;
            return devices;
        }

        public List<AudioDeviceInfo> OutputDevices(bool forceRefresh = false)
        {
            if (_outputDeviceCache != null && !forceRefresh)
                return _outputDeviceCache;

            var devices = new List<AudioDeviceInfo>()
            {
                new AudioDeviceInfo()
                {
                    Name = LanguageHelper.GetValue("key_device_choose"),
                }
            };
            var result = GetAudioDeviceMapping(false);
            devices.AddRange(result);
            _outputDeviceCache = devices;
            return devices;
        }

        /// <summary>
        /// The null check on MMDeviceID stops the placeholder from matching a saved device whose ID
        /// is null, so unset settings report unavailable. Both saved devices must be in the cached
        /// lists, so refresh them after a device change.
        /// </summary>
        public bool CheckDeviceAvailable()
        {
            bool inputAvailble = InputDevices(false).Any(x => x.MMDeviceID != null && x.MMDeviceID == _settings.InputDevice?.MMDeviceID);
            if (!inputAvailble)
                return false;
            bool outputAvailble = OutputDevices(false).Any(x => x.MMDeviceID != null && x.MMDeviceID == _settings.OutputDevice?.MMDeviceID);
            if (!outputAvailble)
                return false;
            return true;
        }

        /// <summary>
        /// Mapped devices already hold -1 when no match was found, so a null index and an unmatched
        /// index both come back as -1.
        /// </summary>
        public int GetInputDevice(bool isFMod)
        {
            var device = AppSettings.Instance.DeviceSettings.InputDevice;
            var index = isFMod ? device.FMODIndex : device.NAudioIndex;
            if (index == null)
                return -1;
            return index.Value;
        }

        /// <summary>
        /// Without isEarReturn the saved output is ignored and the virtual card's own entry is
        /// used. A cache that was never filled gives -1.
        /// </summary>
        public int GetOutputDevice(bool isFMod,bool isEarReturn)
        {
            var device = AppSettings.Instance.DeviceSettings.OutputDevice;
            if (!isEarReturn)
            {
                device = _outputDeviceCache?.FirstOrDefault(n=>n.Name?.IndexOf("Dorrovan Virtual Audio", StringComparison.OrdinalIgnoreCase) >=0);
            }
            if (device == null)
                return -1;
            var index = isFMod ? device.FMODIndex : device.NAudioIndex;
            if (index == null)
                return -1;
            return index.Value;
        }

        /// <summary>
        /// Every false return also overwrites AiInferType with Cpu, and both Steam platforms return
        /// false without querying hardware. A true return leaves the setting unchanged.
        /// </summary>
        public bool HasNvidiaGpu()
        {
            if (AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.Steam)
            {
                AppSettings.Instance.DeviceSettings.AiInferType = Core.Enums.AiInferType.Cpu;
                return false;
            }
            if(AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.Steam_WinStore)
            {
                AppSettings.Instance.DeviceSettings.AiInferType = Core.Enums.AiInferType.Cpu;
                return false;
            }

            var names = _graphicsNames ?? (_graphicsNames = PreLoadGraphics());
           foreach (var name in names)
            {
                if (name is null) continue;
                if (name.IndexOf("NVIDIA",StringComparison.OrdinalIgnoreCase) < 0) continue;
                return true;
            }
            AppSettings.Instance.DeviceSettings.AiInferType = Core.Enums.AiInferType.Cpu;
            return false;
        }

        /// <summary>
        /// The field is set before the query runs, so a failed or partial query stays cached and is
        /// never retried. A missing Name becomes an empty string.
        /// </summary>
        public List<string> PreLoadGraphics()
        {
            if (_graphicsNames != null)
                return _graphicsNames;
            _graphicsNames = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher("select * from Win32_VideoController"))
                {
                    foreach (var obj in searcher.Get())
                    {
                        string name = obj["Name"]?.ToString() ?? "";
                        _graphicsNames.Add(name);
                    }
                }
            }
            catch { }
            return _graphicsNames;
        }

        /// <summary>
        /// The index counts only adapters that pass the integrated-graphics filter, in WMI order.
        /// Example: [UHD integrated, GeForce] gives 0 because the skipped adapter does not advance
        /// the index, and [other discrete card, GeForce] gives 1. The result is cached, and so is
        /// -1.
        /// </summary>
        public int? PreGetNvidiaGpuIndex()
        {
            if (_nvidiaGraphicsIndex.HasValue)
                return _nvidiaGraphicsIndex;
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_VideoController");
            using ManagementObjectCollection adapters = searcher.Get();
            int index = 0;

            foreach (ManagementObject obj in adapters)
            {
                string name = obj["Name"] != null ? obj["Name"].ToString() : string.Empty;
                string? adapterCompatibility = obj["AdapterCompatibility"] != null ? obj["AdapterCompatibility"].ToString() : string.Empty;
                bool isNvidia = string.Equals(adapterCompatibility, "NVIDIA", StringComparison.OrdinalIgnoreCase)||(name.IndexOf("NVIDIA", StringComparison.OrdinalIgnoreCase) >= 0);
                bool isNotAvailableGpu = (name.IndexOf("Intel", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                            (name.IndexOf("UHD", StringComparison.OrdinalIgnoreCase) >= 0) ||
                                            (name.IndexOf("Iris", StringComparison.OrdinalIgnoreCase) >= 0)
                                            || (name.IndexOf("Radeon Graphics", StringComparison.OrdinalIgnoreCase) >= 0);
                if (isNotAvailableGpu) { continue; }
                if (isNvidia)
                {
                    _nvidiaGraphicsIndex = index;
                    return index;
                }
                index++;
            }
            _nvidiaGraphicsIndex= -1;
            return -1;
        }

        /// <summary>
        /// PreGetNvidiaGpuIndex always sets the field, so Value is never null here.
        /// </summary>
        public int GetNvidiaGpuIndex()
        {
            _nvidiaGraphicsIndex ??= PreGetNvidiaGpuIndex();
            return _nvidiaGraphicsIndex.Value;
        }

        #endregion
        #region 私有方法
        /// <summary>
        /// A temporary FMOD system is created only to enumerate drivers and is released before the
        /// method returns.
        /// </summary>
        private List<AudioDeviceInfo> GetAudioDeviceMapping(bool isInput)
        {
            List<AudioDeviceInfo> deviceInfoList = new List<AudioDeviceInfo>();

            var deviceEnumerator = MMDeviceManager.Instance.DeviceEnumerator;
            MMDeviceCollection mmDevices = deviceEnumerator.EnumerateAudioEndPoints(isInput ? DataFlow.Capture : DataFlow.Render, DeviceState.Active);

            // WinMM product names are limited to 31 characters, so they are often a prefix of the
            // longer Core Audio friendly name; the third rule in FindMatchIndexByName handles that
            // case.
            int nAudioDeviceCount = isInput ? WaveInEvent.DeviceCount : WaveOut.DeviceCount;
            var nAudioDevices = new List<(string, int)>(); 
            for (int i = 0; i < nAudioDeviceCount; i++)
            {
                string name = isInput ? WaveInEvent.GetCapabilities(i).ProductName : WaveOut.GetCapabilities(i).ProductName;
                nAudioDevices.Add((name, i));
            }
            Factory.System_Create(out var system);
            system.init(32, INITFLAGS.NORMAL, IntPtr.Zero);
            int totalFModDevices;
            if (isInput)
            {
                system.getRecordNumDrivers(out totalFModDevices, out _);
            }
            else
            {
                system.getNumDrivers(out totalFModDevices);
            }
            var fModDevices = new List<(string, int)>();
            for (int i = 0; i < totalFModDevices; i++)
            {
                if (isInput)
                {
                    system.getRecordDriverInfo(i, out string devName, 256, out _, out _, out _, out _, out _);
                    fModDevices.Add((devName, i));
                }
                else
                {
                    system.getDriverInfo(i, out string devName, 256, out _, out _, out _, out _);
                    fModDevices.Add((devName, i));
                }
            }
            // An endpoint with no match in a library gets -1 for that library's index. Hidden is
            // set on the virtual card's own endpoints.
            foreach (MMDevice mmDevice in mmDevices)
            {
                AudioDeviceInfo info = new AudioDeviceInfo()
                {
                    Name = mmDevice.FriendlyName,
                    MMDeviceID = mmDevice.ID,
                    NAudioIndex = FindMatchIndexByName(mmDevice.FriendlyName, nAudioDevices) ?? -1,
                    FMODIndex = FindMatchIndexByName(mmDevice.FriendlyName, fModDevices) ?? -1,
                    Hidden = mmDevice.FriendlyName.IndexOf("Dorrovan Virtual Audio", StringComparison.OrdinalIgnoreCase) >= 0,
                };
                deviceInfoList.Add(info);
            }
            system.release();
            return deviceInfoList;
        }

        /// <summary>
        /// Tries three rules in order and returns the index of the first device that fits the first
        /// rule any device meets. A null or empty name, or an empty list, gives null. Example:
        /// "Speakers (USB Audio Device)" against a WinMM entry "Speakers (USB Audio Devi" matches
        /// only under rule 3.
        /// </summary>
        private int? FindMatchIndexByName(string name, List<(string name, int index)> devices)
        {
            if (string.IsNullOrEmpty(name) || devices.Count == 0)
                return null;

            // 1. 设备名包含MMDevice名
            var match = devices.FirstOrDefault(d => d.name.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0);
            // FirstOrDefault on a value tuple yields (null, 0) when nothing matches, so a non-null
            // name or a nonzero index marks a real match.
            if (match.name != null || match.index != 0) return match.index;

            // 2. 精确匹配
            match = devices.FirstOrDefault(d => string.Equals(d.name, name, StringComparison.OrdinalIgnoreCase));
            if (match.name != null || match.index != 0) return match.index;

            // 3. MMDevice名包含设备名
            match = devices.FirstOrDefault(d => name.IndexOf(d.name, StringComparison.OrdinalIgnoreCase) >= 0 );
            if (match.name != null || match.index != 0) return match.index;
            return null;
        }


        /// <summary>
        /// The "runas" verb needs UseShellExecute and brings up the elevation prompt. A declined
        /// prompt or a missing file throws, which gives -1; Process.Start returning null also gives
        /// -1.
        /// </summary>
        private static int RunVirtualCardInstallProcess()
        {
            string exePath = Path.Combine(AppContext.BaseDirectory, "Assets", "VoiceChangerCore.exe");
            try
            {
                var startInfo = new ProcessStartInfo
                {
                    FileName = exePath,
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = true
                };
                using var process = Process.Start(startInfo);
                process?.WaitForExit();
                return process?.ExitCode ?? -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NAudio.Wave;
using Newtonsoft.Json;
using Prism.Ioc;
using VoiceChanger.Common.Help;
using VoiceChanger.Core;
using VoiceChanger.Core.Abstractions;
using VoiceChanger.Core.Configurations;
using VoiceChanger.Core.Constants;
using VoiceChanger.Core.Enums;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Infrastructure.Utils;
using VoiceChanger.Shell.Manage;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Zip.SevenZipWarpper;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    /// <summary>
    /// The voice pages' jobs from the sample catalogue, step by step as VoiceBaseViewModel and the pages
    /// take them (their classes name WPF types, which Mono cannot load), into the program's own services.
    /// </summary>
    public class ManagerAndAudioTests
    {
        private static object Field(object target, string name) =>
            target.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(target);

        // The services App registers, the catalogue as RealsTimesHelp hands it to the pages.
        private static void WithCatalogue(Action<Dictionary<string, VoiceItem>> body)
        {
            ShellTestEnv.UseOss();
            ShellTestEnv.WithContainer(() =>
            {
                var registry = (IContainerRegistry)ContainerLocator.Current;
                registry.RegisterSingleton<IDeviceService, DeviceService>();
                registry.RegisterSingleton<IFolderService, FolderService>();
                registry.RegisterSingleton<IAudioService, AudioService>();
                var (voices, sounds) = (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems);
                var encoder = Path.Combine(VoiceOssHelp.OnnxDownloadPath, OnnxConst.Vec762OnnxName);
                var hadEncoder = File.Exists(encoder);
                try
                {
                    (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems) = (null, null);
                    File.Delete(PathUtils.CreatUserFilePath(ConsTrans.VoiceFileName, ConsTrans.VoiceDirctName));
                    File.Delete(PathUtils.CreatUserFilePath(ConsTrans.SoundAIFileName, ConsTrans.VoiceDirctName));
                    var items = RealsTimesHelp.GetRealTimeDataAsync().GetAwaiter().GetResult()
                        .Concat(RealsTimesHelp.GetSoundDataAsync().GetAwaiter().GetResult()).ToDictionary(v => v.Id);
                    // the base model that start-up installs beside the voice models
                    if (!hadEncoder)
                        File.Copy(Path.Combine(ShellTestEnv.TestDir, "Models", "encoder.onnx"), encoder);
                    body(items);
                }
                finally
                {
                    (ConfigDownHelp.VoiceItems, ConfigDownHelp.SoundItems) = (voices, sounds);
                    if (!hadEncoder) File.Delete(encoder);
                }
            });
        }

        // At 100 the archive is copied and FileName points at the copy; then IsCanSele / UnCompassZipFile
        // unpack it (the callers' callback answers true: go on) and the entry named after RecordFileName
        // becomes RealFileName.
        private static void Unpack(VoiceItem item, string zip)
        {
            item.FileName = PathUtils.CopyToTempFolder(PathUtils.IsNeedToDownZip(zip), VoiceOssHelp.OnnxTempCopyDownloadPath);
            string target = Path.Combine(VoiceOssHelp.OnnxDownloadPath, item.RealFileName);
            File.Delete(target);
            Assert.Equal("", PathUtils.IsNeedToDown(item.RealFileName));
            bool IsCancel = true;
            var done = new TaskCompletionSource<bool>();
            SevenZip.TryDecompress(new ArchiveFile { FilePath = PathUtils.IsNeedToDownZip(item.FileName) }, VoiceOssHelp.OnnxDownloadPath, null, null, () => IsCancel, done.SetResult);
            Assert.True(done.Task.Wait(10000) && done.Task.Result);
            File.Move(Path.Combine(VoiceOssHelp.OnnxDownloadPath, Path.GetFileNameWithoutExtension(item.RecordFileName) + ".onnx"), target);
            Assert.NotEqual("", PathUtils.IsNeedToDown(item.RealFileName));
        }

        private static string ArchiveName(VoiceItem item) => AlphaNumericObfuscator.Obfuscate(Path.GetFileNameWithoutExtension(item.FileName.ToLower())) + ".zip";

        // NewDownLoadResource / RealModelDown: the download manager App starts fetches the model archive.
        private static void Fetch(VoiceItem item)
        {
            var zip = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ArchiveName(item));
            File.Delete(zip);
            var manager = VoiceChanger.Down.OssExeDownloadManager.Instance;
            manager.InitializeClient(VoiceOssHelp.Endpoint, "YOUR_OSS_ACCESS_KEY_ID", VoiceOssHelp.BucketName).Wait();
            var done = new TaskCompletionSource<int>();
            manager.EnqueueDownload("Onnx/" + item.FileName, zip, VoiceChanger.Down.ExeDownloadPriority.Normal, p =>
            {
                if (p.Progress <= 0 || p.Progress >= 100) done.TrySetResult(p.Progress);
            }, true);
            Assert.True(done.Task.Wait(20000));
            Assert.Equal(100, done.Task.Result);
        }

        [Fact]
        public void EachRealTimeVoiceIsFetchedAndReachesItsEngine() => WithCatalogue(voices =>
        {
            var settings = AppSettings.Instance;
            var old = (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.InputDevice, settings.DeviceSettings.OutputDevice);
            try
            {
                // IsCanSele: an effect voice needs its VideoPath file, which DownLoadResource fetches.
                foreach (var effect in new[] { voices["Original_00"], voices["Normal_17"], voices["Normal_20"] })
                {
                    foreach (var name in new[] { effect.FileName, effect.RealFileName + ".wav" })
                        File.Delete(Path.Combine(VoiceOssHelp.mp3DownloadPath, name));
                    Assert.Equal("", PathUtils.IsNeedToDown(effect.VideoPath));
                    VoiceOssHelp.DownloadFileWithProgressAsync("SoundEffect/" + effect.FileName, null).GetAwaiter().GetResult();
                    Assert.NotEqual("", PathUtils.IsNeedToDown(effect.VideoPath));
                }
                var ai = voices["ai_girl"];
                Fetch(ai);
                Unpack(ai, ArchiveName(ai));

                var manager = ContainerLocator.Container.Resolve<VoiceChangerManager>();
                settings.DeviceSettings.InputDevice = settings.DeviceSettings.OutputDevice = new AudioDeviceInfo { FMODIndex = 0 };
                // The effect voice runs on FMOD (its stand-in has no drivers but runs); the time the chain
                // runs is the usage time App reports at exit.
                manager.SwitchTo(voices["Normal_17"]).Wait();
                int used = GlobalTimer.Instance.GetElapsedSeconds();
                manager.StartAsync().Wait();
                var fmod = Field(manager, "_fmod");
                var first = (CancellationTokenSource)Field(fmod, "_updateCts");
                // another voice chosen while it runs: the chain is stopped and started again with it
                manager.SwitchTo(voices["Normal_20"]).Wait();
                Assert.True(first.IsCancellationRequested);
                Assert.False(((CancellationTokenSource)Field(fmod, "_updateCts")).IsCancellationRequested);
                Assert.Same(fmod, Field(manager, "_current"));
                Assert.Same(voices["Normal_20"], settings.VoiceSettings.VoiceItem);
                Assert.True(SpinWait.SpinUntil(() => GlobalTimer.Instance.GetElapsedSeconds() > used, 5000));
                manager.StopAsync().Wait();
                Assert.False(GlobalTimer.Instance.IsRunning);
                // Original_00 and the AI voice go to the NAudio engines, which stop at Windows audio (winmm).
                manager.SwitchTo(voices["Original_00"]).Wait();
                Assert.IsType<DllNotFoundException>(Record.Exception(() => manager.StartAsync().Wait())?.InnerException);
                Assert.Null(Field(Field(manager, "_ai"), "_queue"));
                manager.SwitchTo(ai).Wait();
                Assert.IsType<DllNotFoundException>(Record.Exception(() => manager.StartAsync().Wait())?.InnerException);
                // the AI engine had opened its queue on the unpacked model
                var model = (string)Field(Field(Field(manager, "_ai"), "_queue"), "_rvcModelPath");
                Assert.Equal(Path.Combine(VoiceOssHelp.OnnxDownloadPath, ai.RealFileName), model);
                Assert.True(File.Exists(model));
            }
            finally
            {
                (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.InputDevice, settings.DeviceSettings.OutputDevice) = old;
            }
        });

        [Fact]
        public void HelperDownloadsFromEachPageCompleteOnThatPage() => WithCatalogue(voices =>
        {
            // OpenExeToDown on each page: the item is looked up in the page's own list (the real-time
            // list holds every voice) and selected there at 100.
            var pages = new Dictionary<string, List<VoiceItem>>
            {
                ["RealTime"] = voices.Values.Where(v => v.VoiceType != VoiceType.SoundEffect).ToList(),
                ["Recording"] = new List<VoiceItem> { voices["rec_boy"] },
                ["File"] = new List<VoiceItem> { voices["file_cat"] },
            };
            var selected = new BlockingCollection<string>();
            var psi = new ProcessStartInfo(Path.Combine(ShellTestEnv.TestDir, "VoiceChanger.Down.exe")) { UseShellExecute = false, CreateNoWindow = true };
            psi.EnvironmentVariables["HOME"] = ShellTestEnv.OssRoot; // the helper's registry and log stay in the temp folder
            var helper = Process.Start(psi);
            try
            {
                foreach (var (page, id) in new[] { ("Recording", "rec_boy"), ("File", "file_cat"), ("RealTime", "ai_girl"), ("File", "file_cat") })
                {
                    var item = voices[id];
                    item.OssKey = "Onnx/" + item.FileName;
                    item.DownExeLocalPath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ArchiveName(item));
                    File.Delete(item.DownExeLocalPath);
                    new DownloaderExeClient().ListenProgress(id, progress =>
                    {
                        if (pages[page].Any(v => v.Id == progress.Id) && (progress.Progress <= 0 || progress.Progress >= 100))
                            selected.Add($"{page} {progress.Id} {progress.Progress}");
                    });
                    // SendTask's line (its EnsureDownloaderRunning looks for the helper beside the test runner)
                    using (var pipe = new NamedPipeClientStream(".", "VoiceChanger_Task", PipeDirection.Out))
                    {
                        pipe.Connect(20000);
                        using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                            writer.WriteLine(JsonConvert.SerializeObject(item));
                    }
                    Assert.True(selected.TryTake(out var result, 30000));
                    Assert.Equal($"{page} {id} 100", result);
                    Assert.True(File.Exists(item.DownExeLocalPath));
                }
            }
            finally
            {
                helper.Kill();
                helper.WaitForExit();
            }
        });

        [Fact]
        public void FilePageModelIsFetchedUnpackedAndConvertsAWavThatIsSaved() => WithCatalogue(voices =>
        {
            var cat = voices["file_cat"];
            Fetch(cat);
            Unpack(cat, ArchiveName(cat));

            // FileVoiceChange, then SaveFile, with a WAV of 0.1 then 0.3
            var input = ShellTestEnv.TempFile("speech.wav");
            Directory.CreateDirectory(Path.GetDirectoryName(input));
            var samples = Enumerable.Range(0, 16000).Select(i => i < 8000 ? 0.1f : 0.3f).ToArray();
            using (var w = new WaveFileWriter(input, new WaveFormat(16000, 16, 1)))
                w.WriteSamples(samples, 0, samples.Length);
            var audio = ContainerLocator.Container.Resolve<IAudioService>();
            var output = audio.ChangeFileVoice(input, cat, 0, "wav");
            audio.LoadAudio(output);
            using (var reader = new WaveFileReader(output))
            {
                // the test model gives back each frame's mean level, at the model's rate
                Assert.Equal(cat.AiInferSettings.AiInfer_SampleRate, reader.WaveFormat.SampleRate);
                var result = new float[40000];
                reader.ToSampleProvider().Read(result, 0, result.Length);
                Assert.Equal(0.1f, result[10000], 2);
                Assert.Equal(0.3f, result[30000], 2);
            }
            var folder = ShellTestEnv.TempFile("saved");
            Directory.CreateDirectory(folder);
            audio.Dispose();
            AudioHelper.Move(output, folder);
            var saved = Path.Combine(folder, Path.GetFileName(output));
            using (new FileStream(saved, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            Assert.False(File.Exists(output));
        });

        // SoundLibraryViewModel.SelectItemAsync: the sound is looked up by FileName and downloaded when
        // missing; VideoPath, the file the soundboard plays, is the file found, and FileName becomes
        // RealFileName plus its extension.
        private static void Choose(VoiceItem sound)
        {
            string videoPath = PathUtils.IsNeedToDown(sound.FileName);
            if (videoPath == "")
            {
                VoiceOssHelp.DownloadFileWithProgressAsync("SoundEffect/" + sound.FileName, null).GetAwaiter().GetResult();
                videoPath = PathUtils.IsNeedToDown(sound.FileName);
            }
            sound.VideoPath = videoPath;
            sound.FileName = sound.RealFileName + Path.GetExtension(videoPath.ToLower());
            Assert.True(File.Exists(sound.VideoPath));
        }

        [Fact]
        public void SoundboardAndOwnSoundsPlayTheFileThatIsThere() => WithCatalogue(voices =>
        {
            var (applause, rain) = (voices["snd_applause"], voices["snd_rain"]);
            foreach (var name in new[] { applause.FileName, rain.FileName, applause.RealFileName + ".wav", rain.RealFileName + ".wav" })
                File.Delete(Path.Combine(VoiceOssHelp.mp3DownloadPath, name));
            Choose(applause);
            Choose(rain);
            Choose(applause);
            // WindowLoaded / ChangeItemToSele: the recent sound is chosen again from the catalogue.
            FavourtyHelp.SetSoundRecently(applause, FavourtyHelp.SoundRecentlyUsedPath);
            Choose(voices[FavourtyHelp.GetRecentlyData(FavourtyHelp.SoundRecentlyUsedPath).First().Id]);

            // UpMusicViewModel.UpMusic stores an own sound under its rewritten name; the page finds it.
            var own = new VoiceItem { Id = "OtherGroupId01", FileName = "OtherGroupId01.wav" };
            var stored = Path.Combine(FavourtyHelp.LocalMineVideoPath, AlphaNumericObfuscator.Obfuscate(own.Id.ToLower()) + ".wav");
            File.Copy(applause.VideoPath, stored, true);
            try
            {
                own.VideoPath = PathUtils.IsNeedToDown(own.FileName);
                Assert.Equal(stored, own.VideoPath);
            }
            finally
            {
                File.Delete(stored);
            }
        });

        [Fact]
        public void AudioDurationOfAWav()
        {
            var path = ShellTestEnv.TempFile("tone.wav");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var writer = new WaveFileWriter(path, new WaveFormat(16000, 16, 1)))
                writer.Write(new byte[16000 * 2 * 3 / 2], 0, 16000 * 3);
            Assert.Equal(1.5, AudioDurationCalculator.GetAudioDuration(path), 3);
            Assert.Equal(-1, AudioDurationCalculator.GetAudioDuration(ShellTestEnv.TempFile("none.wav")));
        }
    }
}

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

        [Fact]
        public void EachRealTimeVoiceIsFetchedAndReachesItsEngine() => WithCatalogue(voices =>
        {
            var settings = AppSettings.Instance;
            var old = (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.InputDevice, settings.DeviceSettings.OutputDevice);
            Process helper = null;
            try
            {
                // IsCanSele: an effect voice needs its VideoPath file, which DownLoadResource fetches.
                foreach (var effect in new[] { voices["Original_00"], voices["Normal_17"] })
                {
                    File.Delete(Path.Combine(VoiceOssHelp.mp3DownloadPath, effect.FileName));
                    Assert.Equal("", PathUtils.IsNeedToDown(effect.VideoPath));
                    VoiceOssHelp.DownloadFileWithProgressAsync("SoundEffect/" + effect.FileName, null).GetAwaiter().GetResult();
                    Assert.NotEqual("", PathUtils.IsNeedToDown(effect.VideoPath));
                }

                // OpenExeToDown: the helper process fetches the model archive to its rewritten name.
                var ai = voices["ai_girl"];
                ai.OssKey = "Onnx/" + ai.FileName;
                ai.DownExeLocalPath = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ArchiveName(ai));
                File.Delete(ai.DownExeLocalPath);
                var psi = new ProcessStartInfo(Path.Combine(ShellTestEnv.TestDir, "VoiceChanger.Down.exe")) { UseShellExecute = false, CreateNoWindow = true };
                psi.EnvironmentVariables["HOME"] = ShellTestEnv.OssRoot; // the helper's registry and log stay in the temp folder
                helper = Process.Start(psi);
                var progress = new BlockingCollection<DownloadProgress>();
                new DownloaderExeClient().ListenProgress(progress.Add);
                // SendTask's line (EnsureDownloaderRunning names WPF's Dispatcher)
                using (var pipe = new NamedPipeClientStream(".", "VoiceChanger_Task", PipeDirection.Out))
                {
                    pipe.Connect(20000);
                    using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                        writer.WriteLine(JsonConvert.SerializeObject(ai));
                }
                DownloadProgress last = null;
                while ((last == null || last.Progress > 0 && last.Progress < 100) && progress.TryTake(out last, 30000))
                    Assert.Equal("ai_girl", last.Id);
                Assert.Equal(100, last?.Progress);
                Unpack(ai, ArchiveName(ai));

                var manager = ContainerLocator.Container.Resolve<VoiceChangerManager>();
                settings.DeviceSettings.InputDevice = settings.DeviceSettings.OutputDevice = new AudioDeviceInfo { FMODIndex = 0 };
                // The effect voice runs on FMOD (its stand-in has no drivers but runs); the time the chain
                // runs is the usage time App reports at exit.
                manager.SwitchTo(voices["Normal_17"]).Wait();
                int used = GlobalTimer.Instance.GetElapsedSeconds();
                manager.StartAsync().Wait();
                Assert.True(manager.IsRunning);
                Thread.Sleep(1100);
                manager.StopAsync().Wait();
                Assert.True(GlobalTimer.Instance.GetElapsedSeconds() >= used + 1);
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
                helper?.Kill();
                helper?.WaitForExit();
                (settings.VoiceSettings.VoiceItem, settings.DeviceSettings.InputDevice, settings.DeviceSettings.OutputDevice) = old;
            }
        });

        [Fact]
        public void FilePageModelIsFetchedUnpackedAndConvertsAWavThatIsSaved() => WithCatalogue(voices =>
        {
            // NewDownLoadResource: the download manager App starts fetches the page's model archive.
            var cat = voices["file_cat"];
            var zip = Path.Combine(VoiceOssHelp.OnnxTempDownloadPath, ArchiveName(cat));
            File.Delete(zip);
            var manager = VoiceChanger.Down.OssExeDownloadManager.Instance;
            manager.InitializeClient(VoiceOssHelp.Endpoint, "YOUR_OSS_ACCESS_KEY_ID", VoiceOssHelp.BucketName).Wait();
            var done = new TaskCompletionSource<int>();
            manager.EnqueueDownload("Onnx/" + cat.FileName, zip, VoiceChanger.Down.ExeDownloadPriority.Normal, p =>
            {
                if (p.Progress <= 0 || p.Progress >= 100) done.TrySetResult(p.Progress);
            }, true);
            Assert.True(done.Task.Wait(20000));
            Assert.Equal(100, done.Task.Result);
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

        [Fact]
        public void SoundboardAndOwnSoundsPlayTheFileThatIsThere() => WithCatalogue(voices =>
        {
            // SoundLibraryViewModel.SelectItemAsync: a missing sound is downloaded, and VideoPath, the
            // file the soundboard plays, is the file that is there.
            var sound = voices["snd_applause"];
            File.Delete(Path.Combine(VoiceOssHelp.mp3DownloadPath, sound.FileName));
            Assert.Equal("", PathUtils.IsNeedToDown(sound.FileName));
            VoiceOssHelp.DownloadFileWithProgressAsync("SoundEffect/" + sound.FileName, null).GetAwaiter().GetResult();
            sound.VideoPath = PathUtils.IsNeedToDown(sound.FileName);
            Assert.True(File.Exists(sound.VideoPath));

            // UpMusicViewModel.UpMusic stores an own sound under its rewritten name; the page finds it.
            var own = new VoiceItem { Id = "OtherGroupId01", FileName = "OtherGroupId01.wav" };
            var stored = Path.Combine(FavourtyHelp.LocalMineVideoPath, AlphaNumericObfuscator.Obfuscate(own.Id.ToLower()) + ".wav");
            File.Copy(sound.VideoPath, stored, true);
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

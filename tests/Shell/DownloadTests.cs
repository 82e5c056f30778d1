using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using VoiceChanger.Common.Help;
using VoiceChanger.Core.Models;
using VoiceChanger.Infrastructure;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Zip.SevenZipWarpper;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class DownloadTests
    {
        private static byte[] PutZip(string key, string entry, byte[] content)
        {
            var path = Path.Combine(ShellTestEnv.Bucket, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var s = zip.CreateEntry(entry).Open())
                s.Write(content, 0, content.Length);
            return File.ReadAllBytes(path);
        }

        /// <summary>
        /// DownSystemOnnx's two steps (its progress is posted through WPF's dispatcher, which Mono
        /// lacks): the base model archive is fetched into the model folder, then unpacked there.
        /// </summary>
        [Fact]
        public void BaseModelIsDownloadedAndUnpacked()
        {
            ShellTestEnv.UseOss();
            var model = Enumerable.Range(0, 300_000).Select(i => (byte)(i * 7)).ToArray();
            var zipBytes = PutZip("Onnx/test_base.zip", ConsTrans.OnnxFileName, model);
            var archive = Path.Combine(VoiceOssHelp.OnnxDownloadPath, "test_base.zip");
            var outDir = ShellTestEnv.TempFile("model");
            try
            {
                var percents = new List<int>();
                VoiceOssHelp.DownloadOnnxBaseFileWithProgressAsync("Onnx/test_base.zip", a => percents.Add(a.PercentDone)).GetAwaiter().GetResult();
                Assert.Equal(zipBytes, File.ReadAllBytes(archive));
                Assert.Equal(100, percents.Last());
                Assert.Equal(percents.OrderBy(p => p), percents);

                var done = new TaskCompletionSource<bool>();
                SevenZip.TryDecompress(new ArchiveFile { FilePath = archive }, outDir, null, null, null, ok => done.SetResult(ok));
                Assert.True(done.Task.Wait(10000) && done.Task.Result);
                Assert.Equal(model, File.ReadAllBytes(Path.Combine(outDir, ConsTrans.OnnxFileName)));

                // A missing archive reports 0 and leaves nothing.
                percents.Clear();
                VoiceOssHelp.DownloadOnnxBaseFileWithProgressAsync("Onnx/none.zip", a => percents.Add(a.PercentDone)).GetAwaiter().GetResult();
                Assert.Equal(new[] { 0 }, percents);
                Assert.False(File.Exists(Path.Combine(VoiceOssHelp.OnnxDownloadPath, "none.zip")));

                // A cancelled unpack reports failure.
                var cancelled = new TaskCompletionSource<bool>();
                SevenZip.TryDecompress(new ArchiveFile { FilePath = archive }, ShellTestEnv.TempFile("model2"), null, null, () => true, ok => cancelled.SetResult(ok));
                Assert.True(cancelled.Task.Wait(10000));
                Assert.False(cancelled.Task.Result);
            }
            finally
            {
                File.Delete(archive);
            }
        }

        /// <summary>
        /// Start-up's base model from the sample storage, in DownSystemOnnx's steps: the archive App names is
        /// fetched to 100 and unpacked into the model folder, where CheckDownloadVec762Onnx finds the model.
        /// </summary>
        [Fact]
        public void StartUpBaseModelComesFromTheSampleStorage()
        {
            ShellTestEnv.UseOss();
            const string name = "local_dmVjLTc2OC.zip"; // as App passes it
            var archive = PathUtils.CreatUserFilePath(name, ConsTrans.VoiceOnnxDirctName);
            var check = new OnnxFileService();
            Assert.False(check.CheckDownloadVec762Onnx());
            try
            {
                var percents = new List<int>();
                VoiceOssHelp.DownloadOnnxBaseFileWithProgressAsync($"Onnx/{name}", a => percents.Add(a.PercentDone)).GetAwaiter().GetResult();
                Assert.Equal(100, percents.Last());
                var done = new TaskCompletionSource<bool>();
                SevenZip.TryDecompress(new ArchiveFile { FilePath = archive }, PathUtils.CreateFileDirectoryIfNeed(ConsTrans.VoiceOnnxDirctName), null, null, null, ok => done.SetResult(ok));
                Assert.True(done.Task.Wait(10000) && done.Task.Result);
                Assert.True(check.CheckDownloadVec762Onnx());
            }
            finally
            {
                File.Delete(archive);
                File.Delete(PathUtils.CreatUserFilePath(ConsTrans.OnnxFileName, ConsTrans.VoiceOnnxDirctName));
            }
        }

        [Fact]
        public void TaskSentToTheHelperProcessReportsProgressAndDeliversTheFile()
        {
            ShellTestEnv.UseOss();
            var content = Enumerable.Range(0, 3_000_000).Select(i => (byte)(i % 251)).ToArray();
            var source = Path.Combine(ShellTestEnv.Bucket, "Onnx", "exe_task.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, content);
            var target = ShellTestEnv.TempFile("exe_task.zip");
            Process helper = null;
            var progress = new BlockingCollection<DownloadProgress>();
            try
            {
                var item = new VoiceItem { Id = "exe_task", OssKey = "Onnx/exe_task.zip", DownExeLocalPath = target };
                // SendTask and EnsureDownloaderRunning name WPF's Dispatcher, so Mono cannot compile them:
                // the helper is started and the task line written here as they do it.
                var psi = new ProcessStartInfo(Path.Combine(ShellTestEnv.TestDir, "VoiceChanger.Down.exe")) { UseShellExecute = false, CreateNoWindow = true };
                psi.EnvironmentVariables["HOME"] = ShellTestEnv.OssRoot; // the helper's registry and log stay in the temp folder
                helper = Process.Start(psi);
                new DownloaderExeClient().ListenProgress(p => progress.Add(p));
                using (var pipe = new NamedPipeClientStream(".", "VoiceChanger_Task", PipeDirection.Out))
                {
                    pipe.Connect(20000);
                    using (var writer = new StreamWriter(pipe) { AutoFlush = true })
                        writer.WriteLine(JsonConvert.SerializeObject(item));
                }

                DownloadProgress last = null;
                while (progress.TryTake(out var p, 30000))
                {
                    Assert.Equal("exe_task", p.Id);
                    Assert.True(last == null || p.Progress >= last.Progress);
                    last = p;
                    if (p.Progress >= 100) break;
                }
                Assert.Equal(100, last?.Progress);
                Assert.Equal(content, File.ReadAllBytes(target));
            }
            finally
            {
                helper?.Kill();
                File.Delete(source);
            }
        }
    }
}

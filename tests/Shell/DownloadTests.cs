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

                // An unpack told not to go on reports failure.
                var cancelled = new TaskCompletionSource<bool>();
                SevenZip.TryDecompress(new ArchiveFile { FilePath = archive }, ShellTestEnv.TempFile("model2"), null, null, () => false, ok => cancelled.SetResult(ok));
                Assert.True(cancelled.Task.Wait(10000));
                Assert.False(cancelled.Task.Result);
            }
            finally
            {
                File.Delete(archive);
            }
        }
    }
}

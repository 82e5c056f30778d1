using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VoiceChanger.Common.Help;
using VoiceChanger.Infrastructure;
using VoiceChanger.Shell.Tools;
using VoiceChanger.Zip.SevenZipWarpper;
using Xunit;

namespace VoiceChanger.Tests.Shell
{
    public class DownloadTests
    {
        /// <summary>
        /// Start-up's base model from the sample storage, in DownSystemOnnx's steps (its progress is posted
        /// through WPF's dispatcher, which Mono lacks): the archive App names is fetched to 100 and unpacked
        /// into the model folder, where CheckDownloadVec762Onnx finds the model.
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
                // An unpack told not to go on reports failure.
                var stopped = new TaskCompletionSource<bool>();
                SevenZip.TryDecompress(new ArchiveFile { FilePath = archive }, ShellTestEnv.TempFile("model2"), null, null, () => false, stopped.SetResult);
                Assert.False(stopped.Task.Wait(10000) && stopped.Task.Result);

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
    }
}

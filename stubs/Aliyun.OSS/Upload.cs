// Stand-in for the Aliyun OSS SDK (see OssClient.cs): uploads into the local folder and the SDK's
// transfer progress arguments, as the voice changer's storage helper (VoiceOssHelp) uses them.
using System;
using System.IO;

namespace Aliyun.OSS
{
    public partial interface IOss
    {
        PutObjectResult PutObject(string bucketName, string key, Stream content);
    }

    public partial class PutObjectResult
    {
        public string ETag { get; set; }
    }

    public partial class StreamTransferProgressArgs : EventArgs
    {
        public StreamTransferProgressArgs(long incrementTransferred, long transferredBytes, long totalBytes)
        {
            IncrementTransferred = incrementTransferred;
            TransferredBytes = transferredBytes;
            TotalBytes = totalBytes;
        }

        public long IncrementTransferred { get; }
        public long TransferredBytes { get; }
        public long TotalBytes { get; }
        public int PercentDone => TotalBytes <= 0 ? 0 : (int)(TransferredBytes * 100 / TotalBytes);
    }

    public partial class OssClient
    {
        public PutObjectResult PutObject(string bucketName, string key, Stream content)
        {
            string path = Path.Combine(_root, bucketName, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path)) content.CopyTo(file);
            return new PutObjectResult { ETag = key };
        }
    }
}

// Stand-in for the Aliyun OSS SDK: a working replacement over a local folder. The environment variable
// VOICECHANGER_OSS_ROOT names the folder; object `key` of `bucket` is the file <root>/<bucket>/<key>.
// The endpoint, key id and secret are accepted and not used: no call leaves this machine.
using System;
using System.IO;
using Aliyun.OSS.Common;

namespace Aliyun.OSS.Common
{
    public partial class ClientConfiguration
    {
        public bool IsCname { get; set; }
    }

    public partial class OssException : Exception
    {
        public string ErrorCode { get; }
        public OssException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
    }
}

namespace Aliyun.OSS
{
    public partial interface IOss
    {
        ObjectMetadata GetObjectMetadata(string bucketName, string key);
        OssObject GetObject(GetObjectRequest request);
        Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration);
    }

    public partial class ObjectMetadata
    {
        public long ContentLength { get; set; }
    }

    public partial class GetObjectRequest
    {
        public string BucketName { get; }
        public string Key { get; }
        public long[] Range { get; private set; }
        public GetObjectRequest(string bucketName, string key) { BucketName = bucketName; Key = key; }
        public void SetRange(long start, long end) => Range = new[] { start, end };
    }

    public partial class OssObject : IDisposable
    {
        public Stream Content { get; set; }
        public void Dispose() => Content?.Dispose();
    }

    public partial class OssClient : IOss
    {
        private readonly string _root;

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret, ClientConfiguration configuration)
        {
            _root = Environment.GetEnvironmentVariable("VOICECHANGER_OSS_ROOT");
            // Construction fails when this variable is unset, whereas the SDK's constructor reads
            // no environment variable.
            if (string.IsNullOrEmpty(_root)) throw new InvalidOperationException("VOICECHANGER_OSS_ROOT is not set");
        }

        private string PathOf(string bucketName, string key)
        {
            string path = Path.Combine(_root, bucketName, key);
            if (!File.Exists(path)) throw new OssException("NoSuchKey", "The specified key does not exist: " + key);
            return path;
        }

        public ObjectMetadata GetObjectMetadata(string bucketName, string key)
            => new ObjectMetadata { ContentLength = new FileInfo(PathOf(bucketName, key)).Length };

        public OssObject GetObject(GetObjectRequest request)
        {
            var fs = File.OpenRead(PathOf(request.BucketName, request.Key));
            if (request.Range == null) return new OssObject { Content = fs };
            using (fs)
            {
                long start = request.Range[0], end = Math.Min(request.Range[1], fs.Length - 1);
                var data = new byte[Math.Max(0, end - start + 1)];
                fs.Seek(start, SeekOrigin.Begin);
                for (int n = 0, r; n < data.Length; n += r)
                    if ((r = fs.Read(data, n, data.Length - n)) == 0) break;
                return new OssObject { Content = new MemoryStream(data) };
            }
        }

        /// <summary>
        /// The URI is the object's local file path, with expiration ignored and nothing signed,
        /// whereas the SDK returns a signed HTTP(S) URL that stops working after expiration.
        /// </summary>
        public Uri GeneratePresignedUri(string bucketName, string key, DateTime expiration)
            => new Uri(Path.GetFullPath(Path.Combine(_root, bucketName, key)));
    }
}

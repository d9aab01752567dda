// Stand-in for Aliyun.OSS.OssClient: keeps each bucket as a folder under LocalDir (appSetting "ossLocalDir",
// else %TEMP%/oss-stand-in) and each multipart upload as a folder of numbered parts until it is completed or aborted.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Aliyun.OSS.Common;
using Aliyun.OSS.Model;

namespace Aliyun.OSS
{
    public class OssClient
    {
        /// <summary> The folder that holds the buckets. </summary>
        public static string LocalDir { get; set; } = ConfigurationManager.AppSettings["ossLocalDir"]
            ?? Path.Combine(Path.GetTempPath(), "oss-stand-in");

        private const int MaxParts = 1000;

        /// <summary>
        /// The endpoint and credentials are ignored here; nothing goes to the OSS service, and
        /// every call reads or writes files under LocalDir.
        /// </summary>
        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
        }

        private static string ObjectPath(string bucket, string key) => Path.Combine(LocalDir, bucket, key);

        private static string UploadDir(string uploadId) => Path.Combine(LocalDir, ".uploads", uploadId ?? "");

        public PutObjectResult PutObject(PutObjectRequest request)
        {
            var path = ObjectPath(request.BucketName, request.Key);
            // Bucket folders are created on demand, so a missing bucket never gives NoSuchBucket
            // as it does on OSS.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            Copy(request.Content, path, long.MaxValue, request, request.OnProgress);
            // Only the status is filled in; the real PutObjectResult also carries the object's
            // ETag.
            return new PutObjectResult { HttpStatusCode = HttpStatusCode.OK };
        }

        public void DeleteObject(string bucketName, string key)
        {
            File.Delete(ObjectPath(bucketName, key));
        }

        public InitiateMultipartUploadResult InitiateMultipartUpload(InitiateMultipartUploadRequest request)
        {
            var uploadId = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(UploadDir(uploadId));
            File.WriteAllText(Path.Combine(UploadDir(uploadId), "key"), request.BucketName + "/" + request.Key);
            return new InitiateMultipartUploadResult { UploadId = uploadId };
        }

        public UploadPartResult UploadPart(UploadPartRequest request)
        {
            var dir = CheckUpload(request.BucketName, request.Key, request.UploadId);
            var path = Path.Combine(dir, request.PartNumber + ".part");
            Copy(request.InputStream, path + ".tmp", request.PartSize, request, request.OnProgress);
            File.Delete(path);
            File.Move(path + ".tmp", path);
            var result = new UploadPartResult { PartETag = new PartETag(request.PartNumber, ETag(path)) { Length = new FileInfo(path).Length } };
            result.ResponseMetadata["x-oss-hash-crc64ecma"] = Util.Crc64.Compute(File.ReadAllBytes(path), 0, (int)new FileInfo(path).Length, 0).ToString();
            return result;
        }

        public PartListing ListParts(ListPartsRequest request)
        {
            var dir = CheckUpload(request.BucketName, request.Key, request.UploadId);
            var numbers = Directory.GetFiles(dir, "*.part").Select(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Where(n => n > request.PartNumberMarker).OrderBy(n => n).ToList();
            var page = numbers.Take(MaxParts).ToList();
            return new PartListing
            {
                Parts = page.Select(n => new Part { PartNumber = n, ETag = ETag(Path.Combine(dir, n + ".part")) }).ToList(),
                IsTruncated = numbers.Count > page.Count,
                NextPartNumberMarker = page.LastOrDefault(),
            };
        }

        public CompleteMultipartUploadResult CompleteMultipartUpload(CompleteMultipartUploadRequest request)
        {
            var dir = CheckUpload(request.BucketName, request.Key, request.UploadId);
            var path = ObjectPath(request.BucketName, request.Key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var output = File.Create(path))
            {
                // Parts are joined in the order listed, with no check for ascending part numbers
                // or minimum part size, both of which OSS rejects.
                foreach (var partETag in request.PartETags)
                {
                    var partPath = Path.Combine(dir, partETag.PartNumber + ".part");
                    if (!File.Exists(partPath) || ETag(partPath) != partETag.ETag)
                        throw new OssException("InvalidPart", $"part {partETag.PartNumber} does not match");
                    using (var input = File.OpenRead(partPath))
                        input.CopyTo(output);
                }
            }
            Directory.Delete(dir, true);
            return new CompleteMultipartUploadResult { Location = path };
        }

        public void AbortMultipartUpload(AbortMultipartUploadRequest request)
        {
            Directory.Delete(CheckUpload(request.BucketName, request.Key, request.UploadId), true);
        }

        private static string CheckUpload(string bucket, string key, string uploadId)
        {
            var dir = UploadDir(uploadId);
            var keyFile = Path.Combine(dir, "key");
            if (string.IsNullOrEmpty(uploadId) || !File.Exists(keyFile) || File.ReadAllText(keyFile) != bucket + "/" + key)
                throw new OssException(OssErrorCode.NoSuchUpload, "The specified upload does not exist.");
            return dir;
        }

        private static string ETag(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
        }

        private static void Copy(Stream input, string path, long size, object sender, Action<object, StreamTransferProgressArgs> progress)
        {
            var buffer = new byte[64 * 1024];
            long done = 0;
            using (var output = File.Create(path))
            {
                while (done < size)
                {
                    var read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, size - done));
                    if (read <= 0)
                        break;
                    output.Write(buffer, 0, read);
                    done += read;
                    progress(sender, new StreamTransferProgressArgs(read, done, size));
                }
            }
        }
    }
}

// Stand-in for the Aliyun.OSS parts the whiteboard's resumable transfers use: object metadata and reads over the local folder,
// checkpoint files of resumable uploads/downloads, ranged GETs, and the CRC-64 (ECMA-182, as OSS reports it) with its combine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Aliyun.OSS.Common.Internal;
using Aliyun.OSS.Util;

namespace Aliyun.OSS
{
    public class ObjectMetadata
    {
        public long ContentLength { get; set; }
        public string ContentType { get; set; }
        public string ETag { get; set; }
        public string ContentMd5 { get; set; }
        public string Crc64 { get; set; }
        public IDictionary<string, object> HttpMetadata { get; } = new Dictionary<string, object>();

        public void AddHeader(string key, object value) => HttpMetadata[key] = value;
    }

    public class OssObject : IDisposable
    {
        public Stream Content { get; set; }
        public long ContentLength { get; set; }

        public void Dispose() => Content?.Dispose();
    }

    public class CompleteMultipartUploadResult
    {
        public string Location { get; set; }
    }

    public class GetObjectRequest
    {
        public GetObjectRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }
        public string Key { get; }
        public long[] Range { get; private set; }
        public IList<string> MatchingETagConstraints { get; } = new List<string>();

        /// <summary>Inclusive byte range, as in an HTTP Range header.</summary>
        public void SetRange(long start, long end) => Range = new[] { start, end };
    }

    public class DownloadObjectRequest
    {
        public DownloadObjectRequest(string bucketName, string key, string downloadFile)
        {
            BucketName = bucketName;
            Key = key;
            DownloadFile = downloadFile;
        }

        public string BucketName { get; }
        public string Key { get; }
        public string DownloadFile { get; }
        public long? PartSize { get; set; }
        public int ParallelThreadCount { get; set; }
        public string CheckpointDir { get; set; }
        public IList<string> MatchingETagConstraints { get; } = new List<string>();

        public GetObjectRequest ToGetObjectRequest()
        {
            var request = new GetObjectRequest(BucketName, Key);
            foreach (var etag in MatchingETagConstraints)
                request.MatchingETagConstraints.Add(etag);
            return request;
        }
    }

    public class ResumablePartContext
    {
        public int PartId { get; set; }
        public long Position { get; set; }
        public long Length { get; set; }
        public bool IsCompleted { get; set; }
        public PartETag PartETag { get; set; }
        public ulong Crc64 { get; set; }
    }

    /// <summary>Checkpoint of a resumable upload, kept as a text file under the checkpoint folder.</summary>
    public class ResumableContext
    {
        public ResumableContext(string bucketName, string key, string checkpointDir)
        {
            BucketName = bucketName;
            Key = key;
            if (!string.IsNullOrEmpty(checkpointDir))
            {
                using (var md5 = MD5.Create())
                    CheckpointFile = Path.Combine(checkpointDir, BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(bucketName + "/" + key))).Replace("-", "") + ".ucp");
            }
        }

        public string BucketName { get; }
        public string Key { get; }
        public string CheckpointFile { get; }
        public string UploadId { get; set; }
        public string ContentMd5 { get; set; }
        public List<ResumablePartContext> PartContextList { get; set; } = new List<ResumablePartContext>();

        protected virtual IEnumerable<string> Header() => new[] { UploadId ?? "", ContentMd5 ?? "" };

        protected virtual void ReadHeader(string[] header)
        {
            UploadId = header[0];
            ContentMd5 = header[1];
        }

        public bool Load()
        {
            if (CheckpointFile == null || !File.Exists(CheckpointFile))
                return false;
            try
            {
                var lines = File.ReadAllLines(CheckpointFile);
                ReadHeader(lines[0].Split('\t'));
                PartContextList = lines.Skip(1).Select(line => line.Split('\t')).Select(p => new ResumablePartContext
                {
                    PartId = int.Parse(p[0]),
                    Position = long.Parse(p[1]),
                    Length = long.Parse(p[2]),
                    IsCompleted = p[3] == "1",
                    Crc64 = ulong.Parse(p[4]),
                    PartETag = p[5].Length == 0 ? null : new PartETag(int.Parse(p[0]), p[5]) { Length = long.Parse(p[2]) },
                }).ToList();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Dump()
        {
            if (CheckpointFile == null)
                return;
            Directory.CreateDirectory(Path.GetDirectoryName(CheckpointFile));
            var lines = new[] { string.Join("\t", Header()) }.Concat(PartContextList.Select(p =>
                string.Join("\t", p.PartId, p.Position, p.Length, p.IsCompleted ? "1" : "0", p.Crc64, p.PartETag?.ETag ?? "")));
            File.WriteAllLines(CheckpointFile, lines);
        }

        public void Clear()
        {
            if (CheckpointFile != null && File.Exists(CheckpointFile))
                File.Delete(CheckpointFile);
        }
    }

    public class ResumableDownloadContext : ResumableContext
    {
        public ResumableDownloadContext(string bucketName, string key, string checkpointDir) : base(bucketName, key, checkpointDir)
        {
        }

        public string ETag { get; set; }
        public string Crc64 { get; set; }

        protected override IEnumerable<string> Header() => base.Header().Concat(new[] { ETag ?? "", Crc64 ?? "" });

        protected override void ReadHeader(string[] header)
        {
            base.ReadHeader(header);
            ETag = header[2];
            Crc64 = header[3];
        }
    }

    /// <summary>Reads, metadata and single puts over the stand-in's local folder (see OssClient.LocalDir).</summary>
    public static class OssClientObjectExtensions
    {
        static string ObjectPath(string bucket, string key) => Path.Combine(OssClient.LocalDir, bucket, key);

        public static ObjectMetadata GetObjectMetadata(this OssClient client, string bucketName, string key)
        {
            var path = ObjectPath(bucketName, key);
            if (!File.Exists(path))
                throw new Common.OssException("NoSuchKey", "The specified key does not exist.");
            byte[] md5Hash;
            ulong crc;
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
                md5Hash = md5.ComputeHash(stream);
            using (var stream = new Crc64Stream(File.OpenRead(path), null, new FileInfo(path).Length))
            {
                stream.CopyTo(Stream.Null);
                crc = BitConverter.ToUInt64(stream.CalculatedHash, 0);
            }
            // Here the ETag is always the whole file's MD5 and ContentType is guessed from the
            // key's extension. OSS instead returns the Content-Type stored at upload and gives
            // objects built by multipart upload an ETag that is not their MD5.
            return new ObjectMetadata
            {
                ContentLength = new FileInfo(path).Length,
                ETag = BitConverter.ToString(md5Hash).Replace("-", ""),
                ContentMd5 = Convert.ToBase64String(md5Hash),
                Crc64 = crc.ToString(),
                ContentType = HttpUtils.GetContentType(key, null),
            };
        }

        public static OssObject GetObject(this OssClient client, string bucketName, string key) => client.GetObject(new GetObjectRequest(bucketName, key));

        public static OssObject GetObject(this OssClient client, GetObjectRequest request)
        {
            var path = ObjectPath(request.BucketName, request.Key);
            var meta = client.GetObjectMetadata(request.BucketName, request.Key);
            if (request.MatchingETagConstraints.Count > 0 && !request.MatchingETagConstraints.Contains(meta.ETag))
                throw new Common.OssException("PreconditionFailed", "At least one of the pre-conditions you specified did not hold.");
            var data = File.ReadAllBytes(path);
            // An invalid range, such as a start past the end or an end before the start, gives an
            // exception or an empty stream here. OSS ignores such a range and returns the whole
            // object.
            long start = request.Range?[0] ?? 0;
            long end = Math.Min(request.Range?[1] ?? data.Length - 1, data.Length - 1);
            var part = new MemoryStream(data, (int)start, (int)Math.Max(0, end - start + 1));
            return new OssObject { Content = part, ContentLength = part.Length };
        }

        public static void PutObject(this OssClient client, string bucketName, string key, string fileToUpload)
        {
            using (var stream = File.OpenRead(fileToUpload))
                client.PutObject(new PutObjectRequest(bucketName, key, stream));
        }
    }
}

namespace Aliyun.OSS.Util
{
    public static class HttpUtils
    {
        static readonly Dictionary<string, string> Types = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { ".zip", "application/zip" }, { ".pdf", "application/pdf" }, { ".png", "image/png" }, { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" }, { ".gif", "image/gif" }, { ".mp4", "video/mp4" }, { ".mp3", "audio/mpeg" },
            { ".ppt", "application/vnd.ms-powerpoint" }, { ".pptx", "application/vnd.openxmlformats-officedocument.presentationml.presentation" },
        };

        /// <summary>
        /// Only ten extensions are mapped and every other one falls back to
        /// application/octet-stream, while the SDK's own table covers far more types.
        /// </summary>
        public static string GetContentType(string key, string file)
        {
            var ext = Path.GetExtension(file ?? key ?? "");
            return Types.TryGetValue(ext, out var type) ? type : "application/octet-stream";
        }
    }

    /// <summary>CRC-64/ECMA-182 in its reflected form (poly 0xC96C5795D7870F42, init and final xor all ones), and combining two CRCs.</summary>
    public static class Crc64
    {
        const ulong Poly = 0xC96C5795D7870F42UL;
        static readonly ulong[] Table = Enumerable.Range(0, 256).Select(n =>
        {
            ulong crc = (ulong)n;
            for (int k = 0; k < 8; k++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ Poly : crc >> 1;
            return crc;
        }).ToArray();

        public static ulong Compute(byte[] buffer, int offset, int count, ulong crc)
        {
            crc = ~crc;
            for (int i = offset; i < offset + count; i++)
                crc = Table[(crc ^ buffer[i]) & 0xff] ^ (crc >> 8);
            return ~crc;
        }

        static ulong Times(ulong[] matrix, ulong vector)
        {
            ulong sum = 0;
            for (int i = 0; vector != 0; i++, vector >>= 1)
                if ((vector & 1) != 0)
                    sum ^= matrix[i];
            return sum;
        }

        static void Square(ulong[] square, ulong[] matrix)
        {
            for (int n = 0; n < 64; n++)
                square[n] = Times(matrix, matrix[n]);
        }

        /// <summary>CRC of A followed by B, from CRC(A), CRC(B) and B's length (zlib's method).</summary>
        public static ulong Combine(ulong crc1, ulong crc2, long len2)
        {
            if (len2 <= 0)
                return crc1;
            var even = new ulong[64];
            var odd = new ulong[64];
            odd[0] = Poly;
            ulong row = 1;
            for (int n = 1; n < 64; n++, row <<= 1)
                odd[n] = row;
            Square(even, odd);
            Square(odd, even);
            do
            {
                Square(even, odd);
                if ((len2 & 1) != 0)
                    crc1 = Times(even, crc1);
                len2 >>= 1;
                if (len2 == 0)
                    break;
                Square(odd, even);
                if ((len2 & 1) != 0)
                    crc1 = Times(odd, crc1);
                len2 >>= 1;
            } while (len2 != 0);
            return crc1 ^ crc2;
        }
    }
}

namespace Aliyun.OSS.Common.Internal
{
    /// <summary>Passes a stream through (reading or writing) and keeps the CRC-64 of what went by.</summary>
    public class Crc64Stream : Stream
    {
        readonly Stream _inner;
        ulong _crc;

        public Crc64Stream(Stream inner, byte[] expectedHash, long length)
        {
            _inner = inner;
        }

        /// <summary>Null until the end of the stream is read or CalculateHash is called.</summary>
        public byte[] CalculatedHash { get; private set; }

        public void CalculateHash() => CalculatedHash = BitConverter.GetBytes(_crc);

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = _inner.Read(buffer, offset, count);
            _crc = Crc64.Compute(buffer, offset, read, _crc);
            if (read == 0)
                CalculateHash();
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            _crc = Crc64.Compute(buffer, offset, count, _crc);
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _inner.Length;
        public override long Position { get => _inner.Position; set => throw new NotSupportedException(); }
        public override void Flush() => _inner.Flush();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => _inner.SetLength(value);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}

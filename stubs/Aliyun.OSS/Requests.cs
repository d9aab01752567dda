// Stand-in for the Aliyun.OSS request and result types that the course-design uploads use.
using System;
using System.Collections.Generic;
using System.IO;

namespace Aliyun.OSS
{
    public class StreamTransferProgressArgs : EventArgs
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
    }

    public abstract class TransferRequest
    {
        protected TransferRequest(string bucketName, string key)
        {
            BucketName = bucketName;
            Key = key;
        }

        public string BucketName { get; }
        public string Key { get; }

        public event EventHandler<StreamTransferProgressArgs> StreamTransferProgress;

        internal void OnProgress(object sender, StreamTransferProgressArgs args) => StreamTransferProgress?.Invoke(sender, args);
    }

    public class PutObjectRequest : TransferRequest
    {
        public PutObjectRequest(string bucketName, string key, Stream content) : base(bucketName, key)
        {
            Content = content;
        }

        public Stream Content { get; }
    }

    public class InitiateMultipartUploadRequest : TransferRequest
    {
        public InitiateMultipartUploadRequest(string bucketName, string key) : base(bucketName, key)
        {
        }

        /// <summary>
        /// The metadata argument is dropped, whereas the real request keeps it as ObjectMetadata so
        /// its content type and headers reach the finished object.
        /// </summary>
        public InitiateMultipartUploadRequest(string bucketName, string key, ObjectMetadata objectMetadata) : base(bucketName, key)
        {
        }
    }

    public class InitiateMultipartUploadResult
    {
        public string UploadId { get; set; }
    }

    public abstract class MultipartRequest : TransferRequest
    {
        protected MultipartRequest(string bucketName, string key, string uploadId) : base(bucketName, key)
        {
            UploadId = uploadId;
        }

        public string UploadId { get; }
    }

    public class UploadPartRequest : MultipartRequest
    {
        public UploadPartRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId)
        {
        }

        public Stream InputStream { get; set; }
        public long PartSize { get; set; }
        public int PartNumber { get; set; }
    }

    public class UploadPartResult
    {
        public PartETag PartETag { get; set; }
        public IDictionary<string, string> ResponseMetadata { get; } = new Dictionary<string, string>();
    }

    public class PartETag
    {
        public PartETag(int partNumber, string eTag)
        {
            PartNumber = partNumber;
            ETag = eTag;
        }

        public int PartNumber { get; set; }
        public string ETag { get; set; }
        public long Length { get; set; }
    }

    public class ListPartsRequest : MultipartRequest
    {
        public ListPartsRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId)
        {
        }

        public int PartNumberMarker { get; set; }
    }

    public class Part
    {
        public int PartNumber { get; set; }
        public string ETag { get; set; }
        public PartETag PartETag => new PartETag(PartNumber, ETag);
    }

    public class PartListing
    {
        public IList<Part> Parts { get; set; }
        public int NextPartNumberMarker { get; set; }
        public bool IsTruncated { get; set; }
    }

    public class CompleteMultipartUploadRequest : MultipartRequest
    {
        public CompleteMultipartUploadRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId)
        {
        }

        public IList<PartETag> PartETags { get; } = new List<PartETag>();
        public ObjectMetadata Metadata { get; set; }
    }

    public class AbortMultipartUploadRequest : MultipartRequest
    {
        public AbortMultipartUploadRequest(string bucketName, string key, string uploadId) : base(bucketName, key, uploadId)
        {
        }
    }
}

namespace Aliyun.OSS.Model
{
    public class PutObjectResult
    {
        public System.Net.HttpStatusCode HttpStatusCode { get; set; }
    }
}

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public static class OssErrorCode
    {
        public const string NoSuchUpload = "NoSuchUpload";
    }
}

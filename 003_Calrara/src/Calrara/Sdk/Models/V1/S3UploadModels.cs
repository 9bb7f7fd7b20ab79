/*
 * Messages for an Amazon S3 multipart upload tied to a story: a start request with file name and
 * size, a response with the upload id, part sizing and presigned URLs per part, a request for more
 * URLs starting at a given part, and complete and abort requests keyed by the upload id.
 * Completion sends each part's ETag together with its part number.
 */
using System;
using System.Collections.Generic;

namespace Calrara.Sdk.Models.V1
{
    public class S3UploadRequest
    {
        public Guid StoryId { get; set; }
        public string Name { get; set; }
        public long Size { get; set; }
    }

    public class S3UploadRequestResponse
    {
        public string UploadId { get; set; }
        public int PartCount { get; set; }
        public long PartSize { get; set; }
        public string KeyName { get; set; }
        public List<S3MultiPartUrl> MultipartUrls { get; set; }
    }

    public class S3MultiPartUrl
    {
        public string PresignedUrls { get; set; }
        public int PartNumber { get; set; }
    }

    public class S3UploadAbortRequest
    {
        public Guid StoryId { get; set; }
        public string Name { get; set; }
        public string UploadId { get; set; }
    }

    public class S3UploadCompleteRequest
    {
        public Guid StoryId { get; set; }
        public string Name { get; set; }
        public string UploadId { get; set; }
        /// <summary>
        /// Each S3PartResponse pairs a part number with the ETag returned when that part was
        /// uploaded.
        /// </summary>
        public List<S3PartResponse> PartResponses { get; set; }
    }

    public class S3PartResponse
    {
        public string Etag { get; set; }
        public int PartNumber { get; set; }
    }

    public class S3UploadCompleteResponse
    {
        public string CheckSum { get; set; }
    }

    public class S3UploadGetUrlsRequest
    {
        public Guid StoryId { get; set; }
        public string Name { get; set; }
        public string UploadId { get; set; }
        public int BeginningPartNumber { get; set; }
        public int NumberOfParts { get; set; }
    }

    public class S3UploadGetUrlsResponse
    {
        public List<S3MultiPartUrl> MultipartUrls { get; set; }
    }
}

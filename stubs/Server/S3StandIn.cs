// A plain stand-in of S3 behind the maker's API: multipart uploads whose parts are PUT to the URLs handed
// out, put together under their key on complete, and the stored objects served at /media/{key} without auth.
using System.Security.Cryptography;
using Calrara.Sdk.Models.V1;
using Microsoft.AspNetCore.StaticFiles;

namespace Calrara.Server
{
    public class S3StandIn
    {
        /// <summary>
        /// The app cuts every file into parts of 5 MiB, whatever PartSize says.
        /// </summary>
        public const long PartSize = 5 * 1024 * 1024;

        private class Upload
        {
            public Guid AccountId { get; set; }
            public Guid StoryId { get; set; }
            public string Name { get; set; }
            public string KeyName { get; set; }
            public int PartCount { get; set; }
            public Dictionary<int, string> ETags { get; } = new Dictionary<int, string>();
        }

        private readonly Store _store;
        private readonly string _partsDir;
        private readonly Dictionary<string, Upload> _uploads = new Dictionary<string, Upload>();
        private static readonly FileExtensionContentTypeProvider ContentTypes =
            new FileExtensionContentTypeProvider { Mappings = { [".epub"] = "application/epub+zip" } };

        public S3StandIn(Store store)
        {
            _store = store;
            _partsDir = Path.Combine(store.DataDir, "uploads");
        }

        public static void Map(IEndpointRouteBuilder app, IEndpointRouteBuilder api)
        {
            api.MapPost("/upload/request", async (HttpContext http, S3StandIn s3, PublicUrls urls) =>
                s3.Request(http, urls, await Api.ReadAsync<S3UploadRequest>(http.Request)));
            api.MapGet("/upload/urls", (HttpContext http, S3StandIn s3, PublicUrls urls) => s3.MoreUrls(http, urls));
            api.MapPost("/upload/complete", async (HttpContext http, S3StandIn s3) =>
                s3.Complete(http, await Api.ReadAsync<S3UploadCompleteRequest>(http.Request)));
            api.MapPost("/upload/abort", async (HttpContext http, S3StandIn s3) =>
                s3.Abort(http, await Api.ReadAsync<S3UploadAbortRequest>(http.Request)));
            app.MapPut("/s3/{uploadId}/{partNumber:int}", (string uploadId, int partNumber, HttpRequest request, S3StandIn s3) =>
                s3.PutPart(uploadId, partNumber, request));
            app.MapGet("/media/{**key}", (string key, Store store) =>
            {
                var path = store.ObjectPath(key);
                if (path == null || !File.Exists(path))
                {
                    return Results.NotFound();
                }
                return Results.File(path, ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream", enableRangeProcessing: true);
            });
        }

        private IResult Request(HttpContext http, PublicUrls urls, S3UploadRequest model)
        {
            if (model == null)
            {
                return Api.BadBody();
            }
            if (string.IsNullOrWhiteSpace(model.Name) || Path.GetFileName(model.Name) != model.Name || model.Name.StartsWith('.'))
            {
                return Api.Error(StatusCodes.Status400BadRequest, "Name must be a plain file name.");
            }
            if (model.Size <= 0)
            {
                return Api.Error(StatusCodes.Status400BadRequest, "Size must be above 0.");
            }
            var upload = new Upload
            {
                AccountId = http.Caller().id,
                StoryId = model.StoryId,
                Name = model.Name,
                KeyName = $"stories/{model.StoryId:N}/{model.Name}",
                PartCount = (int)((model.Size + PartSize - 1) / PartSize)
            };
            var uploadId = Guid.NewGuid().ToString("N");
            lock (_uploads)
            {
                _uploads[uploadId] = upload;
            }
            Directory.CreateDirectory(Path.Combine(_partsDir, uploadId));
            return Api.Json(new S3UploadRequestResponse
            {
                UploadId = uploadId,
                PartCount = upload.PartCount,
                PartSize = PartSize,
                KeyName = upload.KeyName,
                MultipartUrls = PartUrls(http.Request, urls, uploadId, 1, upload.PartCount)
            });
        }

        private IResult MoreUrls(HttpContext http, PublicUrls urls)
        {
            var query = http.Request.Query;
            var uploadId = (string)query["UploadId"];
            var upload = Find(http, uploadId, query["StoryId"], query["Name"]);
            if (upload == null)
            {
                return Api.Error(StatusCodes.Status404NotFound, "No such upload.");
            }
            if (!int.TryParse(query["BeginningPartNumber"], out var first) || !int.TryParse(query["NumberOfParts"], out var count) || first < 1 || count < 1)
            {
                return Api.Error(StatusCodes.Status400BadRequest, "BeginningPartNumber and NumberOfParts must be 1 or more.");
            }
            return Api.Json(new S3UploadGetUrlsResponse
            {
                MultipartUrls = PartUrls(http.Request, urls, uploadId, first, Math.Min(count, upload.PartCount - first + 1))
            });
        }

        private static List<S3MultiPartUrl> PartUrls(HttpRequest request, PublicUrls urls, string uploadId, int first, int count)
        {
            // These URLs carry no signature or expiry, while S3's presigned URLs are signed with a
            // key and stop working once they expire.
            return Enumerable.Range(first, Math.Max(0, count))
                .Select(n => new S3MultiPartUrl { PartNumber = n, PresignedUrls = $"{urls.Base(request)}/s3/{uploadId}/{n}" })
                .ToList();
        }

        /// <summary>
        /// Stores one part and answers its quoted MD5 as the ETag, as S3 does.
        /// </summary>
        private async Task<IResult> PutPart(string uploadId, int partNumber, HttpRequest request)
        {
            Upload upload;
            lock (_uploads)
            {
                _uploads.TryGetValue(uploadId, out upload);
            }
            // A part number past PartCount gets 404, while S3 takes any part number from 1 to
            // 10,000 on an open upload.
            if (upload == null || partNumber < 1 || partNumber > upload.PartCount)
            {
                return Results.NotFound();
            }
            var path = Path.Combine(_partsDir, uploadId, partNumber + ".part");
            using var md5 = MD5.Create();
            using (var file = new CryptoStream(File.Create(path), md5, CryptoStreamMode.Write))
            {
                await request.Body.CopyToAsync(file);
            }
            var etag = $"\"{Convert.ToHexStringLower(md5.Hash)}\"";
            lock (_uploads)
            {
                upload.ETags[partNumber] = etag;
            }
            request.HttpContext.Response.Headers.ETag = etag;
            return Results.Ok();
        }

        /// <summary>
        /// Every part must be listed once with the ETag its PUT answered; the parts are joined in part
        /// number order into the object at KeyName.
        /// </summary>
        private IResult Complete(HttpContext http, S3UploadCompleteRequest model)
        {
            if (model == null)
            {
                return Api.BadBody();
            }
            var upload = Find(http, model.UploadId, model.StoryId.ToString(), model.Name);
            if (upload == null)
            {
                return Api.Error(StatusCodes.Status404NotFound, "No such upload.");
            }
            var parts = (model.PartResponses ?? new List<S3PartResponse>()).OrderBy(p => p.PartNumber).ToList();
            lock (_uploads)
            {
                // Every uploaded part must be listed, and the list is sorted here before it is
                // checked. S3 lets a complete name any subset of the uploaded parts and drops the
                // rest, and it answers InvalidPartOrder when the list is not in ascending order.
                // Part sizes go unchecked here, while S3 fails a complete with EntityTooSmall when
                // any part but the last is under 5 MiB.
                var complete = parts.Count == upload.PartCount
                    && parts.Select((part, index) => part.PartNumber == index + 1
                        && upload.ETags.TryGetValue(part.PartNumber, out var etag) && etag == part.Etag).All(ok => ok);
                if (!complete)
                {
                    return Api.Error(StatusCodes.Status400BadRequest, "The parts listed do not match the parts uploaded.");
                }
                _uploads.Remove(model.UploadId);
            }
            var target = _store.ObjectPath(upload.KeyName);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using var md5 = MD5.Create();
            using (var output = new CryptoStream(File.Create(target), md5, CryptoStreamMode.Write))
            {
                foreach (var part in parts)
                {
                    using (var input = File.OpenRead(Path.Combine(_partsDir, model.UploadId, part.PartNumber + ".part")))
                    {
                        input.CopyTo(output);
                    }
                }
            }
            Directory.Delete(Path.Combine(_partsDir, model.UploadId), true);
            return Api.Json(new S3UploadCompleteResponse { CheckSum = Convert.ToHexStringLower(md5.Hash) });
        }

        private IResult Abort(HttpContext http, S3UploadAbortRequest model)
        {
            if (model == null)
            {
                return Api.BadBody();
            }
            if (Find(http, model.UploadId, model.StoryId.ToString(), model.Name) == null)
            {
                return Api.Error(StatusCodes.Status404NotFound, "No such upload.");
            }
            lock (_uploads)
            {
                _uploads.Remove(model.UploadId);
            }
            Directory.Delete(Path.Combine(_partsDir, model.UploadId), true);
            return Results.Ok();
        }

        /// <summary>
        /// The caller's open upload with this id, story and name, else null.
        /// </summary>
        private Upload Find(HttpContext http, string uploadId, string storyId, string name)
        {
            lock (_uploads)
            {
                return uploadId != null && _uploads.TryGetValue(uploadId, out var upload)
                    && upload.AccountId == http.Caller().id
                    && Guid.TryParse(storyId, out var story) && story == upload.StoryId
                    && upload.Name == name
                    ? upload
                    : null;
            }
        }
    }
}

/*
 * Uploads a local file to storage in parts through presigned URLs handed out by the app's upload
 * API, then reports whether it worked and the resulting key name. A request call returns an upload
 * id, the total part count and a first batch of part URLs. Each batch is uploaded one part at a
 * time from a memory-mapped slice of the file, and more URLs are fetched until the URLs received
 * cover the part count. The collected ETags are then sent to the complete route, and any exception
 * after the request leads to a call to the abort route. Progress text is routed through the shared
 * ProgressId and ProgressMessage properties to the caller's callback.
 */
using Calrara.App.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using Calrara.Sdk.Models.V1;
using System.IO;
using System.IO.MemoryMappedFiles;
using Calrara.Sdk.Models;

namespace Calrara.App.Services
{
    /// <summary>
    /// Every API call and part PUT goes through the static _client, so its timeout applies to all
    /// of them.
    /// </summary>
    public class S3UploadService
    {
        // HttpClient is intended to be instantiated once per application, rather than per-use.
        private static HttpClient _client = new HttpClient() {
            Timeout = CommunicationSettings.LongTimeout
        };

        /// <summary>
        /// Receives ProgressId and the prefixed progress text, and its bool result is handed back
        /// to the stream wrapper unchanged.
        /// </summary>
        private Func<string, string, bool> _progressCallback;

        /// <summary>
        /// Each part's byte range is derived from this value, so part N starts at (N - 1) *
        /// _partSize.
        /// </summary>
        private long _partSize { get; set; }

        /// <summary>
        /// Starts as "Unknown" until the caller sets it.
        /// </summary>
        public string ProgressId { get; set; }
        /// <summary>
        /// Prepended to every progress string before it reaches the callback.
        /// </summary>
        public string ProgressMessage { get; set; }
        public S3UploadService(HttpClient client, Func<string, string, bool> progressCallback) {
            // Create a 5 MiB part size
            _partSize = (long)(5 * Math.Pow(2, 20));

            _progressCallback = progressCallback;
            ProgressId = "Unknown";
        }
     
        private bool StreamWrapperCallback(string progress) {
             return _progressCallback(ProgressId, ProgressMessage + progress);
        }

        /// <summary>
        /// Returns (true, KeyName) on success and (false, empty string) after an abort. An
        /// exception thrown by the initial request happens before the try block, so it reaches the
        /// caller directly.
        /// </summary>
        public async Task<(bool Success, String FullUrl)> UploadFileAsync(Guid storyId, string uploadName, string filePath, string authToken)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            long contentLength = fileInfo.Length;

            var requestResponse = await RequestUploadAsync(storyId, uploadName, contentLength, authToken);
            var urls = requestResponse.MultipartUrls;

            int currentCount = 0;
            int remainingPartCount = 0;
            bool done = false;
            List<S3PartResponse> responses = new List<S3PartResponse>();

            try
            {
                // The first batch of URLs comes with the request response and counts toward
                // PartCount.
                currentCount += urls.Count;
                remainingPartCount = requestResponse.PartCount - currentCount;

                // If this isn't all the parts, loop until we are done
                while (!done) {
                    var newResponses = await UploadPartsAsync(filePath, urls);

                    responses.AddRange(newResponses);

                    // If we are done, complete the upload
                    if (currentCount >= requestResponse.PartCount) {
                        break;
                    } else {
                        // Asks for the parts right after those already received. For example, with
                        // PartCount 10 and a first batch of 4, this requests 6 parts starting at
                        // part 5.
                        urls = await GetMoreUrlsAsync(storyId, uploadName, requestResponse.UploadId, currentCount + 1, remainingPartCount, authToken);
                        currentCount += urls.Count;
                        remainingPartCount = requestResponse.PartCount - currentCount;
                    }
                }

                // The ETags are sent in the order their parts were uploaded.
                await CompleteUploadAsync(storyId, uploadName, requestResponse.UploadId, responses, authToken);
                return (true, requestResponse.KeyName);

            }
            catch (Exception e)
            {
                System.Console.Write("UploadFileAsync failed: " + e.Message);
                // The failure is written to the console without a newline. If the abort call
                // itself throws, that exception escapes this method.
                await AbortUploadAsync(storyId, uploadName, requestResponse.UploadId, authToken);
            }
            return (false, String.Empty);
        }

        private async Task<S3UploadRequestResponse> RequestUploadAsync(Guid storyId, string uploadName, long fileSize, string authToken)
        {
            var body = new S3UploadRequest() { StoryId = storyId, Name = uploadName, Size = fileSize };

            return await _client.PostJsonAsync<S3UploadRequestResponse, S3UploadRequest>(App.Settings.Api.UploadEndpoint + "/request", body, authToken);
        }

        /// <summary>
        /// Reads the file length again on each call, so the last part's size follows the file's
        /// current length.
        /// </summary>
        private async Task<List<S3PartResponse>> UploadPartsAsync(string filePath, List<S3MultiPartUrl> multiPartUrls)
        {

            FileInfo fileInfo = new FileInfo(filePath);
            long contentLength = fileInfo.Length;

            List<S3PartResponse> uploadResponses = new List<S3PartResponse>();
            foreach (var uploadUrl in multiPartUrls) {
                // For example, part 3 starts at 2 * 5,242,880 = 10,485,760. In a 12,000,000-byte
                // file its length is capped to the 1,514,240 bytes left.
                long offset = (uploadUrl.PartNumber - 1) * _partSize;
                long length = contentLength - offset;

                // It has to be a multi-part upload or we wouldn't get here, so see how much data is left over
                // and send that much data or the part size, whichever is smaller
                length = (length > _partSize) ? _partSize : length;

                // Parts are awaited one after another.
                var response = await PutPartAsync(new Uri(uploadUrl.PresignedUrls), filePath, offset, length, contentLength);
                // The completion call needs the ETag paired with its part number.
                S3PartResponse responseModel = new S3PartResponse()
                {
                    Etag = response.Headers.ETag.ToString(),
                    PartNumber = uploadUrl.PartNumber
                };


                // We add the responses in order, since we started the parts in order
                uploadResponses.Add(responseModel);
            }
            return uploadResponses;
        }

        private async Task<HttpResponseMessage> PutPartAsync(Uri uri, string path, long offset, long length, long contentLength)
        {
            // Both using declarations dispose the request and the file mapping only when the
            // method returns, which is after the send has finished.
            using var request = new HttpRequestMessage(HttpMethod.Put, uri);
            request.Headers.Add("Accept", "application/json");
            using var mmf = MemoryMappedFile.CreateFromFile(path, FileMode.Open);
            // The view covers only this part's range. The wrapper also gets the offset and the
            // whole file length, and the content reads from it in 32 KiB buffers.
            HttpContent httpContent = new StreamContent(new StreamWrapper(mmf.CreateViewStream(offset, length), offset, contentLength, StreamWrapperCallback)
                                              , 32 * 1024);
            httpContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            request.Content = httpContent;
            return await _client.SendAsync(request);
        }

        private async Task AbortUploadAsync(Guid storyId, string uploadName, string uploadId, string authToken)
        {
            var abortRequest = new S3UploadAbortRequest()
            {
                StoryId = storyId,
                Name = uploadName,
                UploadId = uploadId
            };
            // The response is not read.
            await _client.PostJsonAsync(App.Settings.Api.UploadEndpoint + "/abort", abortRequest, authToken);
        }

        private async Task<S3UploadCompleteResponse> CompleteUploadAsync(Guid storyId, string uploadName, string uploadId, List<S3PartResponse> responses, string authToken)
        {
            var completeRequest = new S3UploadCompleteRequest()
            {
                StoryId = storyId,
                Name = uploadName,
                UploadId = uploadId,
                PartResponses = responses
            };

            return await _client.PostJsonAsync<S3UploadCompleteResponse, S3UploadCompleteRequest>(App.Settings.Api.UploadEndpoint + "/complete", completeRequest, authToken);

        }

        /// <summary>
        /// Only the upload name is escaped. The Guid, upload id and numbers are appended as they
        /// are.
        /// </summary>
        private async Task<List<S3MultiPartUrl>> GetMoreUrlsAsync(Guid storyId, string uploadName, string uploadId, int beginningPartNumber, int numberOfParts, string authToken)
        {
            var url = App.Settings.Api.UploadEndpoint + "/urls?Name=" + Uri.EscapeDataString(uploadName) + "&StoryId=" + storyId + "&UploadId=" + uploadId
                                           + "&BeginningPartNumber=" + beginningPartNumber + "&NumberOfParts=" + numberOfParts;

            var responses = await _client.GetJsonAsync<S3UploadGetUrlsResponse>(url, authToken);

            return responses.MultipartUrls;
        }
    }
}

/*
 * Wraps HttpClient with a Sentry-instrumented handler, a 15-second timeout and helpers that
 * resolve relative paths against BaseUri before a GET or POST. Subclasses can override BaseUri,
 * and they can override SetAdditionalParameters to add form fields to multipart uploads. Each
 * uploaded file is wrapped in a ProgressableStreamContent, and its Uploading events are re-raised
 * through this client's own Uploading event. DownloadFileAsync streams a response body into a
 * stream the caller supplies, raising Downloading events for requesting, each chunk, cancellation
 * and completion. A bearer token given at construction applies to every request made through the
 * instance.
 */
using System;
using System.Linq;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;
using System.Threading.Tasks;
using static Ixnovik.Constants.HTTP;
using Ixnovik.Events;
using Sentry;

namespace Ixnovik.HTTP
{
    public class Client : HttpClient
    {
        public event Downloading Downloading;
        public event Uploading Uploading;

        /// <summary>
        /// Root against which MakeUrl resolves every path. It is virtual so a subclass can point
        /// the same helpers at another host.
        /// </summary>
        protected virtual string BaseUri => "https://portal.worksite.example";

        public Client() : base(new SentryHttpMessageHandler())
        {
            // Applies to every request on this instance; Database.Upload raises it to ten minutes
            // for large files.
            this.Timeout = TimeSpan.FromSeconds(15);
        }

        public Client(string token) : this()
        {
            // Runs after the parameterless constructor, so the handler and the timeout are already
            // set when the header is added.
            SetAuthHeader(token);
        }

        protected void SetAuthHeader(string token)
        {
            // The Bearer scheme sends the token on every request from this client, including
            // uploads and downloads.
            var AuthHeader = new AuthenticationHeaderValue("Bearer", token);
            DefaultRequestHeaders.Authorization = AuthHeader;

            // The no-cache request directive is added together with the token, so only instances
            // given a token send it.
            DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue()
            {
                NoCache = true
            };
        }

        private Uri MakeUrl(string path)
        {
            var uri = new Uri(BaseUri);
            // Uses standard relative-URI resolution: a path starting with '/' replaces the base
            // path, and an absolute URL passed as path comes back unchanged. That is how Feed and
            // Database can pass full URLs through these helpers.
            return new Uri(uri, path);
        }

        internal Task<HttpResponseMessage> MakeGetRequest(string path)
        {
            var uri = MakeUrl(path);
            return MakeGetRequest(uri);
        }

        internal Task<HttpResponseMessage> MakeGetRequest(Uri url) {
            return GetAsync(url);
        }

        /// <summary>
        /// This more specific overload is picked for FormUrlEncodedContent. Both string overloads
        /// end in the same private Uri overload.
        /// </summary>
        internal Task<HttpResponseMessage> MakePostRequest(string path, FormUrlEncodedContent encodedContent)
        {
            var uri = MakeUrl(path);
            return MakePostRequest(uri, encodedContent);
        }

        internal Task<HttpResponseMessage> MakePostRequest(string path, HttpContent content)
        {
            var uri = MakeUrl(path);
            return MakePostRequest(uri, content);
        }

        private Task<HttpResponseMessage> MakePostRequest(Uri url, HttpContent content)
        {
            return PostAsync(url, content);
        }

        private void SetUploadData(FileStream stream, MultipartFormDataContent content)
        {
            // Each file becomes its own part named "file", with the FileStream's Name as the
            // filename. Progress from the part is re-raised through this client's Uploading event.
            var streamContent = new ProgressableStreamContent(stream);
            streamContent.Uploading += OnUploadEvent;
            content.Add(streamContent, "file", stream.Name);
        }

        /// <summary>
        /// Hook called after the file parts are added and before the post. It is empty here, and
        /// Database overrides it to add credential and device fields.
        /// </summary>
        protected virtual void SetAdditionalParameters(MultipartFormDataContent content) { }

        public virtual async Task<HttpResponseMessage> UploadFile(string path, FileStream file)
        {
            var url = MakeUrl(path);
            // The boundary is ten dashes followed by the current tick count in hex, so calls made
            // at different ticks get different boundaries.
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            // Disposing the multipart content disposes its parts, and each
            // ProgressableStreamContent disposes the stream it wraps.
            using (var content = new MultipartFormDataContent(boundary))
            {
                SetUploadData(file, content);
                SetAdditionalParameters(content);
                var response = await PostAsync(url, content);
                // Throws HttpRequestException on any non-2xx status, so the response is returned
                // only when it succeeded.
                response.EnsureSuccessStatusCode();
                var responseMessage = await response.Content.ReadAsStringAsync();
                Console.WriteLine("HttpHelper.UploadFile [{0}] upload complete: {1}", "DEBUG", responseMessage);
                return response;
            }
        }

        /// <summary>
        /// Works like UploadFile but packs all files into one multipart request, each as its own
        /// "file" part. It returns nothing to the caller.
        /// </summary>
        public virtual async Task UploadFiles(string path, IEnumerable<FileInfo> files)
        {
            var url = MakeUrl(path);
            var boundary = "----------" + DateTime.Now.Ticks.ToString("x");
            using (var content = new MultipartFormDataContent(boundary))
            {
                foreach (var fileInfo in files)
                {
                    var file = fileInfo.Open(FileMode.OpenOrCreate);
                    SetUploadData(file, content);
                }

                SetAdditionalParameters(content);
                var response = await PostAsync(url, content);
                response.EnsureSuccessStatusCode();
                var responseMessage = await response.Content.ReadAsStringAsync();
                Console.WriteLine("HttpHelper.UploadFile [{0}] upload complete: {1}", "DEBUG", responseMessage);
            }
        }

        protected void OnDownloadEvent(long contentLength, long totalRead, DownloadStatus status)
        {
            this.Downloading?.Invoke(this, new DownloadEventArgs(contentLength, totalRead, status));
        }

        /// <summary>
        /// Relays the part's event arguments unchanged; only the sender changes, becoming this
        /// client.
        /// </summary>
        protected void OnUploadEvent(object sender, UploadEventArgs args)
        {
            this.Uploading?.Invoke(this, args);
        }

        public async Task DownloadFileAsync(string url, Stream output,
            System.Threading.CancellationToken token)
        {
            OnDownloadEvent(0, 0, DownloadStatus.Requesting);
            // ResponseHeadersRead lets the call complete once the headers arrive, so the body is
            // read in chunks below instead of being buffered in full first.
            HttpResponseMessage response = await GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token);
            if (!response.IsSuccessStatusCode)
            {
                throw new Exception($"The request returned with HTTP status code {response.StatusCode}");
            }

            // -1 stands for an unknown length when the server sends no Content-Length. Progress
            // events carry that value as it is.
            long total = response.Content.Headers.ContentLength.HasValue ? response.Content.Headers.ContentLength.Value : -1L;
            using (Stream stream = await response.Content.ReadAsStreamAsync())
            {
                long totalRead = 0L;
                byte[] buffer = new byte[4096];
                bool isMoreToRead = true;
                do
                {
                    // The Cancelled event fires before the throw so listeners see the stop.
                    // ThrowIfCancellationRequested then raises OperationCanceledException.
                    if (token.IsCancellationRequested)
                    {
                        OnDownloadEvent(total, totalRead, DownloadStatus.Cancelled);
                        token.ThrowIfCancellationRequested();
                    }

                    // A read of 0 marks the end of the body. The token is also passed to
                    // ReadAsync, so a cancellation during a read throws without raising the
                    // Cancelled event.
                    int read = await stream.ReadAsync(buffer, 0, buffer.Length, token);
                    if (read == 0)
                    {
                        isMoreToRead = false;
                    }
                    else
                    {
                        // Only the bytes from this pass are written. For example, a 10,000-byte
                        // body read as 4096, 4096 and 1808 raises three Downloading events, with
                        // totals of 4096, 8192 and 10000.
                        byte[] data = new byte[read];
                        buffer.ToList().CopyTo(0, data, 0, read);
                        output.Write(data, 0, read);
                        totalRead += read;
                        OnDownloadEvent(total, totalRead, DownloadStatus.Downloading);
                    }
                } while (isMoreToRead);
                // Raised only after a zero-byte read, once the whole body has been written.
                OnDownloadEvent(total, totalRead, DownloadStatus.Finished);
            }
        }

        internal Task<HttpResponseMessage> ApiGetRequest(string resource)
        {
            var completeResource = $"{BaseUri}{resource}?username={AppConfig.ApiUsername}&key={AppConfig.ApiKey}";
            return this.MakeGetRequest(MakeUrl(completeResource));
        }
    }
}

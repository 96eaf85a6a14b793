/*
 * HttpContent that copies a wrapped stream into the request body in fixed-size chunks. It raises
 * an Uploading event before the copy, after each chunk and at the end. Client wraps each uploaded
 * file in one and relays its events. The content owns the stream: serialization closes it through
 * a using block, and Dispose disposes it as well. A second serialization rewinds a seekable stream
 * and throws for any other stream.
 */
using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net;
using System.Resources;
using System.Threading.Tasks;
using static Ixnovik.Constants.HTTP;
using Ixnovik.Events;

namespace Ixnovik.HTTP
{
    public class ProgressableStreamContent : HttpContent
    {
        /// <summary>
        /// Each read takes up to 4096 bytes, which gives one Uploading event per chunk.
        /// </summary>
        const int defaultBufferSize = 1024 * 4;
        private Stream content;
        private int bufferSize;
        /// <summary>
        /// Set on the first serialization so that PrepareContent can tell a resend from the first
        /// send.
        /// </summary>
        private bool contentConsumed;

        public event Uploading Uploading;

        public ProgressableStreamContent(Stream content) : this(content, defaultBufferSize) { }
        public ProgressableStreamContent(Stream content, int bufferSize)
        {
            if (content == null)
            {
                throw new ArgumentNullException("content");
            }

            if (bufferSize <= 0)
            {
                throw new ArgumentOutOfRangeException("bufferSize");
            }

            this.content = content;
            this.bufferSize = bufferSize;
        }

        protected override Task SerializeToStreamAsync(Stream stream,
            TransportContext context)
        {
            PrepareContent();
            // The copy runs synchronously on a thread-pool thread, so Uploading handlers run off
            // the calling thread.
            return Task.Run(() =>
            {
                var buffer = new Byte[this.bufferSize];
                long size = content.Length;
                // For example, a 10,000-byte file with the default buffer raises PendingUpload at
                // 0, Uploading at 4096, 8192 and 10000, then Finished at 10000.
                int uploaded = 0;
                var received = 0;

                this.OnUploadEvent(size, uploaded, UploadStatus.PendingUpload);
                using (content)
                {
                    while ((received = content.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        stream.Write(buffer, 0, received);
                        uploaded += received;
                        this.OnUploadEvent(size, uploaded, UploadStatus.Uploading);
                    }
                    this.OnUploadEvent(size, uploaded, UploadStatus.Finished);
                }
            });
        }

        protected override bool TryComputeLength(out long length)
        {
            // Reporting the full length lets the request carry a Content-Length header. This
            // requires a stream that supports Length.
            length = content.Length;
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                content.Dispose();
            }
            base.Dispose(disposing);
        }

        private void PrepareContent()
        {
            if (contentConsumed)
            {
                // A seekable stream is rewound so that a resend writes the whole body again.
                if (content.CanSeek)
                {
                    content.Position = 0;
                }
                else
                {
                    // A non-seekable stream that has already been read once cannot be replayed.
                    throw new InvalidOperationException("SR.net_http_content_stream_already_read");
                }
            }

            contentConsumed = true;
        }

        protected void OnUploadEvent(long contentLength, long uploaded, UploadStatus status)
        {
            this.Uploading?.Invoke(this, new UploadEventArgs(contentLength, uploaded, status));
        }
    }
}

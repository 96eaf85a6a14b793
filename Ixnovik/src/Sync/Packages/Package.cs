/*
 * Base class for downloadable sync files. Subclasses supply the remote address, the local file
 * path and, for compressed files, the decompressed path, and they implement Process. Download
 * streams the remote file into FilePath. Decompress expands that gzip file into
 * DecompressedFilePath for subclasses that need it. Status and progress from both steps go out
 * through the OnStatus event.
 */
namespace Ixnovik.Sync.Packages {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Compression;
    using System.Threading;
    using System.Threading.Tasks;
    using Events;
    using Extensions;
    using HTTP;
    using Serializers;

    public abstract class Package {
        public abstract string RemoteAddress { get; }

        public abstract string FilePath { get; }

        public abstract string DecompressedFilePath { get; }

        /// <summary>
        /// Query string appended to each RemoteAddress. It is rebuilt on every read from the
        /// configured API user, key and device id.
        /// </summary>
        protected string Credentials {
            get {
                return "username=" + AppConfig.ApiUsername + "&key=" + AppConfig.ApiKey + "&client_id=" + AppConfig.DeviceId;
            }
        }

        /// <summary>
        /// Created with the package; its token is passed to every download.
        /// </summary>
        private CancellationTokenSource cancelationSource;

        public Package () {
            this.cancelationSource = new CancellationTokenSource ();
        }

        /// <summary>Aciona o evento onStatus.</summary>
        protected virtual void OnStatusChanged (string message, double progress) {
            this.OnStatus?.Invoke (this, new ProgressEventArgs (message, progress));
        }

        public event OnStatus OnStatus;

        protected async Task Decompress () {
            using (FileStream source = await FileManager.GetFile (this.FilePath))
            using (GZipStream decompressionStream = new GZipStream (source, CompressionMode.Decompress))
            using (FileStream destination = await FileManager.GetFile (this.DecompressedFilePath)) {
                // Copies in 4096-byte chunks until Read returns 0, which marks the end of the
                // decompressed stream.
                const int bufferSize = 4096;
                int totalBytesReaded = 0;
                var buffer = new byte[bufferSize];
                while ((totalBytesReaded = decompressionStream.Read (buffer, 0, bufferSize)) > 0) {
                    destination.Write (buffer, 0, totalBytesReaded);
                }
            }
        }

        public abstract Task Process ();

        public async Task Download () {
            using (FileStream stream = await FileManager.GetFile (this.FilePath)) {
                var client = new Client ();
                // Progress events from the client are turned into localized status messages by
                // OnDownloadProgress.
                client.Downloading += this.OnDownloadProgress;
                await client.DownloadFileAsync (this.RemoteAddress, stream, this.cancelationSource.Token);
            }
        }

        protected void OnDownloadProgress (object sender, DownloadEventArgs args) {
            double progress = 0f;
            string contentLength = "-";

            // Without a known content length, progress stays 0 and the total shows as "-". With
            // 512 of 2048 bytes read, progress is 0.25.
            if (args.ContentLength > 0) {
                progress = args.TotalRead * 1d / (args.ContentLength * 1d);
                contentLength = NumericExtensions.HumanizeBytes (args.ContentLength);
            }

            this.OnStatusChanged (string.Format (Localization.AppResources.DownloadingData, args.TotalRead.HumanizeBytes (), contentLength), progress);
        }
    }
}

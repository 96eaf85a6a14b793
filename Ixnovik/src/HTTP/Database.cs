/*
 * Uploads a database file through Client.UploadFile. Its SetAdditionalParameters override adds the
 * API username, the key and the device id as extra form fields. Upload wraps the work in a Sentry
 * transaction, tracks the start, finish or abort, and returns null when anything throws.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Ixnovik.Helpers;
using Sentry;

using System.IO;

namespace Ixnovik.HTTP
{
    public class Database : Client
    {
        protected override void SetAdditionalParameters(MultipartFormDataContent content)
        {
            base.SetAdditionalParameters(content);
            content.Add(new StringContent(AppConfig.ApiUsername), "username");
            content.Add(new StringContent(AppConfig.ApiKey), "key");
            content.Add(new StringContent(AppConfig.DeviceId), "device_id");
        }

        public async Task<HttpResponseMessage> Upload(FileStream file)
        {
            var transaction = SentrySdk.StartTransaction("request-database", "upload");
            HttpResponseMessage response = null;
            try
            {
                // Raised from the 15-second default to ten minutes for large files. The setting
                // stays on this instance for any later request.
                Timeout = TimeSpan.FromMinutes(10);
                var url = $"https://portal.worksite.example/mobile/receive_database/";
                // Gives decimal megabytes; for example, 2,500,000 bytes becomes 2.5.
                var filesize = file.Length / Math.Pow(10, 6);
                EventTracker.Track("Database upload started", $"FileSize: {filesize} MB");
                response = await UploadFile(url, file);
                EventTracker.Track("Database upload finished", $"Upload finalizado!");
            }
            catch (Exception e)
            {
                // The exception is tracked and not rethrown, so a failed upload reaches the caller
                // as a null response.
                EventTracker.Track("Database upload aborted", $"Upload não concluído!");
                ExceptionTracker.Track(e, null);
            }

            // Reached on both paths, because the catch swallows the exception.
            transaction.Finish();
            return response;
        }
    }
}

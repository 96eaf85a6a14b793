/*
 * Applies an incremental change log. The downloaded file is read whole and split into lines, each
 * a JSON object naming its remote model and pk. Lines with an unknown model are skipped. The rest
 * must pass the model's ValidatePayload; they are then deserialized into the local model type and
 * saved. A failure on one record is logged and tracked without stopping the others.
 */
namespace Ixnovik.Sync.Packages {
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Events;
    using Localization;
    using Models;
    using Newtonsoft.Json.Linq;
    using Serializers;

    public class Journal : Package {
        public override string DecompressedFilePath {
            get {
                // Process reads FilePath directly and never decompresses it, so asking for this
                // path throws.
                throw new NotSupportedException ();
            }
        }

        public override string FilePath {
            get {
                return Path.Combine (FileManager.CacheFolder, "sync.journal");
            }
        }

        public override string RemoteAddress {
            get {
                return "https://sync.example/mobile/download/journal/?" + Credentials;
            }
        }

        public override async Task Process () {
            this.OnStatusChanged (AppResources.ProcessingJournal, 0.0);

            string[] lines = new string[] { };
            using (StreamReader stream = await FileManager.GetReader (FilePath)) {
                // Splitting on newlines leaves a trailing empty entry when the file ends with one;
                // that entry is skipped below.
                lines = stream.ReadToEnd ().Split ('\n');
            }
            // Progress counts every line, blank ones included, and the minimum of 1 only guards
            // the division. With 4 lines, progress steps through 0.25, 0.5, 0.75 and 1.
            int totalLines = lines.Length;
            if (totalLines < 1) {
                totalLines = 1;
            }
            int currentLine = 0;

            foreach (string line in lines) {
                currentLine++;
                this.OnStatusChanged (AppResources.ProcessingJournal, (double)currentLine / totalLines);
                if (string.IsNullOrEmpty (line)) {
                    continue;
                }
                // Parsing is outside the try block, so a line that is not a JSON object throws out
                // of Process and ends the run.
                JObject json = JObject.Parse (line);
                if (json.Type == JTokenType.Null) {
                    Console.WriteLine ("Journal.Process [DEBUG] Line yielded a null json");
                    continue;
                }
                Sync.Models.IRemoteModel model = RemoteModelSet.Instance.GetByRemoteModelName (json.Value<string> ("model"));
                if (model == null) {
                    Console.WriteLine ("Journal.Process [DEBUG] Could not find RemoteModel for name " + json.Value<string> ("model"));
                    continue;
                }

                Console.WriteLine ($"Journal.Process [DEBUG] processing {json.Value<string>("model")}:{json.Value<string>("pk")} ");
                try {
                   // Payloads rejected by the model are dropped without a log line.
                   if (await model.ValidatePayload(json)){
                     // DjangoJsonSerializer builds an instance of the model's local type, and the
                     // as cast yields null if that type is not an IDbModel.
                     IDbModel entry = json.ToObject(model.LocalModel, new DjangoJsonSerializer()) as IDbModel;
                     await Db.Save(entry);
                   }
                   
                } catch (Exception e) {
                    Console.WriteLine ("Journal.Process [ERROR] Could not save object: " + e?.ToString ());
                    Helpers.ExceptionTracker.Track(e);
                }

            }
        }
    }
}

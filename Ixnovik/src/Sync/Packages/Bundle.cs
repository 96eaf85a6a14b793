/*
 * Loads a full data snapshot. The downloaded gzip file is decompressed and read line by line. A
 * line starting with @ names the remote model for the lines after it, and every other non-empty
 * line is one JSON record. Switching models flushes the pending batch, truncates the new model's
 * local table and starts a fresh BatchConvertInsert. Records are validated, turned into insert
 * arguments and written in transactions of about a thousand rows. Progress is the share of
 * non-empty lines read, measured against a count taken in a first pass over the file.
 */
namespace Ixnovik.Sync.Packages {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Threading.Tasks;
    using Databases;
    using Databases.Models;
    using Events;
    using Ixnovik.Serializers;
    using HTTP;
    using Models;
    using Newtonsoft.Json.Linq;
    using Sync;
    using SQLite;

    public class Bundle : Package {
        /// <summary>
        /// Culture used to format the counts and percentages in the status messages.
        /// </summary>
        private CultureInfo currentCulture;

        /// <summary>
        /// Batch for the current model. It is replaced on every @ line and is null before the first
        /// one.
        /// </summary>
        private BatchConvertInsert Batch;

        /// <summary>
        /// Earliest time the next partial progress update may be sent. It starts at DateTime's
        /// default value, so the first record reports at once.
        /// </summary>
        private DateTime nextTimeShowPartial;

        public override string RemoteAddress {
            get {
                return "https://sync.example/mobile/download/bundle/?" + Credentials;
            }
        }

        public override string FilePath {
            get {
                return Path.Combine (FileManager.CacheFolder, "sync.bundle.gz");
            }
        }

        public override string DecompressedFilePath {
            get {
                return Path.Combine (FileManager.CacheFolder, "sync.bundle");
            }
        }

        /// <summary>
        /// Total characters of the non-empty lines read; it is used only in the final debug line.
        /// </summary>
        public long CharsRead { get; private set; }
        /// <summary>
        /// Stored as a double so that LinesRead / LinesCount divides as floating point. With 250 of
        /// 1000 lines read, progress is 0.25.
        /// </summary>
        private double LinesCount { get; set; }
        private long LinesRead { get; set; }

        public override async Task Process () {
            await Decompress ();
            // A separate first pass counts the non-empty lines so progress can be reported as a
            // fraction of the file.
            long linesReadCount = await this.GetFileLinesCount ();
            this.LinesCount = linesReadCount;

            using (StreamReader reader = await FileManager.GetReader (this.DecompressedFilePath)) {
                while (!reader.EndOfStream) {
                    string lineItem = reader.ReadLine ();
                    // Empty lines are skipped here and in GetFileLinesCount alike, so LinesRead
                    // ends equal to LinesCount.
                    if (string.IsNullOrEmpty (lineItem)) {
                        continue;
                    }
                    this.CharsRead += lineItem.Length;
                    this.LinesRead++;

                    try {
                        // Model lines are non-empty, so they also count toward LinesRead.
                        if (lineItem.StartsWith ("@")) {
                            // Replace strips every @ in the line, so @name becomes name.
                            await ChangeModel (lineItem.Replace ("@", ""));
                            continue;
                        }
                        await Batch.Insert (JObject.Parse (lineItem));
                        // Updates are throttled to about one per second, because
                        // nextTimeShowPartial moves one second ahead after each update.
                        if (DateTime.Now > nextTimeShowPartial) {
                            // Lets limit the update if a compilation of the progress
                            PartialProgress (Batch.TotalReceived);
                            nextTimeShowPartial = DateTime.Now + TimeSpan.FromSeconds (1);
                        }
                    } catch (Exception e) {
                        Console.WriteLine ("Bundle.Process [ERROR] " + e.ToString ());
                        // An error on a single line, such as invalid JSON, is logged and skipped.
                        // Once a batch flush has failed, the exception is rethrown and the whole
                        // load stops.
                        if (Batch != null && Batch.FlushFailed) {
                            throw;
                        }
                    }
                }

                // Reports the final progress for the last model before its remaining rows are
                // flushed.
                this.DispatchModelChange ();

                if (Batch != null) {
                    // Writes the rows still held for the last model, which never reached the batch
                    // limit.
                    await this.Batch.Flush ();
                }

                Console.WriteLine ("Bundle.Process [DEBUG] {0} chars in {1} lines read", CharsRead, this.LinesRead);
            }
        }

        /// <summary>
        /// Counts only non-empty lines, matching what Process adds to LinesRead.
        /// </summary>
        private async Task<long> GetFileLinesCount () {
            using (StreamReader reader = await FileManager.GetReader (this.DecompressedFilePath)) {
                long result = 0;
                while (!reader.EndOfStream) {
                    string lineRead = reader.ReadLine ();
                    if (!string.IsNullOrEmpty (lineRead)) {
                        result++;
                    }
                }
                return result;
            }
        }

        private void DispatchModelChange () {
            double progress = this.LinesRead / this.LinesCount;
            // For example, a progress of 0.25 becomes "25 %", formatted with a group separator and
            // no decimals.
            string message = Localization.AppResources.SetupData + " - " + this.LocalizedModelName + " - " + Localization.AppResources.SynchronizationProgress + ": " + ((progress * 100).ToString ("#,0", currentCulture)) + " %";
            this.OnStatusChanged (message, progress);
            Console.WriteLine($"Parseando {this.LocalizedModelName}");
        }

        private async Task ChangeModel (string name) {
            // The pending rows belong to the previous model, so they are written before the
            // serializer and insert statement change.
            if (this.Batch != null) {
                await this.Batch.Flush ();
            }

            this.remoteModel = RemoteModelSet.Instance.GetByRemoteModelName (name);

            // An unknown name leaves every table untouched, but a batch with a null model is still
            // created. Its Insert only counts records and its Flush writes nothing, so the lines
            // of that section are skipped.
            if (this.remoteModel == null) {
                Console.WriteLine ("Bundle.ChangeModel [WARN] Cannot load bundle: " + name + " - RemoteModel unavailable");
            } else {
                Console.WriteLine ("Loading Bundle: " + name);
                this.DispatchModelChange ();
                // Truncates the local table so the section's records replace its previous contents
                // instead of adding to them.
                await DeleteTable (this.remoteModel);
            }

            // With a limit of 1000, a flush is triggered once more than 1000 rows are held.
            this.Batch = new BatchConvertInsert (this.remoteModel, 1000);
        }

        private void PartialProgress (int itemsReceived) {
            double progress = this.LinesRead / this.LinesCount;
            string count = itemsReceived.ToString ("#,0", currentCulture);
            string items = Localization.AppResources.ProcessedItems.ToLower ();
            string message = Localization.AppResources.SetupData + " - " + this.LocalizedModelName + ": " + count + " " + items;
            message += " - " + Localization.AppResources.SynchronizationProgress + ": " + ((progress * 100).ToString ("#,0", currentCulture)) + " %";
            this.OnStatusChanged (message, progress);
        }

        private string LocalizedModelName {
            get {
                // This is null until a known model is loaded, which leaves the model name empty in
                // status messages.
                return this.remoteModel?.LocalModel.Name;
            }
        }

        private Ixnovik.Sync.Models.IRemoteModel remoteModel;

        private async Task DeleteTable (IRemoteModel remoteModel) {
            if (remoteModel == null) {
                return;
            }
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection ()) {
                // The table name comes from the SQLite mapping of the model's local type.
                string tableName = conn.GetMapping (remoteModel.LocalModel).TableName;
                await conn.Truncate (tableName);
            }
        }

        /// <summary>
        /// Collects insert arguments for one model and writes them in a single transaction per
        /// flush.
        /// </summary>
        private class BatchConvertInsert {
            private int MaxInMemoryItems;
            private List<object[]> Items;
            private SqlSerializer deserializer;
            private string InsertStatement;

            public int TotalReceived { get; private set; }

            internal bool FlushFailed { get; private set; }

            internal BatchConvertInsert (IRemoteModel remoteModel, int maxInMemoryItems = 1000) {
                this.MaxInMemoryItems = maxInMemoryItems;
                this.Items = new List<object[]> ();
                // A null model leaves the serializer and insert statement unset, which turns
                // Insert into a counter only.
                if (remoteModel != null) {
                    this.deserializer = new SqlSerializer (remoteModel);
                    this.InsertStatement = this.deserializer.MakeInsertStatement ();
                }
                TotalReceived = 0;
            }

            internal async Task Insert (JObject item) {
                if (this.deserializer != null) {
                    // Records that fail the model's validation are counted but not stored.
                    if (await this.deserializer.ValidateInsertArguments (item)) {
                        this.Items.Add (this.deserializer.GetInsertArguments (item));
                    }
                }
                // TotalReceived counts every record passed in, stored or not, and feeds the
                // partial progress message.
                this.TotalReceived += 1;

                // The comparison is strictly greater, so with the default limit a flush happens
                // when the 1001st row is held.
                if (this.Items.Count > MaxInMemoryItems) {
                    await this.Flush ();
                }
            }
            internal async Task Flush () {
                // With nothing pending, no connection is opened.
                if (this.Items.Count == 0) {
                    return;
                }
                // The flag is set before writing and cleared only after success, so an exception
                // during the transaction leaves it true for Process to rethrow.
                this.FlushFailed = true;

                using (var conn = IxnovikDatabase.GetAsyncConnection ()) {
                    // All rows of the batch run in one transaction. A failing insert is logged and
                    // rethrown, which stops the remaining rows.
                    await conn.RunInTransactionAsync (c => {
                        try {
                            this.Items.ForEach (args => {
                                c.CreateCommand (InsertStatement, args).ExecuteNonQuery ();
                            });
                        } catch (Exception exception) {
                            Console.WriteLine (exception.ToString ());
                            throw;
                        }

                        c.Commit ();
                    });

                    // bulk
                    Console.WriteLine("BatchConvertInsert.Flush [debug] model:{0} bulk:{1}", this.deserializer.TableName, Items.Count);
                }
                
                // The list is cleared only after a successful write; after a failure the rows stay
                // in it.
                this.Items.Clear ();
                this.FlushFailed = false;
            }
        }
    }
}

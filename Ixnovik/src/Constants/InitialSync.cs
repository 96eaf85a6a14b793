/*
 * File names for the initial sync: a gzip bundle, its decompressed form and a journal.
 */
namespace Ixnovik.Constants
{
    public abstract class InitialSync
    {
        public const string BUNDLE_FILE_NAME = "sync.bundle.gz";
        public const string DECOMPRESSED_BUNDLE_FILE_NAME = "sync.bundle";
        public const string JOURNAL_FILE_NAME = "sync.journal";
    }
}

/*
 * Publishes keep-alive records upstream only. They are skipped at initial sync, and no reply is
 * awaited after a publish.
 */
namespace Ixnovik.Sync.Models
{
    using Databases;
    using Databases.Models;
    using SQLite;

    public class KeepAliveInfoRemoteModel : RemoteModel<KeepAliveInfo>
    {

        public KeepAliveInfoRemoteModel(string remoteResourceName)
            : base(remoteResourceName, PublishDirection.Upstream)
        {
            SkipInitialSync = true;
            ExpectsPublishResponse = false;
        }

        /// <summary>
        /// SpecifyKind relabels Timing as UTC without shifting its value. A local 10:00 stays 10:00
        /// but is then read as 10:00 UTC.
        /// </summary>
        private void FixSerializingObject(KeepAliveInfo k)
        {
            k.Timing = System.DateTime.SpecifyKind(k.Timing, System.DateTimeKind.Utc);
        }

    }
}

/*
 * Gives each synced model two keys: a local auto-increment Id and an optional server GlobalId
 * serialized as "pk". It also carries a modification timestamp and a soft-delete flag. Save is the
 * central path: it stamps the time, copies ids from assigned related objects into their
 * foreign-key columns, pairs local and global keys through DualKeyMatcher and writes the row. When
 * asked, it then queues the object with SyncQueueManager and triggers an MQTT publish. Reflection
 * over relationship and ForeignKey attributes lets this work for any subclass without per-type
 * code.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using Ixnovik.Sync;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLiteNetExtensions.Attributes;
using Ixnovik.Extensions;
using Ixnovik.Services;
using Ixnovik.Serializers.Converters;

namespace Ixnovik.Databases.Models
{
    [JsonConverter(typeof(DjangoJsonConverter))]
    public abstract class BaseModel: IDbModel, IDualPrimaryKey
    {
        [PrimaryKey, AutoIncrement, JsonProperty("internal_id")]
        public int Id { get; set; }
        /// <summary>
        /// Nullable so a row created locally can exist before the server assigns a key; SQLite's
        /// UNIQUE still allows many rows that hold NULL.
        /// </summary>
        [JsonProperty("pk"), Unique]
        public Int32? GlobalId { get; set; }
        public virtual DateTime ModificationTimestamp { get; set; }

        [Indexed]
        public bool WasDeleted { get; set; }

        [Ignore, JsonIgnore]
        public bool IsCreating { get { return this.Id == 0; } }

        [Ignore, JsonIgnore]
        public bool IsSynchronized {
            get {
                // Blocks the caller until the queue check finishes; true when the object is not
                // awaiting sync.
                return AsyncHelper.RunSync(
                    delegate() { return SyncQueueManager.Instance.IsAwaiting(this).ContinueWith(t => !t.Result);  }
                );
            }
        }

        public BaseModel()
            : base()
        {
            this.WasDeleted = false;
            this.ModificationTimestamp = DateTime.Now;
        }

        [JsonIgnore, Ignore]
        public IEnumerable<PropertyInfo> ForeignKeys
        {
            get
            {
                return GetForeignKeys(this);
            }
        }

        [JsonIgnore, Ignore]
        public bool HasValidGlobalId
        {
            // Null and non-positive values such as 0 both count as having no server key yet.
            get { return GlobalId != null && GlobalId > 0; }
        }

        public static IEnumerable<PropertyInfo> GetForeignKeys(BaseModel instance)
        {
            return instance.GetType().GetRuntimeProperties()
                .Where(p => p.HasAttribute(typeof(ForeignKeyAttribute)));
        }

        public static IEnumerable<PropertyInfo> GetForeignKeys(Type modelType)
        {
            return modelType.GetRuntimeProperties()
                .Where(p => p.HasAttribute(typeof(ForeignKeyAttribute)));
        }

        /// <summary>
        /// For each navigation property, finds the ForeignKey column named by its relationship
        /// attribute and copies the related object's Id into it. Example: a CompanyPermission whose
        /// Company has Id 7 and whose CompanyId is null ends with CompanyId 7. A related object
        /// with Id 0 (not yet saved) or an Id already equal to the column leaves it unchanged, as
        /// does a relationship whose named key is not a property of this type.
        /// </summary>
        private void SetForeignKeys()
        {
            var modelType = this.GetType();

            var instanceProperties = modelType.GetRuntimeProperties()
                .Where(p =>
                p.HasAttribute(typeof(OneToOneAttribute)) ||
                p.HasAttribute(typeof(OneToManyAttribute)) ||
                p.HasAttribute(typeof(ManyToOneAttribute))
            );

            var foreignKeyFields = GetForeignKeys(modelType);

            foreach (var prop in instanceProperties)
            {
                var value = prop.GetValue(this);

                var fieldRelationshipAttributes = prop.GetCustomAttribute(typeof(RelationshipAttribute)) as RelationshipAttribute;

                var propertyField = foreignKeyFields
                    .Where(fk => fk.Name == fieldRelationshipAttributes.ForeignKey)
                    .FirstOrDefault();

                if (value != null && propertyField != null)
                {
                    int id = (int)prop.PropertyType.GetRuntimeProperty("Id").GetValue(value);
                    int? foreignKeyId = (int?)propertyField.GetValue(this);

                    if (id != 0 && id != foreignKeyId)
                    {
                        propertyField.SetValue(this, id);
                    }
                }
            }
        }

        public static string ForClause(string field)
        {
            var t = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;
            return t.Name ?? "";
        }

        /// <summary>
        /// syncCreate forces the creation path even when Id is set: primary key pairing is skipped
        /// and the sync entry is enqueued as a creation.
        /// </summary>
        public virtual async Task Save(bool sync=true, bool syncCreate=false)
        {
            this.ModificationTimestamp = DateTime.Now;

            // Runs before key pairing and the write, so foreign-key columns reflect navigation
            // properties assigned since the last save.
            SetForeignKeys();

            var isCreating = this.IsCreating || syncCreate;
            // Only an existing row gets its primary key paired; a new object has no local Id to
            // match yet.
            if (!isCreating)
            {
                await DualKeyMatcher.PairPrimaryKey(this);
            }


            await DualKeyMatcher.PairForeignKeys(this);

            await Db.Save(this);


            if (sync)
            {
                // Uses the flag computed before the write rather than reading IsCreating again.
                await this.Sync(isCreating);
            }
        }

        public async Task Sync()
        {
            // A new object must first be stored through Save, which enqueues it as a creation.
            if (this.IsCreating)
            {
                throw new InvalidProgramException("Sync alone MUST NOT be called when creating objects. Use `Save` instead.");
            }

            await this.Sync(false);
        }

        private async Task Sync(bool isCreating)
        {
            using (var sqlLiteConn = IxnovikDatabase.GetAsyncConnection())
            {
                await SyncQueueManager.Instance.Enqueue(this, isCreating);
                
                // Asks the MQTT client to publish at once, after the entry has been queued.
                MqttSyncClient.Instance.PublishNow();
            }
        }

        public virtual async Task RefreshFromDb()
        {
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                var selfType = this.GetType();
                // Loads the stored row by local Id, then copies every runtime property onto this
                // instance. Any property that throws on read or write is skipped silently, so such
                // members do not abort the refresh.
                var obj = await conn.Get(selfType, this.Id);

                var props = selfType.GetRuntimeProperties();
                foreach (var prop in props)
                {
                    try
                    {
                        var val = prop.GetValue(obj);
                        prop.SetValue(this, val);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public virtual async Task Delete()
        { 
            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                // Goes through the connection's Delete; WasDeleted is not touched here.
                await conn.Delete(this);
            }
        }

        public static SqlKata.Query ToQuery<T>()
        {
            return new SqlKata.Query(typeof(T).Name);
        }
    }
}

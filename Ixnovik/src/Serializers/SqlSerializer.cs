/*
 * Builds a parameterized "INSERT OR IGNORE" statement for a remote model's local table, and the
 * matching argument array from a JSON item. The constructor reads the table name from the database
 * mapping and builds an ordered list of column deserializers: the remote model's custom ones
 * first, then each database column property except the primary key, GlobalId and any column
 * already covered. Statement columns and arguments both follow that order, with GlobalId in slot 0
 * taken from the item's "pk".
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using Ixnovik.Extensions;
using Ixnovik.Serializers.Properties;
using Ixnovik.Sync.Models;
using System.Reflection;
using Humanizer;
using System;
using Ixnovik.Databases;
using System.Threading.Tasks;

namespace Ixnovik.Serializers {
    public class SqlSerializer{
        Type ModelType;
        List<ISqlProperty> propertyDeserializationMap;

        public string TableName { get; private set; }
        IRemoteModel RemoteModel;

        internal SqlSerializer(IRemoteModel remoteModel) {

            RemoteModel = remoteModel;
            ModelType = remoteModel.LocalModel;
            // The connection only supplies the table mapping and is disposed straight after.
            using (var connection = IxnovikDatabase.GetAsyncConnection())
            {
                this.TableName = connection.GetMapping(this.ModelType).TableName;
            }
            this.PreparePropertyDeserializationMap(remoteModel);
        }


        void PreparePropertyDeserializationMap(IRemoteModel remoteModel)
        {
            this.propertyDeserializationMap = new List<ISqlProperty>();

            this.propertyDeserializationMap.AddRange(remoteModel.CustomJsonToSqlDeserializers());

            foreach (var prop in ModelType.GetRuntimeProperties()) {
                // A custom deserializer whose ColumnName matches a property wins, so no column
                // appears twice in the insert.
                if (prop.IsDatabaseColumn() && !prop.IsPrimaryKeyColumn() && prop.Name !="GlobalId" && !this.propertyDeserializationMap.Any(x=>x.ColumnName == prop.Name)) {
                    this.propertyDeserializationMap.Add(new SqlPropertyDeserializer(prop));
                }
            }
        }


        // Returns an insert statement
        public string MakeInsertStatement(){
            var count = InsertArgumentCount();
            var columns = new string[count];
            var args = new string[count];
            var i = 0;
            // GlobalId takes position 0 so it lines up with the pk placed in args[0].
            columns[i] = "GlobalId";
            args[i] = "?";
            foreach(ISqlProperty propdeserializator in propertyDeserializationMap){
                i++;
                columns[i] = propdeserializator.ColumnName;
                args[i] = "?";
            }

            return string.Format("INSERT OR IGNORE INTO {0} ({1}) VALUES ({2})", this.TableName, string.Join(", ", columns), string.Join(", ", args));
        }


        public async Task<bool> ValidateInsertArguments(JObject item){
            return await RemoteModel.ValidatePayload(item);
        }


        public object[] GetInsertArguments(JObject item){
            var args = new object[InsertArgumentCount()];
            // argument 1 is the pk
            int? pk = item["pk"].Value<int?>();
            args[0] = pk;

            // Each deserializer reads its own value from this "fields" object, in map order.
            var fields = (JObject)item["fields"];
            var i = 0;

            foreach(ISqlProperty propdeserializator in propertyDeserializationMap){
                i++;
                args[i] = propdeserializator.GetValue(fields);
            }
            return args;
        }

        private int InsertArgumentCount()
        {
            // One extra slot for GlobalId; for example, 4 mapped columns give 5 placeholders and 5
            // arguments.
            return this.propertyDeserializationMap.Count + 1;
        }

    }
}

/*
 * Keeps two kinds of keys in agreement: each row's local integer `Id` and its `GlobalId`, plus
 * each foreign key `X` and its `GlobalX` companion property. `PairAllForeignKeys` is the batch
 * path; for every model and foreign key column it runs one SQL UPDATE that fills the local column
 * from the global one. The per-instance path starts with `PairPrimaryKey`, which fills whichever
 * half of the instance's own key is missing. `PairForeignKeys` and `PairForeignKey` then do the
 * same for each foreign key, and `UpdateGlobalId` writes `GlobalId` back to the row.
 * `PairRemoteForeignKeys` works the other way and fills the missing half in rows of other tables
 * that point at the instance. Each database step gets its own wrapper from
 * `IxnovikDatabase.GetAsyncConnection`.
 */
using Ixnovik.Constants;
using Ixnovik.Databases.Models;
using Ixnovik.Exceptions;
using Ixnovik.Extensions;
using Newtonsoft.Json;
using SqlKata;
using SqlKata.Compilers;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixnovik.Databases
{
    public static class DualKeyMatcher
    {
        /// <summary>
        /// Models are awaited one at a time, so each table's updates finish before the next table
        /// starts, in the order `AllModels` gives.
        /// </summary>
        public static async Task PairAllForeignKeys()
        {
            foreach (Type model in IxnovikDatabase.AllModels)
            {
                await PairForeignKeys(model);
            }
        }

        /// <summary>
        /// Runs one UPDATE per foreign key column over every row of the table whose GlobalX is set.
        /// A row whose GlobalX matches no row in the foreign table gets NULL in X, because the
        /// subquery then yields no row.
        /// </summary>
        private static async Task PairForeignKeys(Type model)
        {
            // The foreign table's global key column; the local column compared with it is "Global"
            // plus the foreign key name, so `AddressId` pairs with `GlobalAddressId`.
            string globalPkName = "GlobalId";
            var fields = BaseModel.GetForeignKeys(model);
            foreach (var field in fields)
            {
                // The table name is the class name of the foreign key's target type, so the class
                // name must match the table name for the SQL to reach the right table.
                var foreignTable = (field.GetCustomAttribute(typeof(ForeignKeyAttribute)) as ForeignKeyAttribute).ForeignType.Name;
                // For model Location with field AddressId pointing at Address, this becomes UPDATE
                // Location SET AddressId = (SELECT Address.Id FROM Address WHERE Address.GlobalId
                // = Location.GlobalAddressId) WHERE Location.GlobalAddressId IS NOT NULL, so rows
                // with no global value keep their local value.
                string sql = $@"
                    UPDATE {model.Name}
                    SET {field.Name} = (SELECT {foreignTable}.Id FROM {foreignTable} WHERE {foreignTable}.{globalPkName} = {model.Name}.Global{field.Name})
                    WHERE {model.Name}.Global{field.Name} IS NOT NULL
                    ";

                using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
                {
                    await conn.Execute(sql);
                }
            }
        }

        /// <summary>
        /// Changes only the in-memory instance; `UpdateGlobalId` persists `GlobalId`. The returned
        /// status depends only on whether `Id` ends up non-zero.
        /// </summary>
        public static async Task<PairKeysStatus> PairPrimaryKey(BaseModel instance)
        {
            Type instanceType = instance.GetType();

            if (instance.Id != 0 && instance.GlobalId.HasValue)
            {
                return PairKeysStatus.PrimaryKeyPaired;
            }

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                // When both halves are missing this branch runs, `GetLocalId` returns 0 for a null
                // global id, and the result is PrimaryKeyNotPaired.
                if (instance.Id == 0)
                {
                    instance.Id = await conn.GetLocalId(instanceType, instance.GlobalId);
                }
                else if (!instance.GlobalId.HasValue)
                {
                    // Reached only when `Id` is set; even if the lookup yields null, the status
                    // below is still PrimaryKeyPaired because it checks `Id` alone.
                    instance.GlobalId = await conn.GetGlobalId(instanceType, instance.Id);
                }
            }
            return instance.Id == 0 ? PairKeysStatus.PrimaryKeyNotPaired : PairKeysStatus.PrimaryKeyPaired;
        }

        public static async Task<PairKeysStatus> PairForeignKeys(BaseModel instance)
        {
            IEnumerable<PropertyInfo> foreignKeys = instance.ForeignKeys;
            bool isKeysPaired = true;
            List<GlobalForeignKeyException> exceptions = new List<GlobalForeignKeyException>();

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                foreach (PropertyInfo field in foreignKeys)
                {
                    try
                    {
                        bool keyStatus = await PairForeignKey(instance, field);
                        // With `&=`, one failing key makes the whole result false, but the loop
                        // still tries every later key; results true, false, true give
                        // ForeignKeysNotPaired.
                        isKeysPaired &= keyStatus;
                    }
                    catch (GlobalForeignKeyException e)
                    {
                        exceptions.Add(e);
                        isKeysPaired = false;
                    }
                }
            }

            return isKeysPaired ? PairKeysStatus.ForeignKeysPaired : PairKeysStatus.ForeignKeysNotPaired;
        }

        /// <summary>
        /// Returns true without a query when both halves are set or both are null. Otherwise it
        /// loads the foreign row through the half that is known and copies the other half onto the
        /// instance, returning false when no such row exists.
        /// </summary>
        internal static async Task<bool> PairForeignKey(BaseModel instance, PropertyInfo foreignKey)
        {
            Type instanceType = instance.GetType();
            // The model must declare a property named "Global" plus the foreign key name, or the
            // reads below cannot work.
            PropertyInfo globalForeignKey = instanceType.GetProperty("Global" + foreignKey.Name);

            // Read through `as int?`, so a local key of 0 still counts as set and is matched
            // against `Id` = 0.
            int? foreignId = foreignKey.GetValue(instance) as int?;
            int? globalForeignId = globalForeignKey.GetValue(instance) as int?;

            if (foreignId != null && globalForeignId != null)
            {
                return true;
            }
            else if (foreignId == null && globalForeignId == null)
            {
                return true;
            }

            ForeignKeyAttribute foreignTable = foreignKey.GetCustomAttribute(typeof(ForeignKeyAttribute)) as ForeignKeyAttribute;
            // Only one of the two values is non-null here, so the query filters on that one alone.
            SqlResult query = BuildForeignKeyQuery(foreignTable.ForeignType.Name, foreignId, globalForeignId);

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                BaseModel foreignInstance = await conn.FindWithQuery(foreignTable.ForeignType, query.RawSql, query.Bindings.ToArray()) as BaseModel;
                if (foreignInstance == null)
                {
                    return false;
                }

                var localForeignId = foreignKey.GetValue(instance) as int?;
                var localForeignGlobalId = globalForeignKey.GetValue(instance) as int?;
                if (globalForeignId == null)
                {
                    globalForeignKey.SetValue(instance, foreignInstance.GlobalId);
                }
                if (foreignId == null)
                {
                    foreignKey.SetValue(instance, foreignInstance.Id);
                }

                // The instance was already updated above, so the throw comes after the copy; for
                // example, with local key 5 and a matching row whose GlobalId is null, `GlobalX`
                // is set to null and then the exception is raised.
                if (foreignInstance.GlobalId == null)
                {
                    throw new GlobalForeignKeyException(instance.GetType().Name, foreignTable.ForeignType.Name, globalForeignKey.Name, foreignId);
                }

                return true;
            }
        }

        /// <summary>
        /// Adds an `Id` filter and/or a `GlobalId` filter for each non-null argument, joined with
        /// AND. SqliteCompiler turns the query into SQL with `?` placeholders plus a bindings list
        /// for `FindWithQuery`.
        /// </summary>
        private static SqlResult BuildForeignKeyQuery(string tableName, int? foreignId, int? globalForeignId)
        {
            Query query = new Query(tableName);

            if (foreignId != null)
            {
                query = query.Where("Id", foreignId);
            }

            if (globalForeignId != null)
            {
                query = query.Where("GlobalId", globalForeignId);
            }

            SqlResult foreignQuery = new SqliteCompiler().Compile(query);
            return foreignQuery;
        }

        /// <summary>
        /// Writes the instance's in-memory `GlobalId` to the row with the same local `Id` and
        /// returns the affected row count, which is 0 when no row has that `Id`.
        /// </summary>
        public static async Task<int> UpdateGlobalId(BaseModel instance)
        {
            Query foreignQuery = new Query(instance.GetType().Name);
            foreignQuery = foreignQuery.Where("Id", instance.Id).AsUpdate(new { GlobalId = instance.GlobalId });

            SqlResult query = new SqliteCompiler().Compile(foreignQuery);

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                return await conn.Execute(query.RawSql, query.Bindings.ToArray());
            }
        }

        /// <summary>
        /// Finds every foreign key in any model whose target type is the instance's runtime type.
        /// Rows that point at this instance then get their missing half, so the instance should
        /// already hold both `Id` and `GlobalId`.
        /// </summary>
        public static async Task PairRemoteForeignKeys(BaseModel instance)
        {
            Type instanceType = instance.GetType();
            foreach (Type remoteModel in IxnovikDatabase.AllModels)
            {
                var fields = BaseModel.GetForeignKeys(remoteModel);

                foreach (var field in fields)
                {
                    var fkAttribute = field.GetCustomAttribute<ForeignKeyAttribute>();

                    // `?.` skips properties that carry no ForeignKeyAttribute.
                    if (fkAttribute?.ForeignType == instanceType)
                    {
                        await PairRemoteForeignKey(instance, remoteModel, field, fkAttribute);
                    }
                }
            }
        }

        private static async Task PairRemoteForeignKey(BaseModel instance, Type remoteModel, PropertyInfo foreignKey, ForeignKeyAttribute fkAttribute)
        {
            string relatedTableName = remoteModel.Name;
            string localFkName = foreignKey.Name;
            string globalFkName = "Global" + localFkName;

            // A referencing model with no "Global" companion for this key has nothing to pair, so
            // it is skipped.
            if (remoteModel.GetProperty(globalFkName) == null)
            {
                return;
            }

            using (IxnovikDatabase conn = IxnovikDatabase.GetAsyncConnection())
            {
                // Rows that know the global key but whose local key is null or 0 receive the
                // instance's `Id`; a row with GlobalAddressId 42 and AddressId null, for an
                // Address with Id 7 and GlobalId 42, gets AddressId 7.
                await new Query(relatedTableName).Where(globalFkName, instance.GlobalId)
                    .Where(q => q.WhereNull(localFkName).OrWhere(localFkName, 0))
                    .AsUpdate(new Dictionary<string, object>
                    {
                        {localFkName, instance.Id}
                    })
                    .CompileAndExecute(conn);

                // The reverse step: rows that hold the local `Id` but whose global key is null or
                // 0 receive the instance's `GlobalId`.
                await new Query(relatedTableName)
                    .Where(localFkName, instance.Id)
                    .Where(q => q.WhereNull(globalFkName).OrWhere(globalFkName, 0))
                    .AsUpdate(new Dictionary<string, object>
                    {
                        {globalFkName, instance.GlobalId}
                    })
                    .CompileAndExecute(conn);
            }
        }
    }
}

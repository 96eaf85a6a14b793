// Stand-in for SQLiteNetExtensionsAsync.Extensions (package not served here): the async reads that load a row's
// related rows through its relationship properties, one level deep, over sqlite-net's async connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        /// <summary>Loads the row with this primary key (throws if there is none) and its related rows.</summary>
        public static async Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk) where T : new()
        {
            var element = await conn.GetAsync<T>(pk);
            await conn.GetChildrenAsync(element);
            return element;
        }

        public static async Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn,
            Expression<Func<T, bool>> filter = null) where T : new()
        {
            var query = conn.Table<T>();
            if (filter != null)
            {
                query = query.Where(filter);
            }
            var elements = await query.ToListAsync();
            foreach (var element in elements)
            {
                await conn.GetChildrenAsync(element);
            }
            return elements;
        }

        /// <summary>Fills every relationship property of the element.</summary>
        public static async Task GetChildrenAsync<T>(this SQLiteAsyncConnection conn, T element)
        {
            // Loads one level only, so the related rows' own relationships stay empty; the library
            // can also load them recursively.
            foreach (var property in element.GetType().GetRuntimeProperties())
            {
                if (property.GetCustomAttribute<RelationshipAttribute>(true) != null)
                {
                    await conn.GetChildAsync(element, property);
                }
            }
        }

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection conn, T element, string relationshipProperty) =>
            conn.GetChildAsync(element, element.GetType().GetRuntimeProperty(relationshipProperty));

        /// <summary>
        /// Fills one relationship property: ManyToOne (and OneToOne whose key is on this type) by the key's value;
        /// OneToMany (and OneToOne whose key is on the other type) by the related rows whose key holds this row's
        /// primary key.
        /// </summary>
        public static async Task GetChildAsync<T>(this SQLiteAsyncConnection conn, T element, PropertyInfo relationshipProperty)
        {
            if (relationshipProperty == null)
            {
                throw new ArgumentNullException(nameof(relationshipProperty));
            }
            var type = element.GetType();
            var relationship = relationshipProperty.GetCustomAttribute<RelationshipAttribute>(true)
                ?? throw new ArgumentException(relationshipProperty.Name + " has no relationship attribute");

            // There is no ManyToMany or TextBlob handling here. Every relationship other than
            // OneToMany takes the key path below, and it throws when this type holds no key and
            // the relationship is not OneToOne.
            if (relationship is OneToManyAttribute)
            {
                var childType = relationshipProperty.PropertyType.IsArray
                    ? relationshipProperty.PropertyType.GetElementType()
                    : relationshipProperty.PropertyType.GetGenericArguments().Single();
                var children = await QueryByKey(conn, type, element, childType, relationship.ForeignKey);
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(childType));
                children.ForEach(child => list.Add(child));
                if (relationshipProperty.PropertyType.IsArray)
                {
                    var array = Array.CreateInstance(childType, list.Count);
                    list.CopyTo(array, 0);
                    list = array;
                }
                relationshipProperty.SetValue(element, list);
                return;
            }

            var relatedType = relationshipProperty.PropertyType;
            var ownKey = relationship.ForeignKey != null
                ? type.GetRuntimeProperty(relationship.ForeignKey)
                : FindKeyTo(type, relatedType);
            object related;
            if (ownKey != null)
            {
                var keyValue = ownKey.GetValue(element);
                related = keyValue == null ? null : await conn.FindAsync(keyValue, await conn.GetMappingAsync(relatedType));
            }
            else if (relationship is OneToOneAttribute)
            {
                related = (await QueryByKey(conn, type, element, relatedType, relationship.ForeignKey)).FirstOrDefault();
            }
            else
            {
                throw new InvalidOperationException($"{type.Name}.{relationshipProperty.Name}: no foreign key on {type.Name}");
            }
            relationshipProperty.SetValue(element, related);
        }

        /// <summary>The rows of relatedType whose key (named, or the one typed to the owner's type) holds the owner's primary key.</summary>
        private static async Task<List<object>> QueryByKey(SQLiteAsyncConnection conn, Type ownerType, object owner,
            Type relatedType, string keyName)
        {
            var key = keyName != null ? relatedType.GetRuntimeProperty(keyName) : FindKeyTo(relatedType, ownerType);
            if (key == null)
            {
                throw new InvalidOperationException($"{relatedType.Name} has no foreign key to {ownerType.Name}");
            }
            var ownerMapping = await conn.GetMappingAsync(ownerType);
            var mapping = await conn.GetMappingAsync(relatedType);
            var column = mapping.FindColumnWithPropertyName(key.Name).Name;
            var pk = ownerMapping.PK.GetValue(owner);
            return await conn.QueryAsync(mapping, $"SELECT * FROM \"{mapping.TableName}\" WHERE \"{column}\" = ?", pk);
        }

        private static PropertyInfo FindKeyTo(Type type, Type foreignType) =>
            type.GetRuntimeProperties().FirstOrDefault(p =>
                p.GetCustomAttribute<ForeignKeyAttribute>(true)?.ForeignType.IsAssignableFrom(foreignType) == true);
    }
}

// Stand-in for SQLiteNetExtensions.Attributes (package not served here): the relationship attributes the models
// carry. A foreign key is an indexed column; a relationship property is ignored by sqlite-net as a column.
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : IndexedAttribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        /// <summary>The model type whose primary key this column holds.</summary>
        public Type ForeignType { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public abstract class RelationshipAttribute : IgnoreAttribute
    {
        protected RelationshipAttribute(string foreignKey, string inverseProperty)
        {
            ForeignKey = foreignKey;
            InverseProperty = inverseProperty;
        }

        /// <summary>Name of the foreign key property (on this type, or on the related type for OneToMany).</summary>
        public string ForeignKey { get; private set; }

        /// <summary>Name of the property on the related type that points back; null means found by the key.</summary>
        public string InverseProperty { get; private set; }
    }

    /// <summary>The foreign key is on this type and holds the related row's primary key.</summary>
    public class ManyToOneAttribute : RelationshipAttribute
    {
        public ManyToOneAttribute(string foreignKey = null, string inverseProperty = null) : base(foreignKey, inverseProperty)
        {
        }
    }

    /// <summary>A list of the related rows whose foreign key (named here, or found by type) holds this row's primary key.</summary>
    public class OneToManyAttribute : RelationshipAttribute
    {
        public OneToManyAttribute(string inverseForeignKey = null, string inverseProperty = null) : base(inverseForeignKey, inverseProperty)
        {
        }
    }

    /// <summary>The foreign key is on whichever of the two types has the named (or typed) key property.</summary>
    public class OneToOneAttribute : RelationshipAttribute
    {
        public OneToOneAttribute(string foreignKey = null, string inverseProperty = null) : base(foreignKey, inverseProperty)
        {
        }
    }
}

namespace SQLiteNetExtensions.Extensions
{
    // The synchronous extensions: the code imports the namespace but calls nothing from it.
    internal static class ReadOperations
    {
    }
}

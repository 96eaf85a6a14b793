/*
 * Holds the tables, key column and Id involved when a GlobalId is missing.
 */
using System;

namespace Ixnovik.Exceptions
{
	public class GlobalForeignKeyException : Exception
	{	
		public string TableName {get; private set;}
		public string ForeignTableName {get; private set;}
		public string ForeignKeyName {get; private set;}
		public int? Id {get; set;}

		/// <summary>
		/// For example, ("Note", "Contact", "ContactId", 7) gives "Contact has no GlobalId from
		/// Note.ContactId Id=7"; a null id prints as nothing.
		/// </summary>
		public GlobalForeignKeyException(string tableName, string foreignTableName, string foreignKeyName, int? id) : 
			base(string.Format("{0} has no GlobalId from {1}.{2} Id={3}", foreignTableName, tableName, foreignKeyName, id))
		{
			TableName = tableName;
			ForeignTableName = foreignTableName;
			ForeignKeyName = foreignKeyName;
			Id = id;
		}
	}
}

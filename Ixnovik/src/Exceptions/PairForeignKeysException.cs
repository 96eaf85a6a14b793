/*
 * Bundles one object's missing-GlobalId errors with its type and Id.
 */
using System;
using System.Collections.Generic;


namespace Ixnovik.Exceptions
{
	public class PairForeignKeysException : Exception
	{
		public Type ObjectType {get; set;}
		public int ObjectId {get; set;}
		public IEnumerable<GlobalForeignKeyException> Exceptions { get; set; }
		/// <summary>
		/// Built on each read as a header with the type name and Id, followed by each error's
		/// ToString on its own line. Because it is a new member, it is not used when the exception
		/// is read through an Exception reference.
		/// </summary>
		public new string Message => string.Format("Error pairing foreign keys for {0} Id={1}\n", ObjectType.Name, ObjectId) + string.Join("\n", Exceptions);
		public PairForeignKeysException(Type objectType, int objectId, IEnumerable<GlobalForeignKeyException> exceptions)
		{
			ObjectType = objectType;
			ObjectId = objectId;
			Exceptions = exceptions;
		}
	}
}

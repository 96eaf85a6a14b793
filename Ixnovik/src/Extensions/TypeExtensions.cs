/*
 * Reflection helpers for default values, attribute checks and assignability, each routed through
 * TypeInfo.
 */
using System;
using System.Linq;
using System.Reflection;

namespace Ixnovik.Extensions
{
	public static class TypeExtensions
	{
		/// <summary>
		/// Value types get a fresh default instance, such as 0 for int; reference types get null.
		/// </summary>
		internal static object GetNullOrDefault(this Type type) => type.GetTypeInfo().IsValueType ? Activator.CreateInstance(type) : null;

		/// <summary>
		/// Attributes inherited from base declarations count too.
		/// </summary>
		internal static bool HasAttribute(this PropertyInfo p, Type attributeType) => p.GetCustomAttributes(attributeType, true).Count() > 0;

		public static bool IsAssignableFrom(this Type type, Type assignable) => type.GetTypeInfo().IsAssignableFrom(assignable.GetTypeInfo());
    }
}

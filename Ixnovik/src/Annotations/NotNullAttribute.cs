using System;

namespace Ixnovik.Annotations
{
    /// <summary>
    /// Marks a member whose value is never null (a note for readers and analyzers only).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class NotNullAttribute : Attribute
    {
    }
}

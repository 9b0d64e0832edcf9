using System;

namespace Ralsatra.ApplicationFramework.Foundation.CustomAttributes
{
    /// <summary>
    /// Apply this attribute in order to have a property not persisted in database operations.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class NotPersistedAttribute: Attribute
    {
    }
}

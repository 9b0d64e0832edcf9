using System;

namespace Ralsatra.ApplicationFramework.Foundation.Model
{
    /// <summary>
    /// Marks a property that holds persistence information; reflection clones and DeepEquals
    /// leave it out.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public sealed class PersistenceSpecificAttribute : Attribute
    {
    }
}

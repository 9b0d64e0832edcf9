namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// The empty event argument.
    /// </summary>
    public sealed class EmptyEventArgument
    {
        /// <summary>
        /// Static instance of the empty value
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2104", Justification = "OL: The reference is immutable.")]
        public static readonly EmptyEventArgument Empty = new EmptyEventArgument();

        /// <summary>
        /// Prevents a default instance of the <see cref="EmptyEventArgument"/> class from being created.
        /// </summary>
        private EmptyEventArgument()
        {
        }
    }
}

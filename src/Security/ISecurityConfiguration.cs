using System;

namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary>
    /// Security settings of the application, handed in by the host.
    /// </summary>
    public interface ISecurityConfiguration
    {
        /// <summary>
        /// Gets the time without user activity after which an open session is locked.
        /// </summary>
        TimeSpan AutoLockTimeSpan { get; }
    }
}

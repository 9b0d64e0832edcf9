using Ralsatra.ApplicationFramework.Foundation.Events;

namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary>
    /// Represents the event that is raised when the session state changes.
    /// </summary>
    public class SessionStateChangedEvent : EventAggregatorEventBase<SessionStateChangedEventArgument>
    {
    }
}

using Microsoft.Practices.Composite.Events;

namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    /// <summary>
    ///   Flow-Control Event.
    /// Triggers that Initialization of a ApplicationModule has been completed
    /// </summary>
    public class ModuleInitializationCompletedEvent : EventAggregatorEventBase<EmptyEventArgument>
    {
    }
}

using System;
using Microsoft.Practices.Composite.Events;

namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    /// <summary>
    /// Event carrying the information about an thread-exception that occured.
    /// </summary>
    public class ThreadExceptionEvent : EventAggregatorEventBase<Exception>
    {

    }
}

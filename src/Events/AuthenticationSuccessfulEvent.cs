namespace Ralsatra.ApplicationFramework.Foundation.Events
{
    /// <summary>
    /// Event published when an authentication succeeded.
    /// </summary>
    public class AuthenticationSuccessfulEvent : EventAggregatorEventBase<EmptyEventArgument>
    {
    }
}

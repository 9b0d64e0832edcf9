namespace Ralsatra.ApplicationFramework.Foundation.Security
{
    /// <summary>
    /// Represents the SessionStateChangedEvent event argument
    /// </summary>
    public class SessionStateChangedEventArgument
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SessionStateChangedEventArgument"/> class.
        /// </summary>
        /// <param name="sessionState">The session state.</param>
        public SessionStateChangedEventArgument(RalsatraSessionState sessionState)
        {
            // Set only in the constructor, so each published argument carries one fixed state.
            this.State = sessionState;
        }

        /// <summary>
        /// Gets the state associated with this notification.
        /// </summary>
        public RalsatraSessionState State { get; private set; }
    }
}

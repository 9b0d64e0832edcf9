using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;
using Ralsatra.ApplicationFramework.Internationalization;

namespace Ralsatra.ApplicationFramework.Foundation.Localization
{
    /// <summary>
    /// Renders messages for the user interface.
    /// </summary>
    public static class RalsatraMessageExtensions
    {
        /// <summary>
        /// Renders the message in the user interface culture of the application.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>The message text.</returns>
        public static string ToStringUI(this RalsatraMessageBase message)
        {
            return message.ToString(GlobalApplicationSettings.UserInterfaceCultureInfo);
        }
    }
}

using System;
using System.Globalization;

namespace Ralsatra.ApplicationFramework.Internationalization
{
    /// <summary>
    /// A message whose text is resolved only when it is rendered, in the culture asked for.
    /// </summary>
    [Serializable]
    public abstract class RalsatraMessageBase
    {
        /// <summary>
        /// Renders the message text in the given culture.
        /// </summary>
        /// <param name="culture">The culture of the text and of its formatted arguments.</param>
        /// <returns>The message text.</returns>
        public abstract string ToString(CultureInfo culture);

        /// <summary>
        /// Renders the message text in the current culture.
        /// </summary>
        /// <returns>The message text.</returns>
        public override string ToString()
        {
            return this.ToString(CultureInfo.CurrentCulture);
        }
    }
}

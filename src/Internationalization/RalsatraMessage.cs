using System;
using System.Globalization;

namespace Ralsatra.ApplicationFramework.Internationalization
{
    /// <summary>
    /// A message built from a <see cref="MessageKey"/> and the arguments of its placeholders.
    /// </summary>
    [Serializable]
    public class RalsatraMessage : RalsatraMessageBase
    {
        private readonly MessageKey key;
        private readonly object[] args;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalsatraMessage"/> class.
        /// </summary>
        /// <param name="key">The key of the resource text.</param>
        /// <param name="args">The arguments of the text's placeholders.</param>
        public RalsatraMessage(MessageKey key, params object[] args)
        {
            this.key = key;
            this.args = args;
        }

        /// <summary>
        /// Renders the resource text of the key in the given culture with its arguments.
        /// </summary>
        /// <param name="culture">The culture of the text and of its formatted arguments.</param>
        /// <returns>The message text.</returns>
        public override string ToString(CultureInfo culture)
        {
            string format = this.key.ResourceManager.GetString(this.key.Name, culture);
            return StringFormatter.Format(culture, format, this.args);
        }
    }
}

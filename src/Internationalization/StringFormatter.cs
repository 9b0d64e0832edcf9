using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Ralsatra.ApplicationFramework.Internationalization
{
    /// <summary>
    /// Formats like <see cref="string.Format(IFormatProvider, string, object[])"/>, except that a
    /// placeholder without an argument stays in the text as written instead of throwing.
    /// </summary>
    public static class StringFormatter
    {
        /// <summary>
        /// Matches escaped braces, a numbered placeholder (its index in group 1) and a lone brace.
        /// </summary>
        private static readonly Regex Placeholder = new Regex(@"\{\{|\}\}|\{(\d+)[^{}]*\}|[{}]");

        /// <summary>
        /// Formats the text with the current culture.
        /// </summary>
        /// <param name="format">The composite format text.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The formatted text.</returns>
        public static string Format(string format, params object[] args)
        {
            return Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats the text with the given format provider.
        /// </summary>
        /// <param name="provider">The format provider.</param>
        /// <param name="format">The composite format text.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>The formatted text.</returns>
        public static string Format(IFormatProvider provider, string format, params object[] args)
        {
            object[] arguments = args ?? new object[0];
            // Placeholders that have an argument and escaped braces pass through; anything else
            // is escaped so that string.Format writes it out literally.
            string escaped = Placeholder.Replace(format, match =>
            {
                int index;
                bool hasArgument = match.Groups[1].Success && int.TryParse(match.Groups[1].Value, out index) && index < arguments.Length;
                if (hasArgument || match.Value == "{{" || match.Value == "}}")
                {
                    return match.Value;
                }

                return match.Value.Replace("{", "{{").Replace("}", "}}");
            });
            return string.Format(provider, escaped, arguments);
        }
    }
}

namespace Ralsatra.ApplicationFramework.Internationalization
{
    /// <summary>
    /// Date and time text formats shared by writers and readers of log lines.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// ISO 8601 local time with seven fraction digits and the UTC offset, for example
        /// "2024-05-01T13:45:10.1234567+02:00".
        /// </summary>
        public const string FormatLocalTimeWithISO8601 = "yyyy-MM-ddTHH:mm:ss.fffffffzzz";

        /// <summary>
        /// The length of a text written with <see cref="FormatLocalTimeWithISO8601"/>.
        /// </summary>
        public const int StringLengthLocalTimeWithISO8601 = 33;
    }
}

using System;
using System.Globalization;
using System.IO;

namespace Ralsatra.ApplicationFramework.Foundation.Utility.Settings
{
    /// <summary>
    /// Application-wide settings, set by the host before the services that read them are created.
    /// </summary>
    public static class GlobalApplicationSettings
    {
        private static CultureInfo userInterfaceCultureInfo = CultureInfo.CurrentUICulture;

        /// <summary>
        /// Gets or sets the culture of the user interface; worker threads copy it. Never null:
        /// setting null restores the current UI culture.
        /// </summary>
        public static CultureInfo UserInterfaceCultureInfo
        {
            get { return userInterfaceCultureInfo; }
            set { userInterfaceCultureInfo = value ?? CultureInfo.CurrentUICulture; }
        }

        /// <summary>
        /// Gets or sets the folder of the log files; by default a Logs folder beside the application.
        /// </summary>
        public static string LogDirectoryPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

        /// <summary>
        /// Gets or sets the prefix of the log file names.
        /// </summary>
        public static string LogFileNamePrefix { get; set; } = "Application";

        /// <summary>
        /// Gets or sets the size in MB at which a log file is rolled over.
        /// </summary>
        public static int MaxLogFileSizeInMB { get; set; } = 10;

        /// <summary>
        /// Gets or sets the number of rolled log files kept per log file.
        /// </summary>
        public static int MaxNoOfLogFiles { get; set; } = 10;
    }
}

using System;
using System.IO;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport
{
    /// <summary>
    /// A logger adapter built the way a host builds it, writing into a temporary folder.
    /// </summary>
    internal sealed class LogFolder : IDisposable
    {
        public const string Prefix = "Test";

        public LogFolder()
        {
            this.Directory = Path.Combine(Path.GetTempPath(), "ralsatra-logs-" + Guid.NewGuid().ToString("N"));
            GlobalApplicationSettings.LogDirectoryPath = this.Directory;
            GlobalApplicationSettings.LogFileNamePrefix = Prefix;
            GlobalApplicationSettings.MaxLogFileSizeInMB = 10;
            GlobalApplicationSettings.MaxNoOfLogFiles = 10;
            this.Logger = new EnterpriseLibraryLoggerAdapter();
        }

        public string Directory { get; private set; }

        public EnterpriseLibraryLoggerAdapter Logger { get; private set; }

        public string PathOf(RalsatraLogDestination destination)
        {
            return Path.Combine(this.Directory, Prefix + "-" + destination + ".log");
        }

        /// <summary>
        /// Closes the files and returns the text of one of them, empty when it was never written.
        /// </summary>
        public string Read(RalsatraLogDestination destination)
        {
            this.Logger.Shutdown();
            string path = this.PathOf(destination);
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void Dispose()
        {
            this.Logger.Shutdown();
            this.Logger.Dispose();
            if (System.IO.Directory.Exists(this.Directory))
            {
                System.IO.Directory.Delete(this.Directory, true);
            }
        }
    }
}

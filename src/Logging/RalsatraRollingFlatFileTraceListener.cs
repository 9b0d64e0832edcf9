using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.TraceListeners;

namespace Ralsatra.ApplicationFramework.Foundation.Logging
{
    /// <summary>
    /// Writes log entries to a text file that is archived under a timestamped name once it reaches
    /// its size limit. An entry is written only while the listener is enabled and only when
    /// <see cref="LogLevelsPerCategory"/> holds the name of the source that hands it in with a
    /// level at least as verbose as the entry's.
    /// </summary>
    public class RalsatraRollingFlatFileTraceListener : TraceListener
    {
        private const long BytesPerMB = 1024L * 1024L;

        private readonly object syncRoot = new object();
        private readonly string fileName;
        private readonly string header;
        private readonly string footer;
        private readonly LogFileFormatter formatter;
        private readonly string timeStampPattern;
        private readonly RollFileExistsBehavior rollFileExistsBehavior;
        private StreamWriter writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="RalsatraRollingFlatFileTraceListener"/> class.
        /// </summary>
        /// <param name="fileName">The path of the log file.</param>
        /// <param name="header">A line written before each entry; none when empty.</param>
        /// <param name="footer">A line written after each entry; none when empty.</param>
        /// <param name="formatter">The formatter that turns an entry into its line.</param>
        /// <param name="rollSizeMB">The size in MB at which the file is archived; 0 for no limit.</param>
        /// <param name="maxRollFiles">The number of archives kept; 0 keeps all.</param>
        /// <param name="timeStampPattern">The pattern of the timestamp in archive names.</param>
        /// <param name="rollFileExistsBehavior">What to do when an archive name is taken.</param>
        /// <param name="rollInterval">Time-based rolling; only None, no time-based rolling.</param>
        public RalsatraRollingFlatFileTraceListener(string fileName, string header, string footer, LogFileFormatter formatter, int rollSizeMB, int maxRollFiles, string timeStampPattern, RollFileExistsBehavior rollFileExistsBehavior, RollInterval rollInterval)
        {
            this.fileName = fileName;
            this.header = header;
            this.footer = footer;
            this.formatter = formatter;
            this.RollSizeMB = rollSizeMB;
            this.MaxRollFiles = maxRollFiles;
            this.timeStampPattern = timeStampPattern;
            this.rollFileExistsBehavior = rollFileExistsBehavior;
            this.LogLevelsPerCategory = new Dictionary<string, RalsatraLogLevel>();
        }

        /// <summary>
        /// Gets or sets the size in MB at which the file is archived; 0 for no limit.
        /// </summary>
        public int RollSizeMB { get; set; }

        /// <summary>
        /// Gets or sets the number of archives kept, oldest removed first; 0 keeps all.
        /// </summary>
        public int MaxRollFiles { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether entries are written.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets the most verbose level written, per source name.
        /// </summary>
        public IDictionary<string, RalsatraLogLevel> LogLevelsPerCategory { get; private set; }

        /// <summary>
        /// Writes a log entry's line when the listener takes the entry.
        /// </summary>
        /// <param name="eventCache">The event cache.</param>
        /// <param name="source">The name of the source, a category name or the all-events name.</param>
        /// <param name="eventType">The event type.</param>
        /// <param name="id">The event id.</param>
        /// <param name="data">The log entry; its priority carries the numeric level.</param>
        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogEntry entry = data as LogEntry;
            RalsatraLogLevel level;
            if (entry == null || !this.Enabled || !this.LogLevelsPerCategory.TryGetValue(source, out level) || entry.Priority > (int)level)
            {
                return;
            }

            lock (this.syncRoot)
            {
                if (!string.IsNullOrEmpty(this.header))
                {
                    this.WriteLine(this.header);
                }

                this.WriteLine(this.formatter.Format(entry));
                if (!string.IsNullOrEmpty(this.footer))
                {
                    this.WriteLine(this.footer);
                }
            }
        }

        /// <summary>
        /// Writes text to the file, archiving the file first when it has reached its size limit.
        /// </summary>
        /// <param name="message">The text.</param>
        public override void Write(string message)
        {
            lock (this.syncRoot)
            {
                if (this.RollSizeMB > 0 && this.CurrentLength() >= this.RollSizeMB * BytesPerMB)
                {
                    this.Roll();
                }

                if (this.writer == null)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(this.fileName)));
                    this.writer = new StreamWriter(this.fileName, true);
                }

                this.writer.Write(message);
                this.writer.Flush();
            }
        }

        /// <summary>
        /// Writes a line to the file.
        /// </summary>
        /// <param name="message">The line.</param>
        public override void WriteLine(string message)
        {
            this.Write(message + Environment.NewLine);
        }

        /// <summary>
        /// Closes the file; a later entry opens it again.
        /// </summary>
        public void Shutdown()
        {
            lock (this.syncRoot)
            {
                if (this.writer != null)
                {
                    this.writer.Dispose();
                    this.writer = null;
                }
            }
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        /// <param name="disposing">true when called from Dispose.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.Shutdown();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The size of the file: the open stream's length (every write is flushed), or the file's
        /// length on disk while it is closed.
        /// </summary>
        private long CurrentLength()
        {
            if (this.writer != null)
            {
                return this.writer.BaseStream.Length;
            }

            return File.Exists(this.fileName) ? new FileInfo(this.fileName).Length : 0;
        }

        private void Roll()
        {
            this.Shutdown();
            string directory = Path.GetDirectoryName(Path.GetFullPath(this.fileName));
            string baseName = Path.GetFileNameWithoutExtension(this.fileName);
            string extension = Path.GetExtension(this.fileName);
            string stamp = baseName + "." + DateTime.Now.ToString(this.timeStampPattern, CultureInfo.InvariantCulture);
            string archive = Path.Combine(directory, stamp + extension);
            for (int counter = 1; File.Exists(archive) && this.rollFileExistsBehavior == RollFileExistsBehavior.Increment; counter++)
            {
                archive = Path.Combine(directory, stamp + "." + counter.ToString(CultureInfo.InvariantCulture) + extension);
            }

            File.Delete(archive);
            File.Move(this.fileName, archive);

            if (this.MaxRollFiles > 0)
            {
                string current = Path.GetFullPath(this.fileName);
                List<FileInfo> archives = new DirectoryInfo(directory).GetFiles(baseName + ".*" + extension)
                    .Where(file => file.FullName != current)
                    .OrderBy(file => file.LastWriteTimeUtc)
                    .ThenBy(file => file.Name.Length)
                    .ThenBy(file => file.Name, StringComparer.Ordinal)
                    .ToList();
                foreach (FileInfo old in archives.Take(archives.Count - this.MaxRollFiles))
                {
                    old.Delete();
                }
            }
        }
    }
}

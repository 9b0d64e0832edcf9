/*
 * Collects every log entry it is given into a list in arrival order, locking the list so that
 * entries logged from several threads at once are all kept.
 */
using System.Collections.Generic;
using Ralsatra.ApplicationFramework.Foundation.Logging;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport
{
    /// <summary>
    /// A log sink that keeps what it receives.
    /// </summary>
    internal sealed class RecordingSink : ILogSink
    {
        public List<RalsatraLogEntry> Entries { get; } = new List<RalsatraLogEntry>();

        public void LogMessage(RalsatraLogEntry entry)
        {
            lock (this.Entries)
            {
                this.Entries.Add(entry);
            }
        }
    }
}

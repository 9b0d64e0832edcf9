/*
 * Checks that RalsatraPresentationTraceListener forwards TraceSource output to the logger under
 * the WpfTrace category. The constructor registers a RecordingSink for every level of that
 * category and connects a TraceSource set to SourceLevels.All to the listener alone, so every
 * trace event ends up in the sink. The tests cover how event types map to logger levels, special
 * handling for two binding messages, and the listener's own Write and WriteLine methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Logging
{
    public class RalsatraPresentationTraceListenerTests : IDisposable
    {
        private readonly LogFolder folder = new LogFolder();
        private readonly RecordingSink sink = new RecordingSink();
        private readonly TraceSource source = new TraceSource("PresentationTest", SourceLevels.All);

        public RalsatraPresentationTraceListenerTests()
        {
            var allLevels = Enum.GetValues(typeof(RalsatraLogLevel)).Cast<RalsatraLogLevel>().ToList();
            this.folder.Logger.RegisterLogSink(this.sink, allLevels, new List<RalsatraLogCategory> { RalsatraLogCategory.WpfTrace });
            // Clearing first removes the default listener, so trace output goes only to the
            // adapter.
            this.source.Listeners.Clear();
            this.source.Listeners.Add(new RalsatraPresentationTraceListener(this.folder.Logger));
        }

        public void Dispose()
        {
            this.source.Close();
            this.folder.Dispose();
        }

        [Fact]
        public void TraceEventsReachTheLoggerUnderWpfTraceWithTheirLevel()
        {
            // The format argument is applied before logging. The logged text then ends in ": {1} :
            // {2}." with those placeholders left unfilled.
            this.source.TraceEvent(TraceEventType.Error, 1, "binding {0} failed", "Name");

            RalsatraLogEntry entry = Assert.Single(this.sink.Entries);
            Assert.Equal(RalsatraLogCategory.WpfTrace, entry.Category);
            Assert.Equal(RalsatraLogLevel.Error, entry.Level);
            Assert.Equal("binding Name failed: {1} : {2}.", entry.Message);
            Assert.Contains("binding Name failed", this.folder.Read(RalsatraLogDestination.Main));
        }

        [Fact]
        public void EventTypesMapToLevelsAndTheTwoBindingMessagesAreDemotedOrDropped()
        {
            // Critical, Warning, Information and Verbose keep their level, while Start becomes
            // Information.
            this.source.TraceEvent(TraceEventType.Critical, 1, "critical");
            this.source.TraceEvent(TraceEventType.Warning, 1, "warning");
            this.source.TraceEvent(TraceEventType.Information, 1, "information");
            this.source.TraceEvent(TraceEventType.Verbose, 1, "verbose");
            this.source.TraceEvent(TraceEventType.Start, 1, "start");
            // The missing-source binding error is demoted to Verbose and the governing-element
            // error is dropped, so seven events produce six entries.
            this.source.TraceEvent(TraceEventType.Error, 1, "Cannot find source for binding with reference 'ElementName=x'");
            this.source.TraceEvent(TraceEventType.Error, 1, "Cannot find governing FrameworkElement or FrameworkContentElement for target element.");

            var expected = new[] { RalsatraLogLevel.Critical, RalsatraLogLevel.Warning, RalsatraLogLevel.Information, RalsatraLogLevel.Verbose, RalsatraLogLevel.Information, RalsatraLogLevel.Verbose };
            Assert.Equal(expected, this.sink.Entries.Select(e => e.Level).ToArray());
            Assert.DoesNotContain(this.sink.Entries, e => e.Message.Contains("governing"));
        }

        [Fact]
        public void WriteAndWriteLineLogAsError()
        {
            // A second listener is called directly here, without going through the trace source.
            var listener = new RalsatraPresentationTraceListener(this.folder.Logger);

            listener.Write("written");
            listener.WriteLine("written line");

            Assert.Equal(new[] { RalsatraLogLevel.Error, RalsatraLogLevel.Error }, this.sink.Entries.Select(e => e.Level).ToArray());
            Assert.Equal("written line: {1} : {2}.", this.sink.Entries[1].Message);
        }
    }
}

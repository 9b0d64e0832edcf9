/*
 * Exercises EnterpriseLibraryLoggerAdapter against real log files in a LogFolder. It covers how
 * levels and categories are routed to the Main, Error, Hardware, Service and IVD files, and the
 * default level thresholds. It also checks settings that only apply after UpdateLogSettings,
 * size-based rolling with archive limits, exception reports, the mapping of Prism logger calls,
 * registered sinks, and matching written lines against a time range. Marker builds messages that
 * render as "[text:<7>].", which the assertions search for in file contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Practices.Composite.Logging;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.Logging
{
    public class EnterpriseLibraryLoggerAdapterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test, so each test gets its own
        /// folder and logger. Dispose disposes the folder afterwards.
        /// </summary>
        private readonly LogFolder folder = new LogFolder();

        private EnterpriseLibraryLoggerAdapter Logger
        {
            get { return this.folder.Logger; }
        }

        public void Dispose()
        {
            this.folder.Dispose();
        }

        /// <summary>
        /// The key and the argument 7 are fixed, so every marker renders as "[text:&lt;7&gt;]." and
        /// is easy to find in a file.
        /// </summary>
        internal static RalsatraMessage Marker(string text)
        {
            return new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, text, 7);
        }

        [Fact]
        public void InformationOfEachCategoryLandsInTheMainFileAsAFormattedLine()
        {
            // These are all categories except HardwareCommunication, and all of them are expected
            // in the Main file.
            var categories = new[] { RalsatraLogCategory.Service, RalsatraLogCategory.Persistence, RalsatraLogCategory.User, RalsatraLogCategory.Presentation, RalsatraLogCategory.WpfTrace, RalsatraLogCategory.ApplicationFramework, RalsatraLogCategory.Other, RalsatraLogCategory.AuditTrail };
            foreach (var category in categories)
            {
                this.Logger.Log(RalsatraLogLevel.Information, category, Marker("info-" + category));
            }

            // The file should hold one non-empty line per entry, in the order the entries were
            // logged.
            string[] lines = this.folder.Read(RalsatraLogDestination.Main).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(categories.Length, lines.Length);
            for (int i = 0; i < categories.Length; i++)
            {
                // Each line is an ISO 8601 local timestamp with seven fractional digits and a UTC
                // offset, then a tab, then the category and level each padded with spaces, then
                // the rendered message.
                string pattern = @"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{7}[+-]\d\d:\d\d\t" + categories[i] + @" +Information +\[info-" + categories[i] + @":<7>\]\.$";
                Assert.Matches(new Regex(pattern), lines[i]);
            }

            // Information entries never reach the Error file.
            Assert.Equal(string.Empty, this.folder.Read(RalsatraLogDestination.Error));
        }

        [Fact]
        public void ErrorsAlsoLandInTheErrorFileAndHardwareEntriesOnlyInTheHardwareFile()
        {
            // The Error entry goes to both Main and Error. The Critical hardware entry goes to
            // Error and Hardware but not to Main.
            this.Logger.Log(RalsatraLogLevel.Error, RalsatraLogCategory.Persistence, Marker("error"));
            this.Logger.Log(RalsatraLogLevel.Critical, RalsatraLogCategory.HardwareCommunication, Marker("critical-hardware"));
            this.Logger.Log(RalsatraLogLevel.Information, RalsatraLogCategory.HardwareCommunication, Marker("hardware"));

            string main = this.folder.Read(RalsatraLogDestination.Main);
            string error = this.folder.Read(RalsatraLogDestination.Error);
            string hardware = this.folder.Read(RalsatraLogDestination.Hardware);
            Assert.Contains("[error:<7>]", main);
            Assert.Contains("[error:<7>]", error);
            Assert.Contains("[critical-hardware:<7>]", error);
            // Both hardware markers contain "hardware", so this single check keeps both of them
            // out of Main.
            Assert.DoesNotContain("hardware", main);
            Assert.Contains("[hardware:<7>]", hardware);
            Assert.Contains("[critical-hardware:<7>]", hardware);
            Assert.DoesNotContain("[hardware:<7>]", error);
            // With the default settings nothing is routed to the Persistence destination, so its
            // file is never created.
            Assert.False(File.Exists(this.folder.PathOf(RalsatraLogDestination.Persistence)));
        }

        [Fact]
        public void VerboseIsNotWrittenWithTheDefaultSettings()
        {
            // The default threshold lets Warning through but not Verbose, and None is never
            // enabled.
            Assert.False(this.Logger.IsLogEnabled(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service));
            Assert.False(this.Logger.IsLogEnabled(RalsatraLogLevel.None, RalsatraLogCategory.Service));
            Assert.True(this.Logger.IsLogEnabled(RalsatraLogLevel.Warning, RalsatraLogCategory.Service));

            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, Marker("verbose"));

            Assert.Equal(string.Empty, this.folder.Read(RalsatraLogDestination.Main));
        }

        [Fact]
        public void AuditTrailEntriesLandInTheIvdFileWithTheCurrentUser()
        {
            // In the IVD file, "user" and the current user name appear between the level and the
            // message.
            this.Logger.CurrentUserName = "alice";

            this.Logger.Log(RalsatraLogLevel.Information, RalsatraLogCategory.AuditTrail, Marker("audit"));

            string ivd = this.folder.Read(RalsatraLogDestination.IVD);
            Assert.Matches(new Regex(@"\tAuditTrail +Information +user alice +\[audit:<7>\]\."), ivd);
            // Audit entries also reach Main, as the first test shows, but without the user field.
            Assert.DoesNotContain("user alice", this.folder.Read(RalsatraLogDestination.Main));
        }

        [Fact]
        public void ChangedSettingsApplyAfterUpdateLogSettings()
        {
            // SetLogSetting only stores the new Service settings. Until UpdateLogSettings runs,
            // Verbose stays disabled, so the first entry is dropped.
            this.Logger.SetLogSetting(RalsatraLogDestination.Service, true, true, RalsatraLogLevel.Verbose, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, Marker("before-update"));
            Assert.False(this.Logger.IsLogEnabled(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service));

            // After the update, Service Verbose entries go to the Service file and not to Main.
            this.Logger.UpdateLogSettings();
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, Marker("service-verbose"));

            string service = this.folder.Read(RalsatraLogDestination.Service);
            Assert.Contains("[service-verbose:<7>]", service);
            Assert.DoesNotContain("before-update", service);
            Assert.DoesNotContain("service-verbose", this.folder.Read(RalsatraLogDestination.Main));
        }

        [Fact]
        public void MainAndHardwareLevelsApplyAfterUpdateLogSettings()
        {
            // These level changes also take effect only when UpdateLogSettings runs.
            this.Logger.ApplyMainLogLevel(RalsatraLogLevel.Verbose);
            this.Logger.ApplyHardwareLogLevel(RalsatraLogLevel.Verbose);
            this.Logger.UpdateLogSettings();

            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.User, Marker("user-verbose"));
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.HardwareCommunication, Marker("hardware-verbose"));

            Assert.Contains("[user-verbose:<7>]", this.folder.Read(RalsatraLogDestination.Main));
            Assert.Contains("[hardware-verbose:<7>]", this.folder.Read(RalsatraLogDestination.Hardware));
        }

        [Fact]
        public void FilesRollAtTheSizeLimitAndKeepTheConfiguredNumberOfArchivesButIvdKeepsAll()
        {
            // The limit is 1 MB with 2 kept archives. Writing 450 entries of about 10,000
            // characters each, about 4.5 MB in total, forces several rollovers.
            this.Logger.MaxLogFileSizeInMBytes = 1;
            this.Logger.MaxNoOfLogFiles = 2;
            string payload = new string('x', 10000);

            for (int i = 0; i < 450; i++)
            {
                // AuditTrail entries go to both Main and IVD, so both files roll over.
                this.Logger.Log(RalsatraLogLevel.Information, RalsatraLogCategory.AuditTrail, Marker(i + payload));
            }

            // The logger is shut down before the archives are counted and the current file is
            // measured.
            this.Logger.Shutdown();
            string[] mainArchives = Directory.GetFiles(this.folder.Directory, LogFolder.Prefix + "-Main.*.log");
            string[] ivdArchives = Directory.GetFiles(this.folder.Directory, LogFolder.Prefix + "-IVD.*.log");
            // Main keeps exactly MaxNoOfLogFiles archives. IVD ignores that limit and keeps at
            // least three.
            Assert.Equal(2, mainArchives.Length);
            Assert.True(ivdArchives.Length >= 3, "IVD archives: " + ivdArchives.Length);
            // Archive names insert eight digits, an underscore, six digits and an optional numeric
            // suffix before ".log".
            Assert.All(mainArchives.Concat(ivdArchives), archive => Assert.Matches(@"\.\d{8}_\d{6}(\.\d+)?\.log$", archive));
            Assert.True(new FileInfo(this.folder.PathOf(RalsatraLogDestination.Main)).Length < 1024 * 1024);
            // The current Main file stays under the limit and holds the last entry, index 449.
            Assert.Contains("[449" + payload, this.folder.Read(RalsatraLogDestination.Main));
        }

        [Fact]
        public void ExceptionsAreWrittenAsTheirReportToMainAndError()
        {
            // The nested throw gives the outer exception a stack trace that names this test
            // method, and wraps the inner exception as its cause.
            Exception exception;
            try
            {
                try
                {
                    throw new InvalidOperationException("inner failure");
                }
                catch (InvalidOperationException inner)
                {
                    throw new PersistenceException(Marker("outer failure"), inner);
                }
            }
            catch (PersistenceException ex)
            {
                exception = ex;
            }

            // This overload logs at Error level, so the report shows up in both Main and Error.
            this.Logger.Log(RalsatraLogCategory.Persistence, exception);

            foreach (string text in new[] { this.folder.Read(RalsatraLogDestination.Main), this.folder.Read(RalsatraLogDestination.Error) })
            {
                // The message part of the line is the exception's full report: the header, then
                // each exception's message and class name, then the stack trace.
                Assert.Matches(@"\tPersistence +Error +Exception \[Ralsatra Exception' @ ", text);
                Assert.Contains("[outer failure:<7>].", text);
                Assert.Contains(typeof(PersistenceException).FullName, text);
                Assert.Contains("inner failure" + Environment.NewLine + "System.InvalidOperationException", text);
                Assert.Contains(nameof(ExceptionsAreWrittenAsTheirReportToMainAndError), text);
            }
        }

        [Fact]
        public void PrismCategoriesMapToLevelsUnderApplicationFramework()
        {
            var sink = new RecordingSink();
            // The sink takes every level but only the ApplicationFramework category, so it records
            // all four Prism calls, including Debug, which the files drop.
            this.Logger.RegisterLogSink(sink, Enum.GetValues(typeof(RalsatraLogLevel)).Cast<RalsatraLogLevel>().ToList(), new List<RalsatraLogCategory> { RalsatraLogCategory.ApplicationFramework });

            // Prism categories map to levels as follows: Debug to Verbose, Exception to Error,
            // Info to Information, and Warn to Warning.
            this.Logger.Log("debug", Category.Debug, Priority.None);
            this.Logger.Log("exception", Category.Exception, Priority.High);
            this.Logger.Log("info", Category.Info, Priority.Low);
            this.Logger.Log("warn", Category.Warn, Priority.Medium);

            // Prism messages pass through as plain strings, without the "[...:<n>]." rendering.
            Assert.Equal(new[] { RalsatraLogLevel.Verbose, RalsatraLogLevel.Error, RalsatraLogLevel.Information, RalsatraLogLevel.Warning }, sink.Entries.Select(e => e.Level).ToArray());
            Assert.Equal(new[] { "debug", "exception", "info", "warn" }, sink.Entries.Select(e => e.Message).ToArray());
            string main = this.folder.Read(RalsatraLogDestination.Main);
            Assert.Matches(@"\tApplicationFramework +Warning +warn", main);
            // Debug maps to Verbose, which the default Main threshold filters out.
            Assert.DoesNotContain("debug", main);
        }

        [Fact]
        public void SinksReceiveTheirLevelsAndCategoriesEvenWhenTheFilesDoNot()
        {
            var sink = new RecordingSink();
            // This is the lower bound for the sink entry's timestamp, taken before anything is
            // logged.
            DateTime before = DateTime.Now;
            this.Logger.RegisterLogSink(sink, new List<RalsatraLogLevel> { RalsatraLogLevel.Verbose }, new List<RalsatraLogCategory> { RalsatraLogCategory.Service });
            // A second registration keeps the first lists.
            this.Logger.RegisterLogSink(sink, new List<RalsatraLogLevel> { RalsatraLogLevel.Error }, new List<RalsatraLogCategory> { RalsatraLogCategory.User });

            // A registered sink enables its own level and category, even though the files would
            // reject Verbose.
            Assert.True(this.Logger.IsLogEnabled(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service));
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, Marker("to-sink"));
            // Neither of the next two entries reaches the sink. User was named only in the ignored
            // second registration, and Verbose is the sink's only level.
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.User, Marker("other-category"));
            this.Logger.Log(RalsatraLogLevel.Error, RalsatraLogCategory.User, Marker("other-level"));

            RalsatraLogEntry entry = Assert.Single(sink.Entries);
            Assert.Equal(RalsatraLogLevel.Verbose, entry.Level);
            Assert.Equal(RalsatraLogCategory.Service, entry.Category);
            Assert.Equal("[to-sink:<7>].", entry.Message);
            Assert.InRange(entry.Timestamp, before, DateTime.Now);
            // The file threshold still applies, so the Verbose entry that only the sink accepts is
            // not written to Main.
            Assert.DoesNotContain("to-sink", this.folder.Read(RalsatraLogDestination.Main));

            this.Logger.UnregisterLogSink(sink);
            this.Logger.Log(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service, Marker("after-unregister"));
            Assert.Single(sink.Entries);
            // After unregistering, Verbose for Service is disabled again, which shows that the
            // sink alone had enabled it.
            Assert.False(this.Logger.IsLogEnabled(RalsatraLogLevel.Verbose, RalsatraLogCategory.Service));
        }

        [Fact]
        public void LogLinesAreMatchedAgainstATimeRange()
        {
            this.Logger.Log(RalsatraLogLevel.Information, RalsatraLogCategory.Service, Marker("timed"));
            string line = this.folder.Read(RalsatraLogDestination.Main).TrimEnd();
            // Every line starts with a fixed-length local timestamp that can be parsed back with
            // DateTimeHelper's format.
            DateTime written = DateTime.ParseExact(line.Substring(0, DateTimeHelper.StringLengthLocalTimeWithISO8601), DateTimeHelper.FormatLocalTimeWithISO8601, CultureInfo.InvariantCulture);

            // Both bounds are inclusive. A range of exactly the write time matches, while moving
            // either bound one tick past it gives NoMatch.
            Assert.Equal(LoglineMatch.Match, LogFileFormatter.DoesLoglineMatch(line, written.AddMinutes(-1), written.AddMinutes(1)));
            Assert.Equal(LoglineMatch.Match, LogFileFormatter.DoesLoglineMatch(line, written, written));
            Assert.Equal(LoglineMatch.NoMatch, LogFileFormatter.DoesLoglineMatch(line, written.AddTicks(1), written.AddMinutes(1)));
            Assert.Equal(LoglineMatch.NoMatch, LogFileFormatter.DoesLoglineMatch(line, written.AddMinutes(-1), written.AddTicks(-1)));
            // Lines that do not begin with a full timestamp count as Unrecognized, not NoMatch.
            // Examples are an empty line, a date alone, or a stack trace line.
            Assert.Equal(LoglineMatch.Unrecognized, LogFileFormatter.DoesLoglineMatch(string.Empty, written, written));
            Assert.Equal(LoglineMatch.Unrecognized, LogFileFormatter.DoesLoglineMatch("2024-01-01", written, written));
            Assert.Equal(LoglineMatch.Unrecognized, LogFileFormatter.DoesLoglineMatch("   at Ralsatra.Sample.Method() in Sample.cs:line 42", written, written));
        }
    }
}

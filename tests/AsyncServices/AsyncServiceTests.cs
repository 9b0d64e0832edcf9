/*
 * Drives a counting service through its asynchronous base classes and checks what reaches
 * subscribers and the log. CountService starts one CountWorker per ServiceHandle on another
 * thread. The worker records its thread and culture on the service, logs, and waits on the
 * service's Go signal. It then publishes one progress event at 50 percent and one completion event
 * carrying the target. Each test builds the service over a shared ConcurrentEventAggregator whose
 * completion handler fills a list and sets a signal, so WaitForCompletion blocks the test thread
 * until the worker has finished. A recording sink registered in the constructor captures the
 * Service-category log entries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Ralsatra.ApplicationFramework.Foundation.AsyncServices;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Exceptions;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Model;
using Ralsatra.ApplicationFramework.Foundation.Resources;
using Ralsatra.ApplicationFramework.Foundation.Tests.TestSupport;
using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.ApplicationFramework.Internationalization;
using Xunit;

namespace Ralsatra.ApplicationFramework.Foundation.Tests.AsyncServices
{
    /// <summary>
    /// Completion arguments of the counting service, carrying the counted number next to the error,
    /// cancel flag and handle kept by the base.
    /// </summary>
    public class CountArgs : AsyncServiceCompletedArgs
    {
        /// <summary>
        /// Written once by the constructor; 0 whenever the worker ended in an exception.
        /// </summary>
        private readonly int result;

        public CountArgs(RalsatraException error, bool canceled, ServiceHandle handle, int result)
            : base(error, canceled, handle)
        {
            this.result = result;
        }

        public int Result
        {
            get
            {
                // Reading the result checks error and cancel state first. The tests expect an
                // InvalidOperationException with the error as inner exception when Error is set,
                // and one with the cancel message and no inner exception when only canceled is
                // true.
                this.RaiseExceptionIfNecessary();
                return this.result;
            }
        }
    }

    /// <summary>
    /// The aggregator keys events on their type; the fixture subscribes to this one and to
    /// CountProgressEvent.
    /// </summary>
    public class CountCompletedEvent : AsyncServiceCompletedEvent<CountArgs>
    {
    }

    public class CountProgressEvent : AsyncServiceProgressEvent<AsyncServiceProgressArgs>
    {
    }

    /// <summary>
    /// Counts up to the number it is given, reporting progress; waits for a go signal first when
    /// the service has one.
    /// </summary>
    public class CountWorker : WorkerThreadBase<CountCompletedEvent, CountArgs, CountProgressEvent, AsyncServiceProgressArgs>
    {
        /// <summary>
        /// Used to publish the worker's thread and culture and to read the Go signal.
        /// </summary>
        private readonly CountService service;

        public CountWorker(CountService service, ServiceHandle handle, IEventAggregator eventAggregator, IDispatcher dispatcher, IRalsatraLoggerFacade logger)
            : base("Count", handle, eventAggregator, dispatcher, logger)
        {
            this.service = service;
        }

        /// <summary>
        /// Counts Dispose(bool) calls so a test can check that the service disposes each worker
        /// once.
        /// </summary>
        public int DisposeCount { get; private set; }

        public override void DoWork(object data)
        {
            // Stored for the tests: the thread must differ from the test thread and the UI culture
            // must match the one set in GlobalApplicationSettings.
            this.service.WorkerThread = Thread.CurrentThread;
            this.service.WorkerCulture = Thread.CurrentThread.CurrentUICulture;
            // Logged at Warning through the worker logger. With the arguments "counting" and 5 the
            // test expects the text "[counting:<5>]." in the sink; with a dispatcher bound to
            // another thread it arrives only once that queue is run.
            this.Log(RalsatraLogLevel.Warning, RalsatraLogCategory.Service, new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, "counting", data));
            // Blocks until the service's Go event is set. It starts set, so only a test that
            // resets it holds the worker here, giving room to call Stop first.
            this.service.Go.Wait();
            // After a Stop the test expects an InvalidOperationException here, which ends up in
            // the completion arguments built by CreateExceptionArguments, so no progress is sent.
            this.CheckStop();
            // Unboxes the object passed to StartThread as the target.
            int target = (int)data;
            // A target of -1 throws, and the test expects that exception as inner error of a
            // completion that is not canceled.
            if (target < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(data));
            }

            this.SendProgressEvent(new AsyncServiceProgressArgs(50, this.Handle));
            // Error null and canceled false, so Result returns the target, e.g. 42.
            this.SendCompletedEvent(new CountArgs(null, false, this.Handle, target));
        }

        protected override CountArgs CreateExceptionArguments(Exception ex)
        {
            // Wraps any exception from DoWork; formatted with "count failed" and 0, the message
            // reads "[count failed:<0>].".
            var error = new RalsatraException(new RalsatraMessage(LogMessages.MessageKeys.Session_InformationString, "count failed", 0), ex);
            // Canceled reflects whether a stop was requested, so a stopped worker reports true and
            // a failing one false; the result 0 cannot be read anyway because Error is set.
            return new CountArgs(error, this.ShouldStop(), this.Handle, 0);
        }

        protected override void Dispose(bool disposing)
        {
            // Incremented before the base runs, so every call is counted.
            this.DisposeCount++;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Exposes the protected start, stop and validate members of AsyncServiceBase to the tests and
    /// hands out CountWorkers.
    /// </summary>
    public class CountService : AsyncServiceBase
    {
        /// <summary>
        /// The service logger goes to the base; the worker logger is kept apart so a test can give
        /// workers none (null) or the folder's logger.
        /// </summary>
        public CountService(IEventAggregator eventAggregator, IRalsatraLoggerFacade logger, IDispatcher dispatcher, IRalsatraLoggerFacade workerLogger)
            : base(eventAggregator, logger, dispatcher)
        {
            this.WorkerLogger = workerLogger;
        }

        /// <summary>
        /// Starts signaled so workers run straight through; shared by all workers of this service.
        /// </summary>
        public ManualResetEventSlim Go { get; } = new ManualResetEventSlim(true);

        /// <summary>
        /// Every worker created, kept so a test can inspect its DisposeCount after the service is
        /// disposed.
        /// </summary>
        public List<CountWorker> Workers { get; } = new List<CountWorker>();

        public IRalsatraLoggerFacade WorkerLogger { get; private set; }

        /// <summary>
        /// Written on the worker thread before the completion is published and read by the test
        /// only after the completion signal.
        /// </summary>
        public Thread WorkerThread { get; set; }

        public CultureInfo WorkerCulture { get; set; }

        protected override bool IsBusy
        {
            get { return false; }
        }

        public void Count(ServiceHandle handle, int target)
        {
            // The target becomes the worker's data object; reusing a handle is expected to throw
            // ArgumentException naming "handle".
            this.StartThread(handle, target);
        }

        public bool Stop(ServiceHandle handle)
        {
            // Expected true for a handle with a started worker and false for one never started.
            return this.StopThread(handle);
        }

        public ValidationResults Check(ValidationBase model)
        {
            return this.ValidateObject(model);
        }

        protected override IWorkerThread CreateWorkerThread(ServiceHandle handle)
        {
            // Each worker gets this service's aggregator, dispatcher and worker logger.
            var worker = new CountWorker(this, handle, this.EventAggregator, this.Dispatcher, this.WorkerLogger);
            this.Workers.Add(worker);
            return worker;
        }
    }

    public class NamedModel : ObjectModelBase
    {
        /// <summary>
        /// Allows 1 to 5 characters: "ok" (2) passes, "far too long" (12) gives one result keyed
        /// "Name".
        /// </summary>
        [StringLengthValidator(1, 5)]
        public string Name { get; set; }
    }

    public class AsyncServiceTests : IDisposable
    {
        /// <summary>
        /// Log folder whose logger backs every service here; disposed with the fixture.
        /// </summary>
        private readonly LogFolder folder = new LogFolder();
        private readonly RecordingSink sink = new RecordingSink();
        private readonly ConcurrentEventAggregator aggregator = new ConcurrentEventAggregator();
        private readonly List<CountArgs> completed = new List<CountArgs>();
        private readonly List<AsyncServiceProgressArgs> progress = new List<AsyncServiceProgressArgs>();
        /// <summary>
        /// Set by OnCompleted and never reset, so one completion per test is what WaitForCompletion
        /// waits for.
        /// </summary>
        private readonly ManualResetEventSlim done = new ManualResetEventSlim();

        public AsyncServiceTests()
        {
            // Every log level but only the Service category, so the sink sees both Verbose
            // validation entries and Warning worker entries.
            var levels = Enum.GetValues(typeof(RalsatraLogLevel)).Cast<RalsatraLogLevel>().ToList();
            this.folder.Logger.RegisterLogSink(this.sink, levels, new List<RalsatraLogCategory> { RalsatraLogCategory.Service });
            // Handlers run on the publishing thread, are held strongly and have no filter; the
            // lists are filled by whichever thread publishes and read after done is set.
            this.aggregator.GetEvent<CountCompletedEvent>().Subscribe(this.OnCompleted, ThreadOption.PublisherThread, true, null);
            this.aggregator.GetEvent<CountProgressEvent>().Subscribe(this.OnProgress, ThreadOption.PublisherThread, true, null);
        }

        public void Dispose()
        {
            // Removes any locator a test installed so it cannot leak into other tests.
            TestServiceLocator.Uninstall();
            this.folder.Dispose();
        }

        /// <summary>
        /// Dispatcher and worker logger default to null; the service logger is always the folder's.
        /// </summary>
        private CountService CreateService(IDispatcher dispatcher = null, IRalsatraLoggerFacade workerLogger = null)
        {
            return new CountService(this.aggregator, this.folder.Logger, dispatcher, workerLogger);
        }

        private CountArgs WaitForCompletion()
        {
            // Fails if no completion arrives within 10 seconds, then requires exactly one.
            Assert.True(this.done.Wait(TimeSpan.FromSeconds(10)));
            return Assert.Single(this.completed);
        }

        private void OnCompleted(CountArgs args)
        {
            this.completed.Add(args);
            this.done.Set();
        }

        private void OnProgress(AsyncServiceProgressArgs args)
        {
            this.progress.Add(args);
        }

        [Fact]
        public void TheWorkerRunsOnItsOwnThreadInTheUiCultureAndReportsProgressAndCompletion()
        {
            // The UI culture is global, so it is restored in finally even when an assertion fails.
            CultureInfo previous = GlobalApplicationSettings.UserInterfaceCultureInfo;
            GlobalApplicationSettings.UserInterfaceCultureInfo = new CultureInfo("de-DE");
            try
            {
                var service = this.CreateService();
                var handle = new ServiceHandle();

                service.Count(handle, 42);

                CountArgs args = this.WaitForCompletion();
                Assert.Equal(42, args.Result);
                Assert.Equal(handle, args.Handle);
                AsyncServiceProgressArgs report = Assert.Single(this.progress);
                Assert.Equal(50, report.ProgressPercentage);
                Assert.Equal(handle, report.Handle);
                // Proves the work ran off the test thread.
                Assert.NotSame(Thread.CurrentThread, service.WorkerThread);
                Assert.Equal("de-DE", service.WorkerCulture.Name);
                // The expected text carries the handle's Id in the first slot and keeps the
                // literal {1}.
                Assert.Contains(this.sink.Entries, e => e.Message == "Start Thread >> " + handle.Id + " started and run on thread id: {1}.");
            }
            finally
            {
                GlobalApplicationSettings.UserInterfaceCultureInfo = previous;
            }
        }

        [Fact]
        public void AHandleCanBeStartedOnlyOnce()
        {
            var service = this.CreateService();
            var handle = new ServiceHandle();
            service.Count(handle, 1);

            var exception = Assert.Throws<ArgumentException>(() => service.Count(handle, 2));

            // StartsWith, because ArgumentException appends the parameter name to its message.
            Assert.StartsWith(string.Format(CultureInfo.InvariantCulture, TechnicalMessages.AsyncServiceBase_HandleAlreadyInUseArgumentException, handle), exception.Message);
            Assert.Equal("handle", exception.ParamName);
            // Lets the first worker finish before the fixture disposes the log folder.
            this.WaitForCompletion();
        }

        [Fact]
        public void AStoppedWorkerEndsWithAnErrorFromCreateExceptionArguments()
        {
            var service = this.CreateService();
            var handle = new ServiceHandle();
            // Holds the worker at Go.Wait so the Stop lands before CheckStop.
            service.Go.Reset();
            service.Count(handle, 3);

            Assert.True(service.Stop(handle));
            // A handle never started cannot be stopped.
            Assert.False(service.Stop(new ServiceHandle()));
            // Releases the worker so it reaches CheckStop and ends.
            service.Go.Set();

            CountArgs args = this.WaitForCompletion();
            Assert.True(args.Canceled);
            Assert.IsType<InvalidOperationException>(args.Error.InnerException);
            var exception = Assert.Throws<InvalidOperationException>(() => args.Result);
            Assert.Equal(TechnicalMessages.AsyncServiceCompletedEventArgs_InvalidOperationDueToErrorException, exception.Message);
            Assert.Same(args.Error, exception.InnerException);
            // No progress, because the worker stopped before SendProgressEvent.
            Assert.Empty(this.progress);
        }

        [Fact]
        public void AnExceptionInDoWorkEndsAsACompletedEvent()
        {
            var service = this.CreateService();

            service.Count(new ServiceHandle(), -1);

            CountArgs args = this.WaitForCompletion();
            Assert.False(args.Canceled);
            Assert.IsType<ArgumentOutOfRangeException>(args.Error.InnerException);
            Assert.Equal("[count failed:<0>].", args.Error.Message);
        }

        [Fact]
        public void ACanceledResultWithoutErrorThrowsTheCancelMessage()
        {
            // Built directly, without a worker: canceled but with no error.
            var exception = Assert.Throws<InvalidOperationException>(() => new CountArgs(null, true, new ServiceHandle(), 0).Result);

            Assert.Equal(TechnicalMessages.AsyncServiceCompletedEventArgs_InvalidOperationDueToCancelException, exception.Message);
            Assert.Null(exception.InnerException);
        }

        [Fact]
        public void WorkerLogCallsArePostedToTheDispatcher()
        {
            // The dispatcher is bound to the test thread, so calls made from the worker thread are
            // queued rather than run.
            var dispatcher = new RecordingDispatcher(Thread.CurrentThread);
            var service = this.CreateService(dispatcher, this.folder.Logger);

            service.Count(new ServiceHandle(), 5);
            this.WaitForCompletion();

            // Before the queue runs, the worker's log entry has not reached the sink.
            Assert.DoesNotContain(this.sink.Entries, e => e.Message == "[counting:<5>].");
            // Exactly one queued call, and running it delivers the worker's log entry.
            Assert.Equal(1, dispatcher.RunQueued());
            RalsatraLogEntry entry = Assert.Single(this.sink.Entries, e => e.Message == "[counting:<5>].");
            Assert.Equal(RalsatraLogLevel.Warning, entry.Level);
        }

        [Fact]
        public void ProgressIsNotLoggedButCompletionIs()
        {
            // With a locator serving the logger, the test expects the completion publication to be
            // logged.
            new TestServiceLocator().Serve<IRalsatraLoggerFacade>(this.folder.Logger).Install();
            // A fresh aggregator with only the completion event subscribed.
            var aggregatorWithLocator = new ConcurrentEventAggregator();
            // No dispatcher and no worker logger.
            var service = new CountService(aggregatorWithLocator, this.folder.Logger, null, null);
            aggregatorWithLocator.GetEvent<CountCompletedEvent>().Subscribe(this.OnCompleted, ThreadOption.PublisherThread, true, null);

            service.Count(new ServiceHandle(), 6);
            this.WaitForCompletion();

            Assert.Contains(this.sink.Entries, e => e.Message == "Event Aggregator >> Publisher: CountCompletedEvent (HashCode: {1}).");
            // No entry of any kind may mention the progress event.
            Assert.DoesNotContain(this.sink.Entries, e => e.Message.Contains("CountProgressEvent"));
        }

        [Fact]
        public void ValidateObjectReturnsTheResultsAndLogsThemWhenVerboseServiceIsEnabled()
        {
            var service = this.CreateService();

            // A 12-character name breaks the 1 to 5 length rule.
            ValidationResults results = service.Check(new NamedModel { Name = "far too long" });

            ValidationResult result = Assert.Single(results);
            Assert.Equal("Name", result.Key);
            // The validation message is the only Service entry, logged at Verbose.
            RalsatraLogEntry entry = Assert.Single(this.sink.Entries);
            Assert.Equal(RalsatraLogLevel.Verbose, entry.Level);
            Assert.Equal(result.Message, entry.Message);
            // A valid model gives empty results.
            Assert.Empty(service.Check(new NamedModel { Name = "ok" }));
        }

        [Fact]
        public void DisposingTheServiceDisposesItsWorkersOnce()
        {
            var service = this.CreateService();
            service.Count(new ServiceHandle(), 1);
            this.WaitForCompletion();

            service.Dispose();
            // The second Dispose must not dispose the worker again.
            service.Dispose();

            Assert.Equal(1, Assert.Single(service.Workers).DisposeCount);
        }
    }
}

// A short example host of the foundation library: it does the host's part (settings, logger,
// event aggregator, service locator, session controller) and runs one session with one async job.
// Sign-in goes through the stand-ins from stubs/ (UserTable, ServiceUserPinFile).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CommonServiceLocator;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Presentation.Events;
using Ralsatra.ApplicationFramework.Foundation.AsyncServices;
using Ralsatra.ApplicationFramework.Foundation.Events;
using Ralsatra.ApplicationFramework.Foundation.Logging;
using Ralsatra.ApplicationFramework.Foundation.Security;
using Ralsatra.ApplicationFramework.Foundation.Utility.Settings;
using Ralsatra.ApplicationFramework.Foundation.Utility.Wrappers;
using Ralsatra.GalteLin.Services;
using Ralsatra.QiaAuth.Model;
using Category = Microsoft.Practices.Composite.Logging.Category;
using Priority = Microsoft.Practices.Composite.Logging.Priority;

namespace Ralsatra.ApplicationFramework.Foundation.Example
{
    internal static class Program
    {
        /// <summary>
        /// Returns 2 when the user name or password argument is missing; otherwise it returns what
        /// RunSession gives back: 1 for a failed sign-in, 0 for a completed session.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe <user name> <password> [log folder]");
                return 2;
            }

            // Without a third argument, the logs go to a folder under the temp path; the listing
            // at the end searches this same folder.
            GlobalApplicationSettings.LogDirectoryPath = args.Length > 2 ? args[2] : Path.Combine(Path.GetTempPath(), "ralsatra-example-logs");
            GlobalApplicationSettings.LogFileNamePrefix = "Example";

            using (var logger = new EnterpriseLibraryLoggerAdapter())
            {
                // The Service file takes the Verbose messages of sessions, events and async services.
                logger.SetLogSetting(RalsatraLogDestination.Service, true, true, RalsatraLogLevel.Verbose, RalsatraLogLevel.Information, RalsatraLogLevel.Information);
                logger.UpdateLogSettings();
                logger.Log("Example started", Category.Info, Priority.None);

                var aggregator = new ConcurrentEventAggregator();
                // The provider builds a new HostLocator on each call, but each one wraps the same
                // logger and aggregator, so every lookup resolves to these two instances.
                ServiceLocator.SetLocatorProvider(() => new HostLocator(logger, aggregator));
                // The handler runs on the publishing thread, and passing true keeps a strong
                // reference to the lambda, so the handler stays subscribed even though nothing
                // else holds it.
                aggregator.GetEvent<SessionStateChangedEvent>().Subscribe(e => Console.WriteLine("Session state: " + e.State), ThreadOption.PublisherThread, true, null);

                int exitCode = RunSession(args[0], args[1], aggregator, logger);

                logger.Shutdown();
                Console.WriteLine("Log files in " + GlobalApplicationSettings.LogDirectoryPath + ":");
                // Only files whose names start with the prefix set above are listed, ordered by
                // their path text.
                foreach (string file in Directory.GetFiles(GlobalApplicationSettings.LogDirectoryPath, "Example-*.log").OrderBy(f => f))
                {
                    Console.WriteLine("  " + Path.GetFileName(file));
                }

                return exitCode;
            }
        }

        /// <summary>
        /// Returns 1 as soon as sign-in fails; otherwise it runs one counting job, locks and
        /// unlocks the session with the same credentials, ends it and returns 0.
        /// </summary>
        private static int RunSession(string userName, string password, IEventAggregator aggregator, IRalsatraLoggerFacade logger)
        {
            // The table holds two accounts, one with the Operator role and one with the Admin
            // role.
            var users = new UserTable(new UserAccount("alice", "secret", "Operator"), new UserAccount("bob", "hunter2", "Admin"));
            var security = new HostSecurity();
            // The same HostSecurity object and the same user table each fill two constructor
            // parameters.
            using (var sessions = new SessionController(aggregator, logger, new TimeoutTimer(), users, new ServiceUserPinFile(), security, security, users))
            {
                AuthenticationResult result = sessions.StartNewSession(ApplicationMode.Normal, userName, new PasswordWrapper(password));
                if (result.Status != AuthenticationStatus.Success)
                {
                    Console.WriteLine("Sign-in failed: " + result.Status);
                    return 1;
                }

                // HostSecurity's mapping lists ConfigureInstrument only for the Admin role, so
                // this prints true only for that account.
                Console.WriteLine("Signed in as " + sessions.CurrentSession.CurrentUser.UserName + "; may configure: " + sessions.CurrentUserHasPermission("ConfigureInstrument"));

                using (var service = new CountService(aggregator, logger))
                {
                    // Count blocks until the job completes; with 3 steps it prints progress at
                    // 33%, 66% and 100% before the result.
                    Console.WriteLine("Count result: " + service.Count(3));
                }

                sessions.LockSession();
                sessions.UnlockSession(userName, new PasswordWrapper(password));
                sessions.EndSession();
                return 0;
            }
        }

        /// <summary>
        /// Serves the logger and the event aggregator; without a dispatcher, event handlers run on
        /// the publishing thread.
        /// </summary>
        private sealed class HostLocator : ServiceLocatorImplBase
        {
            /// <summary>
            /// Keyed by the exact interface type under which each instance was registered.
            /// </summary>
            private readonly Dictionary<Type, object> instances;

            public HostLocator(IRalsatraLoggerFacade logger, IEventAggregator aggregator)
            {
                this.instances = new Dictionary<Type, object> { { typeof(IRalsatraLoggerFacade), logger }, { typeof(IEventAggregator), aggregator } };
            }

            /// <summary>
            /// The key is ignored, and lookup needs an exact type match: asking for any other type,
            /// even one the instance implements, gives null.
            /// </summary>
            protected override object DoGetInstance(Type serviceType, string key)
            {
                object instance;
                return this.instances.TryGetValue(serviceType, out instance) ? instance : null;
            }

            protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
            {
                // This matches by assignability rather than exact type, so asking for
                // typeof(object) returns both instances.
                return this.instances.Values.Where(serviceType.IsInstanceOfType);
            }
        }

        /// <summary>
        /// The host's security settings and role permissions.
        /// </summary>
        private sealed class HostSecurity : ISecurityConfiguration, IPermissionProvider
        {
            public TimeSpan AutoLockTimeSpan
            {
                get { return TimeSpan.FromMinutes(5); }
            }

            public IEnumerable<string> GetPermissions(IEnumerable<string> roles)
            {
                // Enumerable.Contains compares ordinally here, so only the exact, case-sensitive
                // role "Admin" gets ConfigureInstrument; every other set of roles, including an
                // empty one, gets RunAssay alone.
                return roles.Contains("Admin") ? new[] { "RunAssay", "ConfigureInstrument" } : new[] { "RunAssay" };
            }
        }
    }

    internal sealed class CountCompletedArgs : AsyncServiceCompletedArgs
    {
        private readonly int result;

        public CountCompletedArgs(Exceptions.RalsatraException error, ServiceHandle handle, int result)
            : base(error, false, handle)
        {
            this.result = result;
        }

        public int Result
        {
            get
            {
                // Reading Result always goes through RaiseExceptionIfNecessary first; for a failed
                // job the stored result is the 0 set in CreateExceptionArguments.
                this.RaiseExceptionIfNecessary();
                return this.result;
            }
        }
    }

    /// <summary>
    /// Empty subclasses give the count job event types of its own, so GetEvent returns events that
    /// carry only this job's messages.
    /// </summary>
    internal sealed class CountCompletedEvent : AsyncServiceCompletedEvent<CountCompletedArgs>
    {
    }

    internal sealed class CountProgressEvent : AsyncServiceProgressEvent<AsyncServiceProgressArgs>
    {
    }

    /// <summary>
    /// Counts to the number it is given, reporting progress after each step.
    /// </summary>
    internal sealed class CountWorker : WorkerThreadBase<CountCompletedEvent, CountCompletedArgs, CountProgressEvent, AsyncServiceProgressArgs>
    {
        public CountWorker(ServiceHandle handle, IEventAggregator aggregator)
            : base("Count", handle, aggregator, null)
        {
        }

        public override void DoWork(object data)
        {
            // The data must be a boxed int, or the cast throws; with 0 or a negative target the
            // loop never runs, so no division takes place and completion is sent at once.
            int target = (int)data;
            for (int step = 1; step <= target; step++)
            {
                // CheckStop runs before each step, so a stop request is seen at most one step
                // (about 100 ms) late.
                this.CheckStop();
                Thread.Sleep(100);
                // Integer division gives the percentage, for example step 2 of 3: 200 / 3 = 66.
                this.SendProgressEvent(new AsyncServiceProgressArgs(step * 100 / target, this.Handle));
            }

            this.SendCompletedEvent(new CountCompletedArgs(null, this.Handle, target));
        }

        protected override CountCompletedArgs CreateExceptionArguments(Exception ex)
        {
            // A failing job completes with a result of 0 and the exception wrapped as the error.
            return new CountCompletedArgs(new Exceptions.RalsatraException(null, ex), this.Handle, 0);
        }
    }

    /// <summary>
    /// Runs a count job on a worker thread and waits for its completed event.
    /// </summary>
    internal sealed class CountService : AsyncServiceBase
    {
        public CountService(IEventAggregator aggregator, IRalsatraLoggerFacade logger)
            : base(aggregator, logger, null)
        {
        }

        protected override bool IsBusy
        {
            // Always false, so the service never reports itself as busy.
            get { return false; }
        }

        public int Count(int target)
        {
            var handle = new ServiceHandle();
            var done = new ManualResetEventSlim();
            CountCompletedArgs completed = null;
            var progress = this.EventAggregator.GetEvent<CountProgressEvent>();
            var completion = this.EventAggregator.GetEvent<CountCompletedEvent>();
            // The filter compares handles, so this call only sees progress from its own job and
            // not from another Count running at the same time.
            var progressToken = progress.Subscribe(p => Console.WriteLine("Progress: " + p.ProgressPercentage + "%"), ThreadOption.PublisherThread, true, p => p.Handle == handle);
            // This handler runs on the worker's thread; it stores the arguments before setting the
            // event, so the waiting thread reads them only after they are assigned.
            var completionToken = completion.Subscribe(c => { completed = c; done.Set(); }, ThreadOption.PublisherThread, true, c => c.Handle == handle);

            // Both subscriptions exist before the thread starts, so a fast worker cannot publish
            // its events before anyone is listening.
            this.StartThread(handle, target);
            // Wait has no timeout, so this call blocks until the completion event arrives.
            done.Wait();
            progress.Unsubscribe(progressToken);
            completion.Unsubscribe(completionToken);
            return completed.Result;
        }

        protected override IWorkerThread CreateWorkerThread(ServiceHandle handle)
        {
            // Each worker gets the same handle that Count filters on, so its events pass the
            // subscription filters above.
            return new CountWorker(handle, this.EventAggregator);
        }
    }
}
